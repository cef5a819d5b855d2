using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using PlayBack.Define;

namespace PlayBack.UIData
{
    /// <summary>
    /// View model of the advanced backup (Backup_1): the day's events, the queue of clips, the manual range and the
    /// seconds taken before and after an event.
    /// </summary>
    public class Backup_1UI : INotifyPropertyChanged
    {
        private DateTime m_CurrentDateTime, m_ManulBackup_StartTime, m_ManulBackup_EndTime;
        private bool m_IsBusy;
        private int m_PreAlarm = 10, m_PostAlram = 20;

        public Backup_1UI()
        {
            BackupEvents = new ObservableCollection<CQEventData>();
            BackupList = new ObservableCollection<CQBackupListData>();
            Lang = LocaLization.Create();
        }

        public ObservableCollection<CQEventData> BackupEvents { get; set; }
        public ObservableCollection<CQBackupListData> BackupList { get; set; }
        public LocaLization Lang { get; set; }

        /// <summary>
        /// Setting it also sets the manual range to the minute before and the minute after it.
        /// </summary>
        public DateTime CurrentDateTime
        {
            get { return m_CurrentDateTime; }
            set
            {
                m_CurrentDateTime = value; Update("CurrentDateTime");
                ManulBackup_StartTime = value.AddMinutes(-1);
                ManulBackup_EndTime = value.AddMinutes(1);
            }
        }
        public DateTime ManulBackup_StartTime { get { return m_ManulBackup_StartTime; } set { m_ManulBackup_StartTime = value; Update("ManulBackup_StartTime"); } }
        public DateTime ManulBackup_EndTime { get { return m_ManulBackup_EndTime; } set { m_ManulBackup_EndTime = value; Update("ManulBackup_EndTime"); } }
        public bool IsBusy { get { return m_IsBusy; } set { m_IsBusy = value; Update("IsBusy"); } }
        public int PreAlarm { get { return m_PreAlarm; } set { m_PreAlarm = value; Update("PreAlarm"); } }
        public int PostAlram { get { return m_PostAlram; } set { m_PostAlram = value; Update("PostAlram"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
