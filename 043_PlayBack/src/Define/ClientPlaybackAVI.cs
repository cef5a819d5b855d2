/*
 * Holds the state of one client-side AVI playback: file, speed, direction, seek flag, snapshot
 * path and play position. Only IsOpen and PlayPercent raise PropertyChanged, so bound controls
 * follow those two values and nothing else.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using PlayBack.DB;

namespace PlayBack.Define
{
    // Client playback
    public class ClientPlaybackAVI : INotifyPropertyChanged
    {
        public string SnapPath { get; set; }

        double m_PlayPercent;
        private bool m_IsOpen;

        public bool IsSeek { get; set; }

        #region "	Event(name & function)"

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged under the given name, which must equal the property name for
        /// bindings to update. Without subscribers it does nothing.
        /// </summary>
        private void Update(string name)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        /// <summary>
        /// Starts closed, at position 0, with zero speed and direction and an empty file name.
        /// </summary>
        public ClientPlaybackAVI()
        {
            m_PlayPercent = 0;
            Speed = 0;
            Direction = 0;
            FileName = "";
            m_IsOpen = false;
            IsSeek = false;
        }

        public int Speed { get; set; }

        public int Direction { get; set; }

        public string FileName { get; set; }

        public double PlayPercent
        {
            get { return m_PlayPercent; }
            // Notifies on every set, even when the value is unchanged. No range is enforced, so
            // the caller decides the scale.
            set { m_PlayPercent = value; Update("PlayPercent"); }
        }

        public bool IsOpen
        {
            get
            {
                return m_IsOpen;
            }
            set
            {
                m_IsOpen = value;
                Update("IsOpen");
            }
        }

    }

}
