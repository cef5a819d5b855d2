/*
 * Bindable state for the timeline view: visible time range, current time, per-day and per-month
 * data markers, cameras, bookmarks, search filters, busy flags, download progress and alarm
 * padding. Most setters raise PropertyChanged under the property's own name, so WPF bindings
 * update on each assignment. Collections are exposed as ObservableCollection, which notify on item
 * changes; plain List properties notify only when the whole list is replaced. A few flags carry no
 * notification at all.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using PlayBack.DB;
using PlayBack.Define;


namespace PlayBack.UIData
{
    public class TimelineUI : INotifyPropertyChanged
    {
        #region "  propertys of TimelineUI change  "
        public DateTime LastRecordTime { get; set; }
        /// <summary>
        /// Starts with fixed MinTime and MaxTime bounds and CurrentTime at the moment of
        /// construction. Pre-alarm starts at 10, post-alarm at 20, and the high-quality duration at
        /// 1 minute 0 seconds. Nothing keeps MinTime below MaxTime or CurrentTime between them.
        /// </summary>
        public TimelineUI()
        {
            // LastRecordTime starts at DateTime.MinValue and has no notification, so bound
            // controls do not see later changes.
            LastRecordTime = DateTime.MinValue;
            m_HasDataList_Day = new List<DateTime>();
            m_HasDataList_Month = new List<DateTime>();
            SelectChannelList = new ObservableCollection<CameraData>();
            m_IsBusyUI = false;
            m_IsBusyUI_SearchEvent = false;
            m_CurrentTime = DateTime.Now;
            m_MaxTime = new DateTime(2022, 1, 1);
            m_MinTime = new DateTime(2006, 11, 1);
            CameraList = new ObservableCollection<CameraData>();
            BookmarkList = new ObservableCollection<Bookmarkdata>();
            m_PostAlaram = 20;
            m_PreAlaram = 10;
            m_Download = 0;
            m_HighQulityDration_Min = 1;
            m_HighQulityDration_Sec = 0;
        }

        private bool m_IsEnableSearchEvent_Previous;
        public bool IsEnableSearchEvent_Previous
        {
            get { return m_IsEnableSearchEvent_Previous; }
            set { m_IsEnableSearchEvent_Previous = value; Update("IsEnableSearchEvent_Previous"); }
        }

        private bool m_IsEnableSearchEvent_Next;
        public bool IsEnableSearchEvent_Next
        {
            get { return m_IsEnableSearchEvent_Next; }
            set { m_IsEnableSearchEvent_Next = value; Update("IsEnableSearchEvent_Next"); }
        }

        // Days that have data
        private List<DateTime> m_HasDataList_Day;
        /// <summary>
        /// Replacing the list raises HasDataList_Day. Adding to or removing from the existing list
        /// raises nothing, so a bound control sees changes only when a new list is assigned.
        /// </summary>
        public List<DateTime> HasDataList_Day
        {
            get { return m_HasDataList_Day; }
            set { m_HasDataList_Day = value; Update("HasDataList_Day"); }
        }

        // Months that have data
        private List<DateTime> m_HasDataList_Month;
        public List<DateTime> HasDataList_Month
        {
            get { return m_HasDataList_Month; }
            set { m_HasDataList_Month = value; Update("HasDataList_Month"); }
        }

        /// <summary>
        /// The collections notify on item changes, but assigning a new collection raises nothing,
        /// so bindings keep the old instance.
        /// </summary>
        public ObservableCollection<Bookmarkdata> BookmarkList { get; set; }
        public ObservableCollection<CameraData> SelectChannelList { get; set; }

        private bool m_IsEnableBookmark;
        public bool IsEnableBookmark
        {
            get
            {
                return m_IsEnableBookmark;
            }
            set
            {
                m_IsEnableBookmark = value;
                Update("IsEnableBookmark");
            }
        }
        private bool m_IsAVC2AVI;
        public bool IsAVC2AVI
        {
            get { return m_IsAVC2AVI; }
            // Unlike the other setters, this one raises only when the value actually changes. The
            // rest notify on every assignment, even of the same value.
            set { if (m_IsAVC2AVI != value) { m_IsAVC2AVI = value; Update("IsAVC2AVI"); } }
        }

        private int m_PostAlaram;
        /// <summary>
        /// The property is spelled PostAlram while its field is m_PostAlaram. The name passed to
        /// Update must stay identical to the property name, or bindings to PostAlram stop
        /// refreshing.
        /// </summary>
        public int PostAlram
        {
            get { return m_PostAlaram; }
            set { m_PostAlaram = value; Update("PostAlram"); }
        }

        private int m_PreAlaram;
        public int PreAlarm
        {
            get { return m_PreAlaram; }
            set { m_PreAlaram = value; Update("PreAlarm"); }
        }

        private bool m_IsBusyUI_SearchEvent;
        public bool IsBusyUI_SearchEvent
        {
            get { return m_IsBusyUI_SearchEvent; }
            set { m_IsBusyUI_SearchEvent = value; Update("IsBusyUI_SearchEvent"); }
        }

        private bool m_IsBusyUI;
        /// <summary>
        /// IsBusyUI and IsBusyUI_SearchEvent are independent flags; setting one does not affect the
        /// other.
        /// </summary>
        public bool IsBusyUI
        {
            get { return m_IsBusyUI; }
            set { m_IsBusyUI = value; Update("IsBusyUI"); }
        }

        private bool m_IsEnablePlaybackButton;

        private DateTime m_MinTime;
        public DateTime MinTime
        {
            get { return m_MinTime; }
            set { m_MinTime = value; Update("MinTime"); }
        }

        private DateTime m_MaxTime;
        public DateTime MaxTime
        {
            get { return m_MaxTime; }
            set { m_MaxTime = value; Update("MaxTime"); }
        }

        private double m_Download;
        private string m_DownloadChannelName;

        /// <summary>
        /// Download is a double with no range check; it starts at 0. DownloadChannelName starts
        /// null.
        /// </summary>
        public double Download
        {
            get { return m_Download; }
            set { m_Download = value; Update("Download"); }
        }

        public string DownloadChannelName
        {
            get { return m_DownloadChannelName; }
            set { m_DownloadChannelName = value; Update("DownloadChannelName"); }
        }

        // Current Time
        private DateTime m_CurrentTime;
        /// <summary>
        /// Every assignment raises CurrentTime, so frequent updates each trigger a binding refresh.
        /// </summary>
        public DateTime CurrentTime
        {
            get { return m_CurrentTime; }
            set { m_CurrentTime = value; Update("CurrentTime"); }
        }

        public ObservableCollection<CameraData> CameraList { get; set; }

        // Search options
        private bool m_IsSearch_Motion;
        private bool m_IsSearch_Alarm;
        private bool m_IsSearch_Manual;

        /// <summary>
        /// All three search flags start false, and none of them affects the others.
        /// </summary>
        public bool IsSearch_Motion
        {
            get { return m_IsSearch_Motion; }
            set { m_IsSearch_Motion = value; Update("IsSearch_Motion"); }
        }

        public bool IsSearch_Alarm
        {
            get { return m_IsSearch_Alarm; }
            set { m_IsSearch_Alarm = value; Update("IsSearch_Alarm"); }
        }

        public bool IsSearch_Manual
        {
            get { return m_IsSearch_Manual; }
            set { m_IsSearch_Manual = value; Update("IsSearch_Manual"); }
        }

        private int m_HighQulityDration_Min;
        /// <summary>
        /// Minutes and seconds are two separate ints with no normalisation. For example, 0 minutes
        /// 90 seconds is stored as given rather than folded into 1 minute 30 seconds.
        /// </summary>
        public int HighQulityDration_Min
        {
            get { return m_HighQulityDration_Min; }
            set
            {
                m_HighQulityDration_Min = value;
                Update("HighQulityDration_Min");
            }
        }

        private int m_HighQulityDration_Sec;
        public int HighQulityDration_Sec
        {
            get { return m_HighQulityDration_Sec; }
            set
            {
                m_HighQulityDration_Sec = value;
                Update("HighQulityDration_Sec");
            }
        }

        /// <summary>
        /// IsNVR, IsDVR and IsStorageCamera are plain flags without notification. All start false,
        /// and nothing here keeps them mutually exclusive.
        /// </summary>
        public bool IsNVR { get; set; }
        public bool IsDVR { get; set; }
        public bool IsStorageCamera { get; set; }

        #endregion


        #region "	Event 	"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each notifying setter passes its own property name. With no subscribers the call does
        /// nothing.
        /// </summary>
        private void Update(string name)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

    }

}
