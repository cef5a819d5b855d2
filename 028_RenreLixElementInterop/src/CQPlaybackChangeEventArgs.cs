using System;
using System.Windows;

namespace RenreLixElement_Interop
{
    /// <summary>
    /// Direction of play, numbered as QRecordPlayback.Oretetions, which the native player takes. Backward is the
    /// name QEagleEyesPlayback gives Rewind.
    /// </summary>
    public enum Orientations
    {
        Forward = 1,
        Rewind = 0,
        Backward = Rewind,
    }

    /// <summary>
    /// What a player reports as it plays: the time shown, how far the download has come, the state, direction and
    /// speed step.
    /// </summary>
    public class CQPlaybackChangeEventArgs : RoutedEventArgs
    {
        public CQPlaybackChangeEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public DateTime CurrentTime { get; set; }
        public DateTime DownloadTime { get; set; }
        public QRecordPlayback.PlayStates PlayMode { get; set; }
        public Orientations Orientation { get; set; }
        public int Speed { get; set; }
    }
}
