namespace QEagleEyesPlayback.Define
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// One entry of the backup queue: the source, the range and the files it is saved to. Progress and State are
    /// shown in the backup list.
    /// </summary>
    public class CQBackupData : INotifyPropertyChanged
    {
        public enum States
        {
            /// <summary>
            /// Queued, not started yet.
            /// </summary>
            Wait,
            Backup,
            Fail,
            Cancel,
            Compelete
        }

        private States m_State;
        private int m_Progress;

        public States State
        {
            get { return m_State; }
            set { m_State = value; Update("State"); }
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; Update("Progress"); }
        }

        public string Name { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public System.Windows.Size BackupSize { get; set; }
        public bool IsToAVI { get; set; }
        public string OSD_Custom { get; set; }
        public string OSD_DeivceName { get; set; }
        public string SaveFile_AVC { get; set; }
        public string SaveFile_AVI { get; set; }
        public string SaveFile_AVI_OSDTemp { get; set; }
        public string SaveFile_IDX { get; set; }
        public string SaveFile_GRP { get; set; }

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
