/*
 * Defines the data objects and UI state for multi-channel playback, plus a helper that sorts
 * ListView columns. IPDeviceItem and IPDeviceItemExport wrap an IPDevice and add selection and
 * export state for device lists. PlaybackData wraps one selected IPDeviceItem with its playback
 * state, its search results and its per-device folders on disk. TimelineControl and
 * TimelineThumbnail hold what one timeline row shows, and MultiPlayBackUIData gathers those rows,
 * the device lists and the zoom tables for the window. The UI-data classes raise PropertyChanged
 * from each notifying setter through a private Update helper so WPF bindings refresh; the device
 * classes pass the property name to the inherited Update instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using MultiPlayBack;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using MultiPlayBackCommon.Define;
using WelbeVan;

namespace MultiPlayBack.Define
{
    /// <summary>
    /// Device entry shown in the export window; SelectDeviceContainSelect picks its row style from
    /// StateType.
    /// </summary>
    public class IPDeviceItemExport : IPDevice
    {
        /// <summary>
        /// The three states map one-to-one onto the NoPermessionBuckup, NoRecordData and OK styles
        /// of SelectDeviceContainSelect.
        /// </summary>
        public enum StateTypes
        {
            OK, NoRecordData, NoPermessionBuckup
        }

        private bool m_IsSelect;
        private StateTypes m_StateType;
        /// <summary>
        /// Plain auto-property: changing it raises no notification, unlike IsSelect and StateType.
        /// </summary>
        public MultiPlayBackUIData.SelectModes PlaybackMode { get; set; }

        /// <summary>
        /// Copies the device through the base constructor; a caller that passes no state gets OK.
        /// </summary>
        public IPDeviceItemExport(IPDevice data, StateTypes statetype = StateTypes.OK)
            : base(data)
        {
            this.m_StateType = statetype;
        }

        public bool IsSelect
        {
            get
            {
                return this.m_IsSelect;
            }
            set
            {
                this.m_IsSelect = value;
                // Passes the property name to the inherited Update so a bound checkbox follows the
                // new value.
                this.Update("IsSelect");
            }
        }

        /// <summary>
        /// A StyleSelector chooses the style when the row container is prepared, so changing this
        /// later does not by itself swap the row style.
        /// </summary>
        public StateTypes StateType
        {
            get
            {
                return this.m_StateType;
            }
            set
            {
                this.m_StateType = value;
                this.Update("StateType");
            }
        }
    }

    /// <summary>
    /// Node of the device tree; DeviceListDataTemplateSelector shows it with the Record template
    /// when SubList has entries and with the Camera template when SubList is empty.
    /// </summary>
    public class IPDeviceItem : IPDevice
    {
        /// <summary>
        /// Names how the entry was picked; SelectTypes2Brush turns ListViewSelect into green,
        /// OCXSelect into red and None into a transparent brush.
        /// </summary>
        public enum SelectTypes
        {
            None, ListViewSelect, OCXSelect
        }

        /// <summary>
        /// Child devices under this entry; both constructors create it empty, so it is never null
        /// after construction and a node counts as a leaf until children are added.
        /// </summary>
        public List<IPDeviceItem> SubList { get; set; }
        private SelectTypes m_SelectType;
        private bool m_IsSelect;

        /// <summary>
        /// An entry filled in field by field, as the device list of the recording server makes them.
        /// </summary>
        public IPDeviceItem()
        {
            this.SubList = new List<IPDeviceItem>();
        }

        /// <summary>
        /// Copies the device fields through the base constructor and starts with no children.
        /// </summary>
        public IPDeviceItem(IPDevice data)
            : base(data)
        {
            this.SubList = new List<IPDeviceItem>();
        }

        /// <summary>
        /// Bound through SelectTypes2Brush, so each change to it recolours the entry.
        /// </summary>
        public SelectTypes SelectType
        {
            get
            {
                return this.m_SelectType;
            }
            set
            {
                this.m_SelectType = value;
                this.Update("SelectType");
            }
        }

        public bool IsSelect
        {
            get
            {
                return this.m_IsSelect;
            }
            set
            {
                this.m_IsSelect = value;
                this.Update("IsSelect");
            }
        }

        /// <summary>
        /// Builds a one-line summary such as "IP:… Port:… Channel:… DeviceType:… IsSelect:True" for
        /// logging.
        /// </summary>
        public override string ToString()
        {
            StringBuilder tmpstrb = new StringBuilder();

            tmpstrb.Append("IP:" + this.IP);
            tmpstrb.Append(" Port:" + this.Port);
            tmpstrb.Append(" Channel:" + this.Channel);
            tmpstrb.Append(" DeviceType:" + this.DeviceType);
            tmpstrb.Append(" IsSelect:" + this.IsSelect.ToString());
            return tmpstrb.ToString();
        }
    }

    /// <summary>
    /// Playback session for one device: it keeps the chosen time range, the CGI and player states,
    /// the recorded-file list, the searched days, thumbnails and download progress.
    /// </summary>
    public class PlaybackData : IPDevice
    {
        /// <summary>
        /// Name of the folder under the application base directory where DownloadOpenSavePath
        /// places each device's files.
        /// </summary>
        public const string Folder = "Multiback";

        public enum PlayDirections
        {
            Forward, Rewind, Slow
        }

        public enum Types
        {
            CGI, Download
        }
        
        public enum Statess
        {
            Closed, Closing, Opening, Play, Pause, Error
        }

        public enum Errors
        {
            NoRecordData, PlaybackFail
        }

        /// <summary>
        /// None has no explicit value and END is set to 0, so both are 0 and a fresh PlaybackData
        /// has OCX_PlaySate equal to END.
        /// </summary>
        public enum OCX_PlaySates
        {
            None,
            END = 0,
            PLAY = 1,
            PAUSE = 2,
            STEP_FF = 3,
            PBSTATUS_STEP_REW = 4,
            PBSTATUS_EVENT = 5,
            PBSTATUS_FF_4 = 6,
            PBSTATUS_FF_8 = 7,
            PBSTATUS_FF_16 = 8,
            PBSTATUS_FF_32 = 9,
            PBSTATUS_SLOW_4 = 10,
            PBSTATUS_SLOW_8 = 11,
            PBSTATUS_REW_4 = 12,
            PBSTATUS_REW_8 = 13,
            PBSTATUS_REW_16 = 14,
            PBSTATUS_REW_32 = 15,
            PBSTATUS_FF_2 = 16,
            PBSTATUS_REW_1 = 17,
            PBSTATUS_REW_2 = 18,
            PBSTATUS_START = 19,
            PBSTATUS_STOP = 20,

        }

        /// <summary>
        /// Thumbnail image strings keyed by the time they show; the constructor starts it empty.
        /// </summary>
        public Dictionary<DateTime, string> Thumbnails { get; set; }

        /// <summary>
        /// Invariant culture keeps the "/" and ":" separators fixed whatever the user's locale, and
        /// HH gives a 24-hour clock.
        /// </summary>
        public string BeginTime()
        {
            return this.Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }

        public string EndTime()
        {
            return this.End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Only the day is kept: a search at 14:30 adds that day's midnight, and the List also
        /// keeps a day that was added before.
        /// </summary>
        public void AddSearchDate(DateTime datetime)
        {
            this.SearchedList.Add(datetime.Date);
        }

        /// <summary>
        /// The IPDeviceItem is both copied into the base IPDevice and kept as Item, so later
        /// changes to the item's own selection fields are seen through Item only.
        /// </summary>
        public PlaybackData(MultiPlayBack.Define.IPDeviceItem data)
            : base(data)
        {
            this.SearchedList = new List<DateTime>();
            this.Item = data;
            // MinValue stands for no NVR last time received yet.
            this.NVRLastTime = DateTime.MinValue;

            // Joins the application base directory directly to Folder and then to a subfolder
            // named from IP, Port and Channel, for example {base}Multiback\{IP}_{Port}_{Channel}\,
            // so each channel of each device gets its own folder and the path already ends with a
            // backslash.
            this.DownloadOpenSavePath = string.Format(@"{0}{1}\{2}_{3}_{4}\", AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Folder, data.IP, data.Port, data.Channel);
            // Nested under the device folder as ...\Thumbnail\, again ending with a backslash.
            this.ThumbnailPath = string.Format(@"{0}{1}\", this.DownloadOpenSavePath, "Thumbnail");
            this.Thumbnails = new Dictionary<DateTime, string>();
            this.RecordList = new RenreLixElement_Interop.CQPlayFileList();
        }

        public TimelineControl Timeline { get; set; }

        /// <summary>
        /// The recorded files the searches found, by begin.
        /// </summary>
        public RenreLixElement_Interop.CQPlayFileList RecordList { get; set; }

        /// <summary>
        /// The same IPDeviceItem passed to the constructor.
        /// </summary>
        public IPDeviceItem Item { get; set; }

        public Types Type { get; set; }

        public DateTime Begin { get; set; }

        public DateTime End { get; set; }

        /// <summary>
        /// Defaults to Closed, the first member, until someone sets it.
        /// </summary>
        public Statess CGIState { get; set; }

        public OCX_PlaySates OCX_PlaySate { get; set; }

        public string DownloadFolder { get; set; }
        public int uID { get; set; }
        /// <summary>
        /// Days already searched, each stored as a midnight DateTime by AddSearchDate.
        /// </summary>
        public List<DateTime> SearchedList { get; set; }
        public bool IsNVRLastTime { get; set; }
        public Errors Error { get; set; }

        public PlayDirections PlayDirection { get; set; }
        public DateTime NVRLastTime { get; set; }

        public MultiPlayBackUIData.SelectModes PlaybackMode { get; set; }

        //下載影片開啟或是存檔的位置 // 不要再加反斜線請
        public string DownloadOpenSavePath { get; set; }
        // 截圖的位置 不要再加反斜線請
        public string ThumbnailPath { get; set; }

        //當下請求載入容量
        public int DataLoad { get; set; }

        //當下已經載入容量
        public int PayLoad { get; set; }

        /// <summary>
        /// Prefixes the times and states to the base IPDevice summary; PlaybackData derives from
        /// IPDevice, so IPDeviceItem's ToString is not the one used here.
        /// </summary>
        public override string ToString()
        {
            StringBuilder tmpstrb = new StringBuilder();
            tmpstrb.Append("BeginTime:" + this.BeginTime());
            tmpstrb.Append(" EndTime:" + this.EndTime());
            tmpstrb.Append(" CGIState:" + this.CGIState);
            tmpstrb.Append(" OCX_PlaySate:" + this.OCX_PlaySate);
            tmpstrb.Append(" " + base.ToString());
            return tmpstrb.ToString();
        }
    }

    /// <summary>
    /// One thumbnail on a timeline: the time it shows and its image string, each setter raising
    /// PropertyChanged.
    /// </summary>
    public class TimelineThumbnail : INotifyPropertyChanged
    {
        private DateTime m_Time;
        private string m_Image;

        public DateTime Time
        {
            get
            {
                return this.m_Time;
            }
            set
            {
                this.m_Time = value;
                this.Update("Time");
            }
        }

        public string Image
        {
            get
            {
                return this.m_Image;
            }
            set
            {
                this.m_Image = value;
                this.Update("Image");
            }
        }

        #region 簡易通知更新資料 ------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached; every setter
        /// above calls it after storing the value.
        /// </summary>
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion -------------------------------------------------
    }

    /// <summary>
    /// View model for one timeline row: the current position and its bounds, the selected range,
    /// the visible span, flags for which layers are drawn, the device names, the caption texts and
    /// the thumbnail shown.
    /// </summary>
    public class TimelineControl : INotifyPropertyChanged
    {
        private TimelineThumbnail m_ThumbnailData;
        private DateTime m_CurrentDateTime;
        private int m_Index;
        private bool m_RefreshFlag;
        private string m_DeviceName;
        private string m_DeviceName1;
        private BufferShowDataManager m_TotalDeviceData;
        private DateTime m_SelectBegin;
        private DateTime m_SelectEnd;
        private TimeSpan m_ShowDuration;
        private bool m_IsDrag;
        private DateTime m_CurrentDateTimeMax;
        private DateTime m_CurrentDateTimeMin;
        private bool m_IsShowSelectRange;
        private bool m_IsShowSelectRangeFeature; // F.F. F.R. 選取時是否要顯現
        private bool m_IsShowTotalData;
        private bool m_IsShowTimeGrid;
        private bool m_IsShowDeviceData;

        //設定為播放選取段
        public bool IsPlaySelectRange { get; set; }

        //非逐格才會觸發，時間軸放開時 
        public DateTime TemplateSeekTime { get; set; }

        public bool IsSeek { get; set; }

        /// <summary>
        /// Sets its defaults without raising notifications, since it writes the fields directly;
        /// TotalDeviceData is the one value set through its property.
        /// </summary>
        public TimelineControl()
        {
            this.IsSeek = false;
            // The index starts at -1 rather than 0.
            this.m_Index = -1;
            // The position starts at the moment of construction, while CurrentDateTimeMin,
            // CurrentDateTimeMax, SelectBegin and SelectEnd stay at DateTime.MinValue until set.
            this.m_CurrentDateTime = DateTime.Now;
            this.m_DeviceName = "";
            this.m_DeviceName1 = "";
            this.TotalDeviceData =
                new BufferShowDataManager();
            // Five minutes matches the first entry of MultiPlayBackUIData.ShowTimeSpan and
            // MilestoneScales.
            this.m_ShowDuration = TimeSpan.FromMinutes(5);
            this.m_IsShowSelectRangeFeature = true;
            // English defaults for the selection captions and the menu items below; callers can
            // overwrite them with localized text.
            this.SelectionTitleBeginLeft = "Begin";
            this.SelectionTitleEndLeft = "End";
            this.SelectionTitleDurationLeft = "Duration";

            this.SelectionTitleBeginRight = "Begin";
            this.SelectionTitleEndRight = "End";
            this.SelectionTitleDurationRight = "Duration";

            this.MenuItem_GotoTime = "Go to Time";
            this.MenuItem_PlaySelect = "Play Select";
            this.MenuItem_ShowSelect = "Show Select";
            this.MenuItem_ExportSelect = "Export Select";
            
            // A fresh thumbnail object, so bindings to ThumbnailData.Time and ThumbnailData.Image
            // never start from null.
            m_ThumbnailData = new TimelineThumbnail();
        }

        public string SelectionTitleBeginLeft { get; set; }
        public string SelectionTitleEndLeft { get; set; }
        public string SelectionTitleDurationLeft { get; set; }

        public string SelectionTitleBeginRight { get; set; }
        public string SelectionTitleEndRight { get; set; }
        public string SelectionTitleDurationRight { get; set; }

        public string MenuItem_GotoTime { get; set; }
        public string MenuItem_PlaySelect { get; set; }
        public string MenuItem_ShowSelect { get; set; }
        public string MenuItem_ExportSelect { get; set; }

        /// <summary>
        /// Each set raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public DateTime CurrentDateTime
        {
            get
            {
                return this.m_CurrentDateTime;
            }
            set
            {
                this.m_CurrentDateTime = value;
                this.Update("CurrentDateTime");
            }
        }

        /// <summary>
        /// Upper and lower bounds for CurrentDateTime; the setters store the value as given and do
        /// not clamp CurrentDateTime.
        /// </summary>
        public DateTime CurrentDateTimeMax
        {
            get
            {
                return this.m_CurrentDateTimeMax;
            }
            set
            {
                this.m_CurrentDateTimeMax = value;
                this.Update("CurrentDateTimeMax");
            }
        }

        public DateTime CurrentDateTimeMin
        {
            get
            {
                return this.m_CurrentDateTimeMin;
            }
            set
            {
                this.m_CurrentDateTimeMin = value;
                this.Update("CurrentDateTimeMin");
            }
        }

        public bool IsShowSelectRange
        {
            get
            {
                return this.m_IsShowSelectRange;
            }
            set
            {
                this.m_IsShowSelectRange = value;
                this.Update("IsShowSelectRange");
            }
        }

        public int Index
        {
            get
            {
                return this.m_Index;
            }
            set
            {
                this.m_Index = value;
                this.Update("Index");
            }
        }

        public bool RefreshFlag
        {
            get
            {
                return this.m_RefreshFlag;
            }
            set
            {
                this.m_RefreshFlag = value;
                this.Update("RefreshFlag");
            }
        }

        public bool IsDrag
        {
            get
            {
                return this.m_IsDrag;
            }
            set
            {
                this.m_IsDrag = value;
                this.Update("IsDrag");
            }
        }

        public bool IsShowSelectRangeFeature
        {
            get
            {
                return this.m_IsShowSelectRangeFeature;
            }
            set
            {
                this.m_IsShowSelectRangeFeature = value;
                this.Update("IsShowSelectRangeFeature");
            }
        }

        /// <summary>
        /// Replacing the whole manager notifies; changes made inside the existing manager do not go
        /// through this setter.
        /// </summary>
        public BufferShowDataManager TotalDeviceData
        {
            get
            {
                return this.m_TotalDeviceData;
            }
            set
            {
                this.m_TotalDeviceData = value;
                this.Update("TotalDeviceData");
            }
        }

        public string DeviceName
        {
            get
            {
                return this.m_DeviceName;
            }
            set
            {
                this.m_DeviceName = value;
                this.Update("DeviceName");
            }
        }

        public string DeviceName1
        {
            get
            {
                return this.m_DeviceName1;
            }
            set
            {
                this.m_DeviceName1 = value;
                this.Update("DeviceName1");
            }
        }

        /// <summary>
        /// Start and end of the selected range; the setters do not check that SelectBegin comes
        /// before SelectEnd.
        /// </summary>
        public DateTime SelectBegin
        {
            get
            {
                return this.m_SelectBegin;
            }
            set
            {
                this.m_SelectBegin = value;
                this.Update("SelectBegin");
            }
        }

        public DateTime SelectEnd
        {
            get
            {
                return this.m_SelectEnd;
            }
            set
            {
                this.m_SelectEnd = value;
                this.Update("SelectEnd");
            }
        }

        /// <summary>
        /// Length of time the row shows, one of the spans in MultiPlayBackUIData.ShowTimeSpan.
        /// </summary>
        public TimeSpan ShowDuration
        {
            get
            {
                return this.m_ShowDuration;
            }
            set
            {
                this.m_ShowDuration = value;
                this.Update("ShowDuration");
            }
        }

        public bool IsShowTotalData
        {
            get
            {
                return this.m_IsShowTotalData;
            }
            set
            {
                this.m_IsShowTotalData = value;
                this.Update("IsShowTotalData");
            }
        }

        public bool IsShowTimeGrid
        {
            get
            {
                return this.m_IsShowTimeGrid;
            }
            set
            {
                this.m_IsShowTimeGrid = value;
                this.Update("IsShowTimeGrid");
            }
        }

        public bool IsShowDeviceData
        {
            get
            {
                return this.m_IsShowDeviceData;
            }
            set
            {
                this.m_IsShowDeviceData = value;
                this.Update("IsShowDeviceData");
            }
        }

        
        public TimelineThumbnail ThumbnailData
        {
            get
            {
                return this.m_ThumbnailData;
            }
            set
            {
                this.m_ThumbnailData = value;
                this.Update("ThumbnailData");
            }
        }
        #region 簡易通知更新資料 ------------------------------------

        /// <summary>
        /// Change event that WPF bindings subscribe to; Update raises it for each notifying setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion -------------------------------------------------
    }

}
namespace MultiPlayBack.UIData
{
    public class CQOCXUI : INotifyPropertyChanged
    {
        #region 簡易通知更新資料 ------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion -------------------------------------------------
    }

    /// <summary>
    /// Window-wide UI state: the timeline rows, the device and NVR lists, the export queue, the
    /// localized text and the two zoom tables.
    /// </summary>
    public class MultiPlayBackUIData : INotifyPropertyChanged
    {
        /// <summary>
        /// Whether playback was chosen by single channel or by NVR; IPDeviceItemExport and
        /// PlaybackData carry the same choice.
        /// </summary>
        public enum SelectModes
        {
            Channel, NVR
        }

        private int m_Index;
        private bool m_IsUpdateNewData;
        private bool m_IsSearchNVR;
        private bool m_IsStartPlayback;
        private bool m_IsNVRMode;
        private SelectModes m_SelectMode;

        public ObservableCollection<TimelineControl> TimelineList { get; set; }
        public ObservableCollection<IPDeviceItem> DeviceList { get; set; }
        public ObservableCollection<IPDeviceItem> NVRList { get; set; }
        public ObservableCollection<ExportData> ExportList { get; set; }

        public Language Lang { get; set; }

        /// <summary>
        /// Maps zoom positions 0 to 5 to the visible span; the keys are doubles, so a lookup only
        /// matches the exact values 0.0 to 5.0, and the indexer throws for any other key.
        /// </summary>
        public Dictionary<double, TimeSpan> ShowTimeSpan { get; set; } // 設定區間

        /// <summary>
        /// Label text for each span, keyed by the same TimeSpans as the values of ShowTimeSpan, so
        /// position 3 gives one hour and that gives Lang.MilestoneBar_Scale_1Hour.
        /// </summary>
        public Dictionary<TimeSpan, string> MilestoneScales { get; set; }

        public MultiPlayBackUIData()
        {
            // Lang has to exist before MilestoneScales is filled, since the labels are read from
            // it.
            this.Lang = Language.Create();
            this.TimelineList = new ObservableCollection<TimelineControl>();
            this.MilestoneScales = new Dictionary<TimeSpan, string>();
            // Dictionary.Add throws on a duplicate key, so each span must appear only once.
            this.MilestoneScales.Add(TimeSpan.FromMinutes(5), this.Lang.MilestoneBar_Scale_5min);
            this.MilestoneScales.Add(TimeSpan.FromMinutes(10), this.Lang.MilestoneBar_Scale_10min);
            this.MilestoneScales.Add(TimeSpan.FromMinutes(30), this.Lang.MilestoneBar_Scale_30min);
            this.MilestoneScales.Add(TimeSpan.FromHours(1), this.Lang.MilestoneBar_Scale_1Hour);
            this.MilestoneScales.Add(TimeSpan.FromHours(2), this.Lang.MilestoneBar_Scale_2Hour);
            this.MilestoneScales.Add(TimeSpan.FromHours(4), this.Lang.MilestoneBar_Scale_4Hour);

            this.ShowTimeSpan = new Dictionary<double, TimeSpan>();
            this.ShowTimeSpan.Add(0, TimeSpan.FromMinutes(5)); // 設定區間預設00~05
            this.ShowTimeSpan.Add(1, TimeSpan.FromMinutes(10));
            this.ShowTimeSpan.Add(2, TimeSpan.FromMinutes(30));
            this.ShowTimeSpan.Add(3, TimeSpan.FromHours(1));
            this.ShowTimeSpan.Add(4, TimeSpan.FromHours(2));
            this.ShowTimeSpan.Add(5, TimeSpan.FromHours(4));

            this.DeviceList = new ObservableCollection<IPDeviceItem>();
            this.ExportList = new ObservableCollection<ExportData>();

            this.NVRList = new ObservableCollection<IPDeviceItem>();
        }

        public bool IsStartPlayback
        {
            get
            {
                return this.m_IsStartPlayback;
            }
            set
            {
                this.m_IsStartPlayback = value;
                this.Update("IsStartPlayback");
            }
        }

        public bool IsNVRMode
        {
            get
            {
                return this.m_IsNVRMode;
            }
            set
            {
                this.m_IsNVRMode = value;
                this.Update("IsNVRMode");
            }
        }

        public bool IsSearchNVR
        {
            get
            {
                return this.m_IsSearchNVR;
            }
            set
            {
                this.m_IsSearchNVR = value;
                this.Update("IsSearchNVR");
            }
        }

        //檢查window有無尚未更新的資料否
        public bool IsUpdateNewData
        {
            get
            {
                return this.m_IsUpdateNewData;
            }
            set
            {
                this.m_IsUpdateNewData = value;
                this.Update("IsUpdateNewData");
            }
        }

        public SelectModes SelectMode
        {
            get
            {
                return this.m_SelectMode;
            }
            set
            {
                this.m_SelectMode = value;
                this.Update("SelectMode");
            }
        }

        public int Index
        {
            get
            {
                return this.m_Index;
            }
            set
            {
                this.m_Index = value;
                this.Update("Index");
            }
        }

        #region 簡易通知更新資料 ------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion -------------------------------------------------
    }

    /// <summary>
    /// State of the export window: the chosen resolution and format, the output folder name, the
    /// save path and the devices offered.
    /// </summary>
    public class Window_ExportUIData : INotifyPropertyChanged
    {
        public Language Lang { get; set; }
        public ExportData.ExportResolutions ExportResolution { get; set; }
        public ExportData.ExportFormats ExportFormat { get; set; }

        private string m_FolderName;
        private string m_SavePath;

        /// <summary>
        /// Created empty; the window fills it with IPDeviceItemExport entries whose StateType
        /// chooses their row style.
        /// </summary>
        public ObservableCollection<IPDeviceItemExport> DeviceList { get; set; }
        public Window_ExportUIData(Language lang)
        {
            this.Lang = lang;
            // The default name carries the moment the window data was built, e.g. "Export
            // 20XX0101_093000" pattern: "Export " plus yyyyMMdd_HHmmss; the month is MM and
            // minutes mm.
            this.m_FolderName = "Export " + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // Defaults to the current user's desktop folder.
            this.m_SavePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            this.DeviceList = new ObservableCollection<IPDeviceItemExport>();
        }

        public string FolderName
        {
            get
            {
                return this.m_FolderName;
            }
            set
            {
                this.m_FolderName = value;
                this.Update("FolderName");
            }
        }

        public string SavePath
        {
            get
            {
                return this.m_SavePath;
            }
            set
            {
                this.m_SavePath = value;
                this.Update("SavePath");
            }
        }

        #region 簡易通知更新資料 ------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;
        private void Update(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion -------------------------------------------------
    }


}

namespace WelbeVan
{
    /// <summary>
    /// Control that holds a sort direction; the static constructor makes WPF look up its default
    /// style under this type as the key.
    /// </summary>
    public class CQGridViewColumnSortAdorner : Control
    {
        static CQGridViewColumnSortAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CQGridViewColumnSortAdorner), new FrameworkPropertyMetadata(typeof(CQGridViewColumnSortAdorner)));
        }

        /// <summary>
        /// Registered as a dependency property so a style or template can bind to it.
        /// </summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection",
            typeof(ListSortDirection),
            typeof(CQGridViewColumnSortAdorner));

        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }
    }


    /// <summary>
    /// Adds click-to-sort to a ListView whose view is a GridView: clicking a header sorts by that
    /// column and flips the direction on repeated clicks.
    /// </summary>
    public class CQListViewGridViewColumn
    {
        ListView m_ListView;
        /// <summary>
        /// Maps a column's header text to a property name; the handler uses header text as the key
        /// in both dictionaries, so each sortable header must be a key in both.
        /// </summary>
        public Dictionary<string, string> SortName { get; set; }
        /// <summary>
        /// Maps header text to the comparer that orders rows for that column.
        /// </summary>
        public Dictionary<string, SortComparer> SortCompare { get; set; }

        /// <summary>
        /// Header and direction of the previous click, used to flip the direction and to remove the
        /// old arrow.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked;
        ListSortDirection _lastDirection;
        public CQListViewGridViewColumn()
        {
            this.SortName = new Dictionary<string, string>();
            this.SortCompare = new Dictionary<string, SortComparer>();
        }

        /// <summary>
        /// Must be called before sorting works; the click handler is attached to the ListView
        /// itself, so clicks on its headers reach it by bubbling.
        /// </summary>
        public void SetListView(ListView data)
        {
            m_ListView = data;
            m_ListView.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(GridViewColumnHeaderClickedHandler));
        }

        /// <summary>
        /// Switches the default collection view to the column's comparer, so the order follows
        /// SortCompare and not SortDescriptions.
        /// </summary>
        void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
                      CollectionViewSource.GetDefaultView(m_ListView.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(SortName[sortBy], direction);
            ListCollectionView lcv;
            lcv = dataView as ListCollectionView;
            // The direction is written before CustomSort is assigned because assigning CustomSort
            // refreshes the view at once, and the comparer must already know the direction.
            SortCompare[sortBy].Direction = direction;
            lcv.CustomSort = SortCompare[sortBy];
        }

        /// <summary>
        /// Trace of directions: first click on A gives Ascending, a second click on A gives
        /// Descending, then a click on B gives Ascending again, since the direction only flips for
        /// the same header.
        /// </summary>
        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Any button inside the ListView raises ClickEvent, so only clicks whose source is a
            // column header are handled.
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            ListSortDirection direction;

            if (headerClicked != null)
            {
                // The Padding header is the filler to the right of the last column and has no
                // column to sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The header's text is the key for both dictionaries, so a header whose
                    // content is not a string yields null here.
                    string columnHeader = headerClicked.Column.Header as string;

                    Sort(columnHeader, direction);

                    // 移除排序三角形
                    try
                    {
                        // Removes the arrow from the previously clicked header; a failure is
                        // written to the trace and does not stop the new arrow from being added.
                        if (_lastHeaderClicked != null)
                        {
                            AdornerLayer layer = AdornerLayer.GetAdornerLayer(_lastHeaderClicked);
                            Adorner[] adorners = layer.GetAdorners(_lastHeaderClicked);
                            if (adorners != null)
                            {
                                foreach (Adorner adorner in adorners)
                                {
                                    if (adorner is SortAdorner)
                                        layer.Remove(adorner);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message);
                    }

                    // 添加排序三角形
                    CQGridViewColumnSortAdorner csa = new CQGridViewColumnSortAdorner();

                    // Adds the arrow to the clicked header with the new direction.
                    AdornerLayer.GetAdornerLayer(headerClicked).Add(
                            new SortAdorner(headerClicked, direction));

                    csa.SortDirection = direction;

                    // Remembered so the next click on the same header flips the direction.
                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }
    }

    /// <summary>
    /// Base for the per-column comparers that ListCollectionView uses as CustomSort.
    /// </summary>
    public abstract class SortComparer : IComparer
    {
        /// <summary>
        /// Written by Sort right before the comparer is installed, so Compare can read it to order
        /// rows ascending or descending.
        /// </summary>
        public ListSortDirection Direction;
        public abstract int Compare(object x, object y);
    }

}
