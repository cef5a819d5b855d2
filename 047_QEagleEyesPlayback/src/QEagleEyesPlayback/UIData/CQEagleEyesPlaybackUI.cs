/*
 * Holds the state that the playback window binds to: device and channel lists, event and record
 * search results, time positions and limits, search filters, alarm windows and on-screen text
 * options. Scalar properties keep a backing field and raise PropertyChanged with their own name on
 * every set, even when the value does not change, so bound controls refresh. Collection properties
 * are plain auto-properties. The collections themselves report item changes, but swapping one for
 * a new instance raises no notification. The constructor creates every collection and sets the
 * starting values the window sees before any search runs.
 */
namespace QEagleEyesPlayback.UIData
{
    using QEagleEyesPlayback.Define;
    using QEagleEyesPlaybackCommon.UI;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Data;

    public class CQEagleEyesPlaybackUI : INotifyPropertyChanged
    {
        /// <summary>
        /// Default collection view over EventList, taken once in the constructor.
        /// </summary>
        public ICollectionView EventList_View { get; set; }
        public ObservableCollection<CQCHSelectData_Event> EventList_SelectChannels { get; set; }
        public ObservableCollection<CQCHSelectData_Calendar> Calendar_SelectChannels { get; set; }
        /// <summary>
        /// Holds CQDeviceData entries, each possibly carrying further channels in Subs.
        /// </summary>
        public ObservableCollection<CQDeviceData> Devices { get; set; }
        public ObservableCollection<CQBackupData> BackupDatas { get; set; }
        /// <summary>
        /// The flags and text below drive optional device-name and custom text overlays for
        /// playback and backup.
        /// </summary>
        private bool m_IsShowPlaybackShowDeviceName;
        public bool IsShowPlaybackShowDeviceName
        {
            set
            {
                m_IsShowPlaybackShowDeviceName = value;
                this.Update("IsShowPlaybackShowDeviceName");
            }
            get
            {
                return m_IsShowPlaybackShowDeviceName;
            }
        }
        private string m_PlaybackDeviceName;
        public string PlaybackDeviceName
        {
            set
            {
                m_PlaybackDeviceName = value;
                this.Update("PlaybackDeviceName");
            }
            get
            {
                return m_PlaybackDeviceName;
            }
        }
        private bool m_IsShowPlaybackCustomOSD;
        public bool IsShowPlaybackCustomOSD
        {
            set
            {
                m_IsShowPlaybackCustomOSD = value;
                this.Update("IsShowPlaybackCustomOSD");
            }
            get
            {
                return m_IsShowPlaybackCustomOSD;
            }
        }
        private string m_PlaybackCustomOSD;
        public string PlaybackCustomOSD
        {
            set
            {
                m_PlaybackCustomOSD = value;
                this.Update("PlaybackCustomOSD");
            }
            get
            {
                return m_PlaybackCustomOSD;
            }
        }
        private bool m_IsShowBackupCustomOSD;
        public bool IsShowBackupCustomOSD
        {
            set
            {
                m_IsShowBackupCustomOSD = value;
                this.Update("IsShowBackupCustomOSD");
            }
            get
            {
                return m_IsShowBackupCustomOSD;
            }
        }
        private bool m_IsShowBackupDeviceName;
        public bool IsShowBackupDeviceName
        {
            set
            {
                m_IsShowBackupDeviceName = value;
                this.Update("IsShowBackupDeviceName");
            }
            get
            {
                return m_IsShowBackupDeviceName;
            }
        }
        private string m_BackupOSD;
        public string BackupOSD
        {
            set
            {
                m_BackupOSD = value;
                this.Update("BackupOSD");
            }
            get
            {
                return m_BackupOSD;
            }
        }
        
        public CQEagleEyesPlaybackUI()
        {
            BackupDatas = new ObservableCollection<CQBackupData>();
            EventList_SelectChannels = new ObservableCollection<CQCHSelectData_Event>();
            Devices = new ObservableCollection<CQDeviceData>();
            Calendar_SelectChannels = new ObservableCollection<CQCHSelectData_Calendar>();
            // Only the outer lists of time-range lists are created here, so inner lists must be
            // added before they can be filled.
            RecordDatas = new ObservableCollection< ObservableCollection<CQTimeRangeData>>();
            RecordDatas_Playback = new ObservableCollection<ObservableCollection<CQTimeRangeData>>();
            
            // Both time positions start at the moment of construction.
            m_CurrentDateTime = DateTime.Now;
            m_PlaybackDateTime = DateTime.Now;

            // Max and Min start at the widest DateTime range, so no limit applies until a caller
            // narrows it.
            m_MaxDateTime = DateTime.MaxValue;
            m_MinDateTime = DateTime.MinValue;

            EventList = new ObservableCollection<CQEventListData>();
            // EventList must exist before this call, since the view is taken from it.
            EventList_View = CollectionViewSource.GetDefaultView(EventList);
           
            // Event list paging starts with both directions enabled.
            m_IsEventListNext = m_IsEventListPrevious = true;
            // Pre- and post-alarm both start at 10. Of the search filters, only motion starts
            // true; event, manual and PIR start false.
            m_PostAlram = m_PreAlarm = 10;
            m_IsSearchMotion = true;

        }
        /// <summary>
        /// Source of EventList_View. Assigning a new collection after construction leaves the view
        /// on the old one.
        /// </summary>
        public ObservableCollection<CQEventListData> EventList
        {
            set;
            get;
        }
        private bool m_PlaybackBarIsDrag;
        public bool PlaybackBarIsDrag
        {
            set
            {
                m_PlaybackBarIsDrag = value;
                this.Update("PlaybackBarIsDrag");
            }
            get
            {
                return m_PlaybackBarIsDrag;
            }
        }
        private DateTime m_CurrentDateTime;
        public DateTime CurrentDateTime
        {
            set 
            {
                m_CurrentDateTime = value;
                this.Update("CurrentDateTime");
            }
            get
            {
                return m_CurrentDateTime;
            }
        }

        private DateTime m_MaxDateTime;
        public DateTime MaxDateTime
        {
            set
            {
                m_MaxDateTime = value;
                this.Update("MaxDateTime");
            }
            get
            {
                return m_MaxDateTime;
            }
        }

        private DateTime m_MinDateTime;
        public DateTime MinDateTime
        {
            set
            {
                m_MinDateTime = value;
                this.Update("MinDateTime");
            }
            get
            {
                return m_MinDateTime;
            }
        }

        private DateTime m_PlaybackDateTime;
        public DateTime PlaybackDateTime
        {
            set
            {
                m_PlaybackDateTime = value;
                this.Update("PlaybackDateTime");
            }
            get
            {
                return m_PlaybackDateTime;
            }
        }

        private bool m_IsBusy;
        public bool IsBusy 
        {
            set 
            { 
                m_IsBusy = value;
                this.Update("IsBusy");
            }
            get 
            {
                return m_IsBusy;
            }
        }

        private bool m_IsEventListPrevious;
        public bool IsEventListPrevious 
        {
            set 
            { 
                m_IsEventListPrevious = value;
                this.Update("IsEventListPrevious");
            }
            get 
            {
                return m_IsEventListPrevious;
            }
        }

        private bool m_IsEventListNext;
        public bool IsEventListNext 
        {
            set
            {
                m_IsEventListNext = value;
                this.Update("IsEventListNext");
            }
            get 
            {
                return m_IsEventListNext;
            }
        }

 

        private bool m_IsSearchEventRecord;
        public bool IsSearchEventRecord 
        {
            set
            {
                m_IsSearchEventRecord = value;
                this.Update("IsSearchEventRecord");
            }
            get 
            {
                return m_IsSearchEventRecord;
            }
        }

        private bool m_IsSearchManualRecord;
        public bool IsSearchManualRecord 
        {
            set
            {
                m_IsSearchManualRecord = value;
                this.Update("IsSearchManualRecord");
            }
            get 
            {
                return m_IsSearchManualRecord;
            }
        }

        private bool m_IsSearchMotion;
        public bool IsSearchMotion
        {
            set
            {
                m_IsSearchMotion = value;
                this.Update("IsSearchMotion");
            }
            get
            {
                return m_IsSearchMotion;
            }
        }

        private bool m_IsSearchPIR;
        public bool IsSearchPIR 
        {
            set
            {
                m_IsSearchPIR = value;
                this.Update("IsSearchPIR");
            }
            get 
            {
                return m_IsSearchPIR;
            }
        }

        private bool m_IsCanPlayback_Calendar;
        public bool IsCanPlayback_Calendar 
        {
            set
            {
                m_IsCanPlayback_Calendar = value;
                this.Update("IsCanPlayback_Calendar");
            }
            get 
            {
                return m_IsCanPlayback_Calendar;
            }
        }

        private bool m_IsCanBackup_Calendar;
        public bool IsCanBackup_Calendar 
        {
            set
            {
                m_IsCanBackup_Calendar = value;
                this.Update("IsCanBackup_Calendar");
            }
            get 
            {
                return m_IsCanBackup_Calendar;
            }
        }

 
        private string m_PlaybackMessage;
        public string PlaybackMessage 
        {
            set
            {
                m_PlaybackMessage = value;
                this.Update("PlaybackMessage");
            }
            get
            {
                return m_PlaybackMessage;
            }
        }
        
        /// <summary>
        /// Outer collection of inner time-range collections. Each inner collection is created by
        /// whoever fills it.
        /// </summary>
        public ObservableCollection<ObservableCollection<CQTimeRangeData>> RecordDatas { get; set; }

        public ObservableCollection<ObservableCollection<CQTimeRangeData>> RecordDatas_Playback { get; set; }

        

        private int m_PreAlarm;
        public int PreAlarm
        {
            set 
            {
                m_PreAlarm = value;
                this.Update("PreAlarm");
            }
            get 
            {
                return m_PreAlarm;
            }
        }
        private int m_PostAlram;
        public int PostAlram
        {
            set
            {
                m_PostAlram = value;
                this.Update("PostAlram");
            }
            get
            {
                return m_PostAlram;
            }
        }

        /// <summary>
        /// Not set by the constructor, so it stays at default(DateTime) until assigned; the same
        /// holds for CalendarBackup_End.
        /// </summary>
        private DateTime m_CalendarBackup_Begin;
        public DateTime CalendarBackup_Begin
        {
            set
            {
                m_CalendarBackup_Begin = value;
                this.Update("CalendarBackup_Begin");
            }
            get 
            {
                return m_CalendarBackup_Begin;
            }
        }

        private DateTime m_CalendarBackup_End;
        public DateTime CalendarBackup_End
        {
            set
            {
                m_CalendarBackup_End = value;
                this.Update("CalendarBackup_End");
            }
            get 
            {
                return m_CalendarBackup_End;
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised by every scalar property setter through Update.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. The name passed in must match
        /// the property name exactly, or bound controls will not refresh.
        /// </summary>
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion INotifyPropertyChanged
    }
}
