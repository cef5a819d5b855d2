using System.Collections.ObjectModel;
using System.ComponentModel;
using QRecordUIDB.Define;

namespace QRecordUI_CMS
{
    /// <summary>
    /// The link to the failover server, as the recorder backed up by one sees it.
    /// </summary>
    public enum FOSBackupStates { WaitConnect = 0, Connected, Synchronous, Fail }
}

namespace QRecordUI_CMS.UIData
{
    /// <summary>
    /// What the recording screen shows: the cameras (all, and those of the chosen state), the disks, the failover
    /// sources, the link to the failover server, the number of streams in each state, and the push test.
    /// </summary>
    public class MainUI : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CameraData> Cameras { get; } = new ObservableCollection<CameraData>();
        public ObservableCollection<CameraData> Cameras_Filter { get; } = new ObservableCollection<CameraData>();
        public ObservableCollection<HDDStatus> HDDStatusList { get; } = new ObservableCollection<HDDStatus>();
        public ObservableCollection<CQFos_Source> FosDatas { get; } = new ObservableCollection<CQFos_Source>();

        private bool m_IsBusy;
        public bool IsBusy { get { return m_IsBusy; } set { Set(ref m_IsBusy, value, "IsBusy"); } }

        private bool m_IsAllStop = true;
        public bool IsAllStop { get { return m_IsAllStop; } set { Set(ref m_IsAllStop, value, "IsAllStop"); } }

        private FOSBackupStates m_FOSBackupState;
        public FOSBackupStates FOSBackupState { get { return m_FOSBackupState; } set { Set(ref m_FOSBackupState, value, "FOSBackupState"); } }

        private string m_FOSAddress;
        public string FOSAddress { get { return m_FOSAddress; } set { Set(ref m_FOSAddress, value, "FOSAddress"); } }

        private int m_RecordCount, m_StandbyCount, m_ConnectCount, m_StopCount, m_ErrorCount, m_HDDFullCount;
        public int RecordCount { get { return m_RecordCount; } set { Set(ref m_RecordCount, value, "RecordCount"); } }
        public int StandbyCount { get { return m_StandbyCount; } set { Set(ref m_StandbyCount, value, "StandbyCount"); } }
        public int ConnectCount { get { return m_ConnectCount; } set { Set(ref m_ConnectCount, value, "ConnectCount"); } }
        public int StopCount { get { return m_StopCount; } set { Set(ref m_StopCount, value, "StopCount"); } }
        public int ErrorCount { get { return m_ErrorCount; } set { Set(ref m_ErrorCount, value, "ErrorCount"); } }
        public int HDDFullCount { get { return m_HDDFullCount; } set { Set(ref m_HDDFullCount, value, "HDDFullCount"); } }

        /// <summary>The channel that the push test buttons push for, and how many times the repeat has pushed.</summary>
        private int m_TestChannel = 1, m_TestCount;
        public int TestChannel { get { return m_TestChannel; } set { Set(ref m_TestChannel, value, "TestChannel"); } }
        public int TestCount { get { return m_TestCount; } set { Set(ref m_TestCount, value, "TestCount"); } }

        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
