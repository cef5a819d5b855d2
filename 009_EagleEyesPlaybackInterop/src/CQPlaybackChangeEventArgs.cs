/*
 * Defines the event data for a WPF routed event that reports a change in playback. It holds the
 * play mode, whether playback can play, speed, direction, the current time, and play and download
 * percentages.
 */
using System.Windows;

namespace EagleEyesPlayback_Interop
{
    public class CQPlaybackChangeEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The routed event goes to the base class, so handlers can tell which event was raised.
        /// </summary>
        public CQPlaybackChangeEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        private PlayModes _PlayMode;
        public PlayModes PlayMode
        {
            get { return _PlayMode; }
            set { _PlayMode = value; }
        }

        private bool m_canplay;
        public bool CanPlay
        {
            get { return m_canplay; }
            set { m_canplay = value; }
        }

        private int m_speed;
        public int Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        private Orientations m_orientation;
        public Orientations Orientation
        {
            get { return m_orientation; }
            set { m_orientation = value; }
        }

        private System.DateTime m_currentTime;
        public System.DateTime CurrentTime
        {
            get { return m_currentTime; }
            set { m_currentTime = value; }
        }

        /// <summary>
        /// This is a byte, so it can hold 0 to 255. It has the same type as bPlayPercent in the raw
        /// image properties struct.
        /// </summary>
        private byte m_ldpercent;
        public byte PlayPercent
        {
            get { return m_ldpercent; }
            set { m_ldpercent = value; }
        }

        /// <summary>
        /// This is a byte with the same 0 to 255 range. It is a different type from the int
        /// DownalodPercent used in the download message arguments.
        /// </summary>
        private byte m_downloadpercent;
        public byte DownloadPercent
        {
            get { return m_downloadpercent; }
            set { m_downloadpercent = value; }
        }
    }
}
