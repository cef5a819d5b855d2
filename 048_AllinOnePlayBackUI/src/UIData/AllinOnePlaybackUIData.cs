using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AllinOnePlayBack.Define;

namespace AllinOnePlayBack.UIData
{
    /// <summary>
    /// The control's bound state: the recorders, the seek and play times, what the buttons may do, and the backup.
    /// </summary>
    public class AllinOnePlaybackUIData : INotifyPropertyChanged
    {
        private DateTime m_SeekDateTime = DateTime.Now;
        private DateTime m_PlayTime = DateTime.Now;
        private bool m_CanUsePlaybackOperate;
        private bool m_CanSeek;
        private bool m_OpenPlay;
        private bool m_IsPlaying;

        public AllinOnePlaybackUIData()
        {
            AllinOneDeviceList = new ObservableCollection<IPDeviceItem>();
            BackupUIData = new BackupUIData();
        }

        public ObservableCollection<IPDeviceItem> AllinOneDeviceList { get; set; }

        public BackupUIData BackupUIData { get; set; }

        public DateTime SeekDateTime
        {
            get { return m_SeekDateTime; }
            set { m_SeekDateTime = value; Update("SeekDateTime"); }
        }

        public DateTime PlayTime
        {
            get { return m_PlayTime; }
            set { m_PlayTime = value; Update("PlayTime"); }
        }

        public bool CanUsePlaybackOperate
        {
            get { return m_CanUsePlaybackOperate; }
            set { m_CanUsePlaybackOperate = value; Update("CanUsePlaybackOperate"); }
        }

        public bool CanSeek
        {
            get { return m_CanSeek; }
            set { m_CanSeek = value; Update("CanSeek"); }
        }

        public bool OpenPlay
        {
            get { return m_OpenPlay; }
            set { m_OpenPlay = value; Update("OpenPlay"); }
        }

        public bool IsPlaying
        {
            get { return m_IsPlaying; }
            set { m_IsPlaying = value; Update("IsPlaying"); }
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

    /// <summary>
    /// The backup window's range, channels, file and progress.
    /// </summary>
    public class BackupUIData : INotifyPropertyChanged
    {
        private DateTime m_Begin;
        private DateTime m_End;
        private string m_Save;
        private int m_Progress;
        private bool m_IsBackuping;
        private bool m_IsCanBackupStop;

        public BackupUIData()
        {
            BackupChannels = new ObservableCollection<CQBackupChannelData>();
        }

        public ObservableCollection<CQBackupChannelData> BackupChannels { get; set; }

        public DateTime Begin
        {
            get { return m_Begin; }
            set { m_Begin = value; Update("Begin"); }
        }

        public DateTime End
        {
            get { return m_End; }
            set { m_End = value; Update("End"); }
        }

        public string Save
        {
            get { return m_Save; }
            set { m_Save = value; Update("Save"); }
        }

        public int Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; Update("Progress"); }
        }

        public bool IsBackuping
        {
            get { return m_IsBackuping; }
            set { m_IsBackuping = value; Update("IsBackuping"); }
        }

        public bool IsCanBackupStop
        {
            get { return m_IsCanBackupStop; }
            set { m_IsCanBackupStop = value; Update("IsCanBackupStop"); }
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
