using System.Collections.ObjectModel;
using System.ComponentModel;
using PlayBack;
using QuickPlay.DB;
using QuickPlay.Define;

namespace QuickPlay.UIData
{
    /// <summary>
    /// The control's bound state: its mode, the clip, the message, the channel list and which buttons show.
    /// </summary>
    public class QuickPlayUI : INotifyPropertyChanged
    {
        public enum EnumMode
        {
            Preview,
            Downlaod,
            OnlyDownloadPlayback,
            OnlyDownloadPlaybackWaitReplay,
            Playback
        }

        private string m_Message;
        private bool m_IsCanBackup;
        private bool m_IsMediaControl;

        public QuickPlayUI()
        {
            SelectList = new ObservableCollection<CameraData>();
        }

        public EnumMode Mode { get; set; }
        public QuickPlayContent QuickPlaycontent { get; set; }
        public LocaLization Localization { get; set; }
        public ObservableCollection<CameraData> SelectList { get; set; }
        public bool IsBusy { get; set; }
        public bool SelectEnable { get; set; }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; Update("Message"); }
        }

        /// <summary>
        /// The clip can be backed up (shows the backup button).
        /// </summary>
        public bool IsCanBackup
        {
            get { return m_IsCanBackup; }
            set { m_IsCanBackup = value; Update("IsCanBackup"); }
        }

        /// <summary>
        /// The clip plays in the player (shows the snapshot button).
        /// </summary>
        public bool IsMediaControl
        {
            get { return m_IsMediaControl; }
            set { m_IsMediaControl = value; Update("IsMediaControl"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Update(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
