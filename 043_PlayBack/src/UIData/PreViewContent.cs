using System;
using System.ComponentModel;

namespace PlayBack.UIData
{
    /// <summary>
    /// The preview playback of the timeline: the recording it plays (address, account, channel, from StartTime to
    /// EndTime) and its state. IsLoad: the player holds an open playback; IsPreviewPlay: it plays; IsSeek: the user is
    /// moving the time, so the player's time is not taken. The flags the buttons show notify.
    /// </summary>
    public class PreViewContent : INotifyPropertyChanged
    {
        private bool m_IsEnablePlaybackButton, m_IsPreviewPlay, m_IsShowPlaybackSpeedNormalButton;

        public bool IsLoad { get; set; }
        public bool IsSeek { get; set; }
        public bool IsCanPlaybackDevice { get; set; }
        public bool IsNVRBackup { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime LastSeek { get; set; }
        public int SeeTimeout { get; set; }

        public bool IsPreviewPlay { get { return m_IsPreviewPlay; } set { m_IsPreviewPlay = value; Update("IsPreviewPlay"); } }
        public bool IsEnablePlaybackButton { get { return m_IsEnablePlaybackButton; } set { m_IsEnablePlaybackButton = value; Update("IsEnablePlaybackButton"); } }
        public bool IsShowPlaybackSpeedNormalButton { get { return m_IsShowPlaybackSpeedNormalButton; } set { m_IsShowPlaybackSpeedNormalButton = value; Update("IsShowPlaybackSpeedNormalButton"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
