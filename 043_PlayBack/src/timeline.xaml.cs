/*
 * Shows a camera's or recorder's recordings, events and bookmarks on a zoomable time band, and
 * drives one embedded playback player from the cursor. Selecting a camera resets the CGI target
 * and the per-day caches. SearchSingleThread then starts m_ThreadSearch, which on a worker thread
 * finds the months and days with data, parses the day's minute bitmap into record spans and reads
 * events, and hands the results to the UI thread. The per-day dictionaries and searched-day sets
 * act as a cache shared by the workers, the next/previous scans, seeking and playback.
 * UserControl_Loaded creates m_DB, so it must run before any search or DB call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TimelineLibrary;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Resources;
using PlayBack.CGI;
using PlaybackSkin;
using PlaybackSkin.Smartsearch;
using PlayBack.Define;
using QPlaybackSnapshot.UIData;
using PlayBack.UIData;
using PlayBack.DB;
using System.Windows.Threading;
namespace PlayBack
{
    /// <summary>
    /// Timeline.xaml 的互動邏輯
    /// </summary>
    public partial class Timeline : UserControl
    {
        #region Comment
        /// <summary>
        /// Four dependency properties follow. Each change callback forwards to an Update method
        /// that shows or hides the matching buttons and panels. The defaults are: bookmarks and
        /// record snapshot off, device list and bookmark list shown. WPF does not run a
        /// PropertyChangedCallback for a default value, so UserControl_Loaded calls every Update
        /// method once to apply the starting state.
        /// </summary>
        public static readonly DependencyProperty IsEnableBookmarkProperty =
            DependencyProperty.Register("IsEnableBookmark", typeof(bool), typeof(Timeline), new PropertyMetadata(false, new PropertyChangedCallback(IsEnableBookmarkPropertyChange)));

        public static readonly DependencyProperty IsEnableRecordSnapshotProperty =
           DependencyProperty.Register("IsEnableRecordSnapshot", typeof(bool), typeof(Timeline), new PropertyMetadata(false, new PropertyChangedCallback(IsEnableRecordSnapshotPropertyChange)));

        public static readonly DependencyProperty IsShowDevieListProperty =
           DependencyProperty.Register("IsShowDevieList", typeof(bool), typeof(Timeline), new PropertyMetadata(true, new PropertyChangedCallback(IsShowDevieListPropertyChange)));

        public static readonly DependencyProperty IsShowBookmarkProperty =
           DependencyProperty.Register("IsShowBookmark", typeof(bool), typeof(Timeline), new PropertyMetadata(true, new PropertyChangedCallback(IsShowBookmarkPropertyChange)));

        /// <summary>
        /// 抓取螢幕縮放
        /// </summary>
        public Size PreviewSize { get; set; }
        /// <summary>
        /// The constructor replaces this instance with one that has a 5-second interval and
        /// m_TimerReOpen_Tick as its handler. It is started from ui_playback_OnRemoteOpenResult
        /// when a storage camera's playback passes the end of the current recording. It stops
        /// itself on its first tick, so each start gives one reopen.
        /// </summary>
        private DispatcherTimer m_TimerReOpen = new DispatcherTimer();

        /// <summary>
        /// There is only one player. ChangePlayer moves it between grid_work (full size) and
        /// grid_preview (PreviewSize) instead of creating new ones, and hooks its events while it
        /// is not yet loaded.
        /// </summary>
        private PlayBackPlayer ui_playback = new PlayBackPlayer();
        /// <summary>
        /// listview_camera_SelectionChanged sets its address, channel and credentials.
        /// BuildTimelineDayEvent_Delegate resets Begin and End to the day being searched when
        /// IsEnableSmartSearch is set.
        /// </summary>
        private CQSmartsearch m_Smartsearch = new CQSmartsearch();

        public bool IsEnableRecordSnapshot
        {
            get { return (bool)GetValue(IsEnableRecordSnapshotProperty); }
            set { SetValue(IsEnableRecordSnapshotProperty, value); }
        }
        /// <summary>
        /// WPF raises this for the instance whose value changed. All it does is refresh the
        /// visibility of the snapshot button.
        /// </summary>
        private static void IsEnableRecordSnapshotPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Timeline ThisUI = (Timeline)obj;
            if (ThisUI != null)
                ThisUI.UpdateIsEnableRecordSnapshot();
        }

        public bool IsEnableBookmark
        {
            get { return (bool)GetValue(IsEnableBookmarkProperty); }
            set { SetValue(IsEnableBookmarkProperty, value); }
        }
        private static void IsEnableBookmarkPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Timeline ThisUI = (Timeline)obj;
            if (ThisUI != null)
                ThisUI.UpdateIsEnableBookmark();
        }

        /// <summary>
        /// 設置每個攝影機UI的顯示與否
        /// </summary>
        public bool IsShowDevieList
        {
            get { return (bool)GetValue(IsShowDevieListProperty); }
            set { SetValue(IsShowDevieListProperty, value); }
        }
        private static void IsShowDevieListPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Timeline ThisUI = (Timeline)obj;
            if (ThisUI != null)
                ThisUI.UpdateIsShowDeviceList();
        }

        /// <summary>
        /// 設置書籤UI的顯示與否
        /// </summary>
        public bool IsShowBookmark
        {
            get { return (bool)GetValue(IsShowBookmarkProperty); }
            set { SetValue(IsShowBookmarkProperty, value); }
        }
        private static void IsShowBookmarkPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Timeline ThisUI = (Timeline)obj;
            if (ThisUI != null)
                ThisUI.UpdateIsShowBookmark();
        }


        #region IsEnableTestRecordData
        /// <summary>
        /// When true, BuildTimelineDayRecord probes the device minute by minute before each record
        /// span and moves the span's start earlier while data is still reported.
        /// </summary>
        public bool IsEnableTestRecordData { get; set; }
        #endregion

        /// <summary>
        /// 設置開啟時間軸跳至時間位置
        /// </summary>
        public TimeSpan FirstOpenPreTimeSpan { get; set; }
        /// <summary>
        /// 是否顯示預覽UI時間
        /// </summary>
        public bool IsShowPreviewOCXTime { get; set; }
        /// <summary>
        /// 是否顯示遠端UI時間(預覽)
        /// </summary>
        public bool IsShowPreviewTime { get; set; }


        /// <summary>
        /// 本機channel
        /// </summary>
        public int LocalChannel { get; set; }

        /// <summary>
        /// 是否將NVR備份的影片一併帶入
        /// </summary>
        public bool IsNVRBackup { get; set; }

        /// <summary>
        /// 是否顯示對DVR影響OSD的選項
        /// </summary>
        public bool IsShowOSDSelect { get; set; }

        /// <summary>
        /// 設置timeline ui data
        /// </summary>
        public TimelineUI Timelineui { get; set; }

        /// <summary>
        /// Supplies every localized tooltip and message box text used below. The constructor fills
        /// it from LocaLization.Create before InitializeComponent.
        /// </summary>
        public LocaLization Lang { get; set; }

        /// <summary>
        /// 關閉Timeline event
        /// </summary>
        public event CloseTimelineEventHandler OnCloseTimeline;
        /// <summary>
        /// 展開Timeline event
        /// </summary>
        public event ExpandTimelineEventHandler OnExpandTimeline;
        /// <summary>
        /// Raised from grid_bg's mouse down and mouse up handlers, with this control as sender and
        /// the original MouseButtonEventArgs as the argument.
        /// </summary>
        public event EventHandler OnDownladMosueDown;
        public event EventHandler OnDownladMosueUp;
        /// <summary>
        /// 介面內容
        /// <para>預覽時間與OCXSeek</para>
        /// <para>開啟channel</para>
        /// <para>Load channel ip</para>
        /// </summary>
        public PreViewContent Previewcontent { get; set; }
        /// <summary>
        /// MySQl IP. default 127.0.0.1
        /// </summary>
        public string MySQLIP { get; set; }
        /// <summary>
        /// 執行smartsearch
        /// </summary>
        public bool IsEnableSmartSearch { get; set; }

        /// <summary>
        /// The constructor subscribes this to AppDomain.UnhandledException, so each Timeline
        /// instance adds one more handler. It writes the exception, then its stack trace line by
        /// line, to Trace with a "PlayBack " prefix.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine("PlayBack " + e.ExceptionObject.ToString());
            Exception ex = (Exception)e.ExceptionObject;
            var ss = ex.StackTrace.Split('\n');
            foreach (var s in ss)
            {
                Trace.Write("PlayBack " + s);
            }

        }
        #endregion
        #region mumber
        /// <summary>
        /// The main day loader. DoWork runs three stages in order: the month/day probe (only when
        /// m_SearchOldData is set), the record fetch, then the event fetch. Callers check IsBusy
        /// first, so a request made while a search runs is dropped, not queued.
        /// </summary>
        private BackgroundWorker m_ThreadSearch;
        /// <summary>
        /// Started only by checkbox_searchalarm_Click. It fetches events for m_CurrentSearchDate
        /// without touching records.
        /// </summary>
        private BackgroundWorker m_ThreadSearch_DayEvent;
        /// <summary>
        /// Next and previous scans. DoWork fills m_TemplateMoveEventList on the worker thread, and
        /// RunWorkerCompleted reads it on the UI thread to move the cursor.
        /// </summary>
        private BackgroundWorker m_ThreadSearch_Next;
        private BackgroundWorker m_ThreadSearch_Previous;
        /// <summary>
        /// Draws the IVS overlay. Its loop runs while a preview is loaded and m_IVSDatas has
        /// entries. tooglebutton_play_Click starts it when it is not already busy.
        /// </summary>
        private BackgroundWorker m_Thread_IVS;
        private BackgroundWorker m_ThreadSearch_OldDate;
        /// <summary>
        /// The CGI connection to the selected device. listview_camera_SelectionChanged resets its
        /// IP, port, channel and credentials only when the device or channel actually changes.
        /// </summary>
        private CGIFunction m_CGI;
        /// <summary>
        /// Record spans per day, keyed by midnight of that day. Being a SortedDictionary, its
        /// Values come out in date order, and ui_playback_OnRemoteOpenResult relies on that to find
        /// the latest loaded recording.
        /// </summary>
        private SortedDictionary<DateTime, List<TimelineEvent>> m_MangerRecord;                 //紀錄所有record
        /// <summary>
        /// Event start times as DateTime ticks, keyed by midnight of the day. SearchNext and
        /// SearchPrevious binary-search these lists, which needs ascending order. Entries are
        /// inserted at the front as they are parsed, and the motion list is sorted again after a
        /// smart search.
        /// </summary>
        private Dictionary<DateTime, List<long>> m_MangerMotion;                                //紀錄所有讀到的motion event
        private Dictionary<DateTime, List<long>> m_MangerAlarm;                                 //紀錄所有讀到的alarm event
        private Dictionary<DateTime, List<long>> m_MangerManual;                                //紀錄所有讀到的manual event
        /// <summary>
        /// Days whose events have been fetched. MakeEventManager adds the day before the fetch, so
        /// a day whose fetch fails or returns nothing still counts as searched and is not requested
        /// again. The next/previous scans only cross into days in this set.
        /// </summary>
        private HashSet<DateTime> m_MangetEventSearch;                                          //已經搜尋過event的日期
        /// <summary>
        /// Days whose records have been fetched. MakeRecordManager adds the day before the CGI
        /// query, so an empty or failed query still marks the day and SearchSingleThread will not
        /// start a new record search for it.
        /// </summary>
        private HashSet<DateTime> m_MangerRecordSearch;                                         //已經搜尋過record的日期
        /// <summary>
        /// Staging lists. Workers fill them, then timeline.AddEvents consumes them on the UI thread
        /// and they are cleared right after, so they only hold one batch at a time.
        /// </summary>
        private List<TimelineEvent> m_TemplateEventList;                                        // Search event樣板(for ui)
        private List<TimelineEvent> m_TemplateRecordList;                                       // Search Record Data樣板(for ui)
        /// <summary>
        /// Normally 23:59:59 of the searched day (see SearchSingleThread). Code that checks the
        /// searched-day sets uses its .Date.
        /// </summary>
        private DateTime m_CurrentSearchDate;                                                   //搜尋哪一天
        private int m_SeatchIndex;
        private bool m_SearchOldDataAck;                                                        //搜尋舊資料的等待timeout
        /// <summary>
        /// Set when a recorder or storage camera is selected. It makes the next m_ThreadSearch run
        /// ask the device which months and days hold data before loading the day. The finally block
        /// of m_ThreadSearch_DoWork clears it.
        /// </summary>
        private bool m_SearchOldData;                                                           //是否搜尋舊資料
        private DataBase m_DB;
        /// <summary>
        /// Holds at most one candidate tick per event kind and per bookmarks for the day being
        /// scanned. Completion takes Min for next and Max for previous.
        /// </summary>
        private List<long> m_TemplateMoveEventList;
        private bool m_SearchEvent_Cancel;
        /// <summary>
        /// -1 until SetDeviceID or a camera selection sets it. Init uses it to preselect the camera
        /// row or to open the channel picker.
        /// </summary>
        public Int32 m_Deviceid;
        /// <summary>
        /// Closes the "no channel can play back" dialog 10 seconds after Init shows it, then raises
        /// OnCloseTimeline with false.
        /// </summary>
        private DispatcherTimer m_TimerAutoClose;
        /// <summary>
        /// -1 until SetUserLevel stores the logged-in user. UserControl_Loaded treats 0 as full
        /// rights (backup button shown) and looks up any other value in the DB.
        /// </summary>
        private int m_UserID;
        private int m_UserLevel;
        private bool m_IsFirstSearch;
        private bool m_UserCanPlayback;
        private bool m_UserCanBackup;
        private QPrintException m_PrintException;
        /// <summary>
        /// Eight overlay slots keyed 0 to 7. Each holds the IVS record drawn in that slot, or null
        /// when the slot is free.
        /// </summary>
        public Dictionary<Int32, IVSData> m_IVS1234;
        /// <summary>
        /// IVS records loaded from the DB for the hour around the play position. The IVS loop
        /// reloads them when the hour changes.
        /// </summary>
        private List<IVSData> m_IVSDatas;
        public DateTime m_LastIVSRefreshTime;
        /// <summary>
        /// Snapshot root folder. UserControl_Loaded appends a backslash when the DB returns a path.
        /// Per-device snapshot paths are built from it in listview_camera_SelectionChanged.
        /// </summary>
        private String m_SnapshotPath;
        #region Bookmark
        /// <summary>
        /// The selected camera, set in listview_camera_SelectionChanged. The bookmark filters and
        /// record parsing read its Device_id, IP and credentials.
        /// </summary>
        private CameraData m_CurrentDevice;
        /// <summary>
        /// Set when a bookmark of another device is clicked, just before that device is selected.
        /// The new device's search then moves the cursor to the bookmark's time, and the open
        /// preview is not hidden during the switch.
        /// </summary>
        private Bookmarkdata m_SwitchBookmark;
        #endregion
        #endregion
        /// <summary>
        /// Sets defaults, prepares the IVS slot table, workers and timers, and hooks the CGI push
        /// event. m_DB is created later, in UserControl_Loaded, so nothing that touches the
        /// database can run before the control is loaded.
        /// </summary>
        public Timeline()
        {
            // The first record search puts the cursor this far after the end of the last
            // recording. With -1 minute, a last span ending at 14:30:00 puts the cursor at
            // 14:29:00.
            FirstOpenPreTimeSpan = TimeSpan.FromMinutes(-1);
            PreviewSize = new Size(864, 576);
            m_Thread_IVS = new BackgroundWorker();
            m_Thread_IVS.DoWork += new DoWorkEventHandler(m_Thread_IVS_DoWork);
            m_LastIVSRefreshTime = DateTime.Now.ToLocalTime();
            m_IVSDatas = new List<IVSData>();
            m_IVS1234 = new Dictionary<int, IVSData>();

            // Eight fixed slots. The IVS loop puts new detections only into null slots, so while
            // all eight are taken, further records in the same tick are not drawn.
            for (Int32 i = 0; i < 8; i++)
            {
                m_IVS1234.Add(i, null);
            }
            m_PrintException = new QPrintException("QQ-PlayBack", "Timline");
            MySQLIP = "127.0.0.1";
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            this.m_UserCanBackup = false;
            this.m_UserCanPlayback = true;
            this.Lang = LocaLization.Create();
            this.Timelineui = new TimelineUI();
            this.Previewcontent = new PreViewContent();
            // Creates the named XAML elements. slider_scale, timebrand_hours and the other named
            // controls used later in the constructor do not exist before this call.
            InitializeComponent();
            try
            {
                OnCloseTimeline = null;
                OnExpandTimeline = null;
                OnDownladMosueDown = null;
                OnDownladMosueUp = null;


            }
            catch (Exception e)
            {
                this.m_PrintException.Print(e, "");
            }

            // The next successful record load moves the cursor near the end of the latest
            // recording and seeks there. listview_camera_SelectionChanged sets this again for each
            // camera.
            this.m_IsFirstSearch = true;
            this.m_Deviceid = -1;
            this.m_SearchEvent_Cancel = false;
            this.m_SearchOldDataAck = false;
            this.m_MangerRecord = new SortedDictionary<DateTime, List<TimelineEvent>>();
            this.m_MangerMotion = new Dictionary<DateTime, List<long>>();
            this.m_MangerManual = new Dictionary<DateTime, List<long>>();
            this.m_MangerAlarm = new Dictionary<DateTime, List<long>>();
            this.m_MangetEventSearch = new HashSet<DateTime>();
            this.m_MangerRecordSearch = new HashSet<DateTime>();
            this.m_TemplateEventList = new List<TimelineEvent>();
            this.m_TemplateRecordList = new List<TimelineEvent>();
            this.m_TemplateMoveEventList = new List<long>();
            // MinValue until SearchSingleThread or ChangeOldDate sets a real day.
            this.m_CurrentSearchDate = DateTime.MinValue;

            #region 搜尋事件Event

            m_ThreadSearch = new BackgroundWorker();
            // Cancellation is allowed. DoWork checks CancellationPending between its stages, and
            // RunWorkerCompleted skips the seek and cursor moves when Cancelled is set.
            m_ThreadSearch.WorkerSupportsCancellation = true;
            m_ThreadSearch.DoWork += new DoWorkEventHandler(m_ThreadSearch_DoWork);
            m_ThreadSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSearch_RunWorkerCompleted);


            m_ThreadSearch_DayEvent = new BackgroundWorker();
            m_ThreadSearch_DayEvent.WorkerSupportsCancellation = true;
            m_ThreadSearch_DayEvent.DoWork += new DoWorkEventHandler(m_ThreadSearch_DayEvent_DoWork);
            m_ThreadSearch_DayEvent.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSearch_DayEvent_RunWorkerCompleted);

            m_ThreadSearch_Previous = new BackgroundWorker();
            m_ThreadSearch_Previous.WorkerSupportsCancellation = true;
            m_ThreadSearch_Previous.DoWork += new DoWorkEventHandler(m_ThreadSearch_Previous_DoWork);
            m_ThreadSearch_Previous.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSearch_Previous_RunWorkerCompleted);

            m_ThreadSearch_Next = new BackgroundWorker();
            m_ThreadSearch_Next.WorkerSupportsCancellation = true;
            m_ThreadSearch_Next.DoWork += new DoWorkEventHandler(m_ThreadSearch_Next_DoWork);
            m_ThreadSearch_Next.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSearch_Next_RunWorkerCompleted);


            m_ThreadSearch_OldDate = new BackgroundWorker();
            m_ThreadSearch_OldDate.WorkerSupportsCancellation = true;
            m_ThreadSearch_OldDate.DoWork += new DoWorkEventHandler(m_ThreadSearch_OldDate_DoWork);
            m_ThreadSearch_OldDate.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSearch_OldDate_RunWorkerCompleted);


            #endregion

            m_CGI = new CGIFunction();
            // The CGI object pushes new event lines here. They go through the same parser as
            // fetched lines and must use the same "TYPE x date time" layout.
            m_CGI.OnRefreshNewEvent += new CGIFunction.RefreshNewEventDelegate(m_CGI_OnRefreshNewEvent);
            m_UserID = -1;
            // The slider runs opposite to the window size: Value = Maximum - WindowSize + Minimum.
            // If Minimum were 1 and Maximum 24, a window of 6 would give a value of 19.
            // slider_scale_LostMouseCapture inverts this formula.
            this.slider_scale.Value = slider_scale.Maximum - this.timebrand_hours.TimelineWindowSize + this.slider_scale.Minimum;

            m_TimerAutoClose = new DispatcherTimer();
            // Delay before the no-channel dialog closes itself.
            m_TimerAutoClose.Interval = TimeSpan.FromSeconds(10);
            m_TimerAutoClose.Tick += new EventHandler(m_TimerAutoClose_Tick);

            m_TimerReOpen = new DispatcherTimer();
            // Delay before the player reopens on the next recording of a storage camera.
            m_TimerReOpen.Interval = TimeSpan.FromSeconds(5);
            m_TimerReOpen.Tick += new EventHandler(m_TimerReOpen_Tick);
        }

        private void m_ThreadSearch_OldDate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the same probe as the first stage of m_ThreadSearch_DoWork and applies the result
        /// through ChangeOldDate.
        /// </summary>
        private void m_ThreadSearch_OldDate_DoWork(object sender, DoWorkEventArgs e)
        {
            bool b = true;
            DateTime mindate, maxdate;


            List<DateTime> monthlist, daylist;
            b = SearchOldDate(this.LocalChannel.ToString(), out mindate, out maxdate, out monthlist, out daylist);

            ChangeOldDate(mindate, maxdate, monthlist, daylist);

            monthlist = null;
            daylist = null;

            #region 一開始搜尋今天的Record
            // When the probe fails, empty record and event entries are created for the current
            // day, so that day counts as searched and is not requested again.
            if (!b)
            {
                this.MakeRecordManager(m_CurrentSearchDate.Date);
                this.MakeEventManager(m_CurrentSearchDate.Date);
            }
            #endregion
        }

        /// <summary>
        /// Closes any running remote preview, hides the player and moves it back to the work grid,
        /// hidden. Init then reloads the camera list and preselects the given id, which triggers a
        /// new selection and search.
        /// </summary>
        public void SetDeviceID(Int32 deviceid)
        {
            this.m_Deviceid = deviceid;
            if (this.Previewcontent.IsLoad)
            {
                this.Previewcontent.IsLoad = false;
                this.ui_playback.Remote_Close();
                this.ui_playback.Visibility = Visibility.Hidden;
                this.ChangePlayer(false, true);
            }
            Init();
        }

        /// <summary>
        /// Worker loop for detection overlays. It waits 5 seconds, then every 500 ms matches IVS
        /// records stamped exactly with the timeline's current time. It keeps each shown for 10
        /// seconds past its last match and draws or erases it through the player's object detection
        /// call. Exceptions in one pass are traced and the loop continues.
        /// </summary>
        private void m_Thread_IVS_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Thread.Sleep(5 * 1000);
            while (Previewcontent.IsLoad && m_IVSDatas.Count > 0)
            {
                try
                {
                    // When the play position moves to a different hour than the last loaded
                    // record, the records are reloaded from the DB for the current time.
                    if (Timelineui.CurrentTime.Hour != m_IVSDatas.Last().EventTime.Hour)
                    {
                        m_IVSDatas.Clear();
                        m_DB.GetIVS(m_Deviceid, ref m_IVSDatas, Timelineui.CurrentTime, false);
                    }

                    //移除過時的
                    for (int i = 0; i < m_IVS1234.Count; i++)
                    {
                        // Expires slots whose 10-second window has passed. A call with zero points
                        // clears that slot's drawing. Channel - 1 turns channel 1 into index 0.
                        if (m_IVS1234.ElementAt(i).Value != null)
                        {
                            if (Timelineui.CurrentTime >= m_IVS1234.ElementAt(i).Value.ShowEndTime)
                            {
                                ui_playback.ax.get_SetObjectDetection(0, 1, Previewcontent.Channel - 1, m_IVS1234.ElementAt(i).Key, 0, "", "", 0, 0, 0);
                                m_IVS1234[m_IVS1234.ElementAt(i).Key] = null;
                            }
                        }
                    }

                    // Only records whose EventTime equals CurrentTime exactly are taken in this
                    // pass.
                    var vv = m_IVSDatas.Where(oo => oo.EventTime == Timelineui.CurrentTime);
                    List<IVSData> vvlist = vv.ToList();

                    // Walks backward so RemoveAt does not shift the indexes still to be visited. A
                    // record already on screen, found by equal DBRawMemo, only gets its end time
                    // pushed 10 seconds forward and is not drawn into a second slot.
                    for (int i = vvlist.Count - 1; i >= 0; i--)
                    {
                        foreach (var item in m_IVS1234.Values)
                        {
                            if (item != null)
                            {
                                if (item.DBRawMemo == vvlist[i].DBRawMemo)
                                {
                                    item.ShowEndTime = Timelineui.CurrentTime.AddSeconds(10);
                                    vvlist.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }


                    // Gives the remaining records to free slots in key order. The loop stops once
                    // every new record is placed.
                    for (int i = 0; i < m_IVS1234.Count; i++)
                    {
                        if (vvlist.Count <= 0)
                            break;
                        if (m_IVS1234.ElementAt(i).Value == null)
                        {
                            m_IVS1234[m_IVS1234.ElementAt(i).Key] = vvlist.First();
                            vvlist.RemoveAt(0);
                            m_IVS1234[m_IVS1234.ElementAt(i).Key].ShowEndTime = Timelineui.CurrentTime.AddSeconds(10);
                            // Parse runs once per record, when it has no points yet, with fixed
                            // size arguments. A record that still has no points keeps its slot
                            // until it expires but draws nothing.
                            if (m_IVS1234[m_IVS1234.ElementAt(i).Key].PointCount == 0)
                            {
                                m_IVS1234[m_IVS1234.ElementAt(i).Key].Parse(864, 576, 704, 480);

                            }
                            if (m_IVS1234[m_IVS1234.ElementAt(i).Key].PointCount != 0)
                            {

                                ui_playback.ax.get_SetObjectDetection(0, 1, Previewcontent.Channel - 1,
                                    m_IVS1234.ElementAt(i).Key,
                                    m_IVS1234[m_IVS1234.ElementAt(i).Key].PointCount,
                                    m_IVS1234[m_IVS1234.ElementAt(i).Key].X,
                                    m_IVS1234[m_IVS1234.ElementAt(i).Key].Y,
                                    255, 0, 0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
                // Poll interval. With an exact time match above, a record is picked up only in a
                // pass where CurrentTime equals its stamp.
                System.Threading.Thread.Sleep(500);
            }

        }

        #region for Storage Camera

        /// <summary>
        /// One-shot. It finds the first span on the cursor's day that starts at or after the
        /// cursor, points the quick play, backup and preview address to that span's IP, port and
        /// channel (backup NVR spans carry their own), and seeks there if the preview is playing.
        /// When no span is found, only an empty trace line is written.
        /// </summary>
        private void m_TimerReOpen_Tick(object sender, EventArgs e)
        {
            m_TimerReOpen.Stop();
            var tt = this.FinNextRecordData(true);
            if (tt != null)
            {
                Timelineui.CurrentTime = tt.StartDate;

                ui_playback.QuickPlaycontent.IP = tt.IP;
                ui_playback.QuickPlaycontent.Port = tt.Port;
                ui_playback.QuickPlaycontent.Channel = tt.Channel;
                ui_playback.Backupcontent.QuickPlaycontent.IP = tt.IP;
                ui_playback.Backupcontent.QuickPlaycontent.Port = tt.Port;
                ui_playback.Backupcontent.QuickPlaycontent.Channel = tt.Channel;
                Previewcontent.IP = tt.IP;
                Previewcontent.Port = tt.Port;
                Previewcontent.Channel = tt.Channel;
                Trace.WriteLine("PlayBack m_TimerReOpen " + tt.ToString());
                // Locks the work grid and the HD and zoom buttons until
                // ui_playback_OnRemoteOpenResult re-enables them.
                if (this.Previewcontent.IsPreviewPlay)
                {
                    this.grid_work.IsEnabled = false;
                    this.button_hdplay.IsEnabled = button_zoomplay.IsEnabled = false;
                    Timelineui.CurrentTime = tt.StartDate;
                    ui_playback.Remote_Seek(Timelineui.CurrentTime);

                }
            }
            else
                Trace.WriteLine("");

        }
        #endregion
        /// <summary>
        /// Single tick: stops itself, closes the dialog and tells the host to close, with false as
        /// the backup flag.
        /// </summary>
        private void m_TimerAutoClose_Tick(object sender, EventArgs e)
        {
            m_TimerAutoClose.Stop();
            childwindow_nochannelcanplayback.Close();
            if (this.OnCloseTimeline != null)
            {
                OnCloseTimeline(this, new QEventArgs(false));
            }
        }

        /// <summary>
        /// Picks the smallest candidate, which is the nearest later event across motion, manual,
        /// alarm and bookmarks. For example, motion at 10:05 and alarm at 10:02 give 10:02.
        /// Recorders seek there; IP cameras only get the play button enabled. An empty list shows
        /// the "no next event" message.
        /// </summary>
        private void m_ThreadSearch_Next_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (this.m_TemplateMoveEventList.Count > 0)
                {
                    var result = this.m_TemplateMoveEventList.Min();
                    Timelineui.CurrentTime = new DateTime(result);
                    if (Timelineui.IsNVR | Timelineui.IsDVR)
                    {
                        Seek();
                    }
                    else
                        Previewcontent.IsEnablePlaybackButton = true;
                }
                else
                    MessageBox.Show(Lang.Timeline_SearchNextEventResultContent, Lang.Timeline_SearchNextEventResultCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            finally
            {
                // Releases the busy flag that DoWork set, whether or not an event was found.
                Timelineui.IsBusyUI_SearchEvent = false;
            }
        }

        /// <summary>
        /// Starting from the cursor's day, each enabled kind contributes its first tick after
        /// CurrentTime + 1 s. On a later day every tick is past that target, so that day's first
        /// event is taken. If the day gives nothing, the scan moves one day on, and ends with an
        /// empty list past MinTime or MaxTime or at a day whose events were not fetched.
        /// </summary>
        private void m_ThreadSearch_Next_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime tdate = Timelineui.CurrentTime.Date;
            try
            {
                Timelineui.IsBusyUI_SearchEvent = true;
                do
                {
                    m_TemplateMoveEventList.Clear();
                    if (Timelineui.IsSearch_Motion && m_MangerMotion.ContainsKey(tdate))
                        SearchNext(this.m_MangerMotion[tdate], ref this.m_TemplateMoveEventList);
                    if (Timelineui.IsSearch_Manual && m_MangerManual.ContainsKey(tdate))
                        SearchNext(this.m_MangerManual[tdate], ref this.m_TemplateMoveEventList);
                    if (Timelineui.IsSearch_Alarm && m_MangerAlarm.ContainsKey(tdate))
                        SearchNext(this.m_MangerAlarm[tdate], ref this.m_TemplateMoveEventList);
                    if (Timelineui.IsEnableBookmark)
                    {
                        // Only bookmarks of the selected device on the scanned day, as ascending
                        // ticks, because SearchNext binary-searches.
                        var vv = Timelineui.BookmarkList.Where(x => x.Time.Date == tdate.Date && x.DeviceID == this.m_CurrentDevice.Device_id).Select(x => x.Time.Ticks).OrderBy(x => x);
                        SearchNext(vv.ToList(), ref this.m_TemplateMoveEventList);
                    }
                    // The first day with any candidate ends the scan, even if another kind would
                    // have an earlier event on a later day.
                    if (this.m_TemplateMoveEventList.Count > 0)
                        break;
                    // The loop continues only while the next day is in m_MangetEventSearch. A day
                    // never fetched ends the scan with an empty list and the "no result" message.
                    tdate = tdate.AddDays(1);

                    if (this.Timelineui.MaxTime <= tdate)
                        return;
                    else if (this.Timelineui.MinTime > tdate)
                        return;
                } while (m_MangetEventSearch.Contains(tdate));
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Mirror of the next completion. Max picks the latest candidate before the cursor across
        /// all kinds.
        /// </summary>
        private void m_ThreadSearch_Previous_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (this.m_TemplateMoveEventList.Count > 0)
                {
                    var result = this.m_TemplateMoveEventList.Max();
                    Timelineui.CurrentTime = new DateTime(result);
                    if (Timelineui.IsNVR | Timelineui.IsDVR)
                    {
                        Seek();
                    }
                    else
                        Previewcontent.IsEnablePlaybackButton = true;
                }
                else
                    MessageBox.Show(Lang.Timeline_SearchPreviousEventResultContent, Lang.Timeline_SearchPreviousEventResultCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            finally
            {
                Timelineui.IsBusyUI_SearchEvent = false;
            }
        }

        /// <summary>
        /// Mirror of m_ThreadSearch_Next_DoWork, going back one day at a time. On an earlier day
        /// the target CurrentTime - 1 s is past every tick, so SearchPrevious takes that day's last
        /// event.
        /// </summary>
        private void m_ThreadSearch_Previous_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime tdate = Timelineui.CurrentTime.Date;
            try
            {
                Timelineui.IsBusyUI_SearchEvent = true;
                do
                {
                    m_TemplateMoveEventList.Clear();

                    if (Timelineui.IsSearch_Motion && m_MangerMotion.ContainsKey(tdate))
                        SearchPrevious(this.m_MangerMotion[tdate], ref this.m_TemplateMoveEventList);
                    if (Timelineui.IsSearch_Manual && m_MangerManual.ContainsKey(tdate))
                        SearchPrevious(this.m_MangerManual[tdate], ref this.m_TemplateMoveEventList);
                    if (Timelineui.IsSearch_Alarm && m_MangerAlarm.ContainsKey(tdate))
                        SearchPrevious(this.m_MangerAlarm[tdate], ref this.m_TemplateMoveEventList);

                    if (Timelineui.IsEnableBookmark)
                    {
                        var vv = Timelineui.BookmarkList.Where(x => x.Time.Date == tdate.Date && x.DeviceID == this.m_CurrentDevice.Device_id).Select(x => x.Time.Ticks).OrderBy(x => x);
                        SearchPrevious(vv.ToList(), ref this.m_TemplateMoveEventList);
                    }

                    if (this.m_TemplateMoveEventList.Count > 0)
                        break;
                    // Steps to the previous day. The MinTime check below is what stops a scan
                    // before the first day with data.
                    tdate = tdate.AddDays(-1);

                    if (this.Timelineui.MaxTime <= tdate)
                        return;
                    else if (this.Timelineui.MinTime > tdate)
                        return;
                } while (m_MangetEventSearch.Contains(tdate));
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Adds whatever is still staged. BuildTimelineDayEvent2UI_Delegate normally adds and
        /// clears the list itself, so this is often empty. The busy flag set in
        /// checkbox_searchalarm_Click is cleared here.
        /// </summary>
        private void m_ThreadSearch_DayEvent_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                if (this.m_TemplateEventList.Count > 0)
                {
                    this.timeline.AddEvents(m_TemplateEventList);
                    this.m_TemplateEventList.Clear();
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            finally
            {
                Timelineui.IsBusyUI = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Fetches only when the day's events are not yet marked. BuildTimelineDayEvent_Delegate
        /// marks the day before its CGI query.
        /// </summary>
        private void m_ThreadSearch_DayEvent_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!m_MangetEventSearch.Contains(this.m_CurrentSearchDate.Date))
                    BuildTimelineDayEvent_Delegate(this.m_CurrentSearchDate);
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// 找出有資料的日期
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="mindate"></param>
        /// <param name="maxdate"></param>
        /// <param name="monthlist">month search list</param>
        /// <param name="daylist">day search list</param>
        private bool SearchOldDate(String channel, out DateTime mindate, out DateTime maxdate, out List<DateTime> monthlist, out List<DateTime> daylist)
        {
            // Asks the device which months have data in each of five years, from two before the
            // current year to two after. Then it asks, for each month, which days have data. Month
            // errors show a message and return false at once with an empty day list. Day errors
            // show a message, skip that month and make the result false. mindate and maxdate
            // become the earliest and latest days found.
            bool bb = true;
            monthlist = new List<DateTime>();
            daylist = new List<DateTime>();
            // These fixed bounds are returned unchanged when no day with data is found.
            mindate = DateTime.Parse("2006/01/01", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            maxdate = DateTime.Parse("2020/01/01", System.Globalization.DateTimeFormatInfo.InvariantInfo);
            try
            {
                DateTime now = DateTime.Now;
                // Years now.Year - 2 through now.Year + 2; for example a current year Y queries
                // Y-2, Y-1, Y, Y+1 and Y+2.
                for (int i = -2; i < 3; i++)
                {
                    int year = now.Year + i;
                    List<DateTime> searchlist;
                    CGIFunction.Enum_QueryResult result = m_CGI.IsDataForMonth(
                        DateTime.Parse(year.ToString() + "/01/01", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                        channel, out searchlist);
                    if (result == CGIFunction.Enum_QueryResult.OK)
                    {
                        monthlist.AddRange(searchlist);
                    }
                    else
                    {
                        // Invoke runs ShowError on the UI thread and blocks this worker until it
                        // returns. The return still runs the finally block below.
                        this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), m_CGI.CGIError, "SearchOldDate Fail");
                        return false;
                    }
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
                bb = false;
            }
            finally
            {
                // Removes duplicate months through a HashSet. The list's order then follows the
                // HashSet's enumeration, which is not guaranteed to be sorted.
                if (monthlist.Count > 1)
                {
                    HashSet<DateTime> ss = new HashSet<DateTime>(monthlist);
                    monthlist.RemoveRange(0, monthlist.Count);
                    monthlist.AddRange(ss);
                }
            }

            try
            {
                foreach (DateTime dt in monthlist)
                {
                    List<DateTime> searchdaylist;
                    // Each month entry is sent back to the device, which returns the days in that
                    // month that hold data.
                    CGIFunction.Enum_QueryResult result = m_CGI.IsDataForDay(dt, channel, out searchdaylist);
                    if (result == CGIFunction.Enum_QueryResult.OK)
                    {
                        daylist.AddRange(searchdaylist);
                    }
                    else
                    {
                        // A failing month does not stop the loop; the remaining months are still
                        // queried.
                        this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), m_CGI.CGIError, "SearchOldDate Fail");
                        bb = false;
                    }
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
                bb = false;
            }
            finally
            {
                if (daylist.Count > 1)
                {
                    HashSet<DateTime> ss = new HashSet<DateTime>(daylist);
                    daylist.RemoveRange(0, daylist.Count);
                    daylist.AddRange(ss);
                }
            }

            // The day list may be unsorted after deduplication, so Min and Max are used instead of
            // First and Last.
            if (daylist.Count > 0)
            {
                mindate = daylist.Min();
                maxdate = daylist.Max();
            }
            this.m_SearchOldDataAck = true;
            return bb;
        }

        /// <summary>
        /// Runs on the UI thread after a day search. Unless cancelled, a playing preview is seeked
        /// to the cursor. IP cameras move the cursor to the last tick of the first alarm day entry,
        /// or to now when there is none. The finally block clears IsSeek, the busy flag and the
        /// wait cursor in every case.
        /// </summary>
        private void m_ThreadSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (!e.Cancelled)
                {


                    if (this.Previewcontent.IsPreviewPlay) ui_playback.Remote_Seek(Timelineui.CurrentTime);
                    if (!Timelineui.IsNVR && !Timelineui.IsDVR)
                    {
                        bool hasvalue = false;
                        if (this.m_MangerAlarm.Count > 0)
                        {
                            if (this.m_MangerAlarm.Values.Count > 0)
                            {
                                // Takes the first day entry of the alarm dictionary and its last
                                // stored tick; the list keeps the order in which ticks were
                                // inserted.
                                var ovlist = this.m_MangerAlarm.First().Value;
                                if (ovlist.Count > 0)
                                {
                                    Timelineui.CurrentTime = new DateTime(ovlist.Last());
                                    Previewcontent.IsEnablePlaybackButton = true;
                                    hasvalue = true;
                                }
                            }

                        }
                        if (!hasvalue)
                            Timelineui.CurrentTime = DateTime.Now.ToLocalTime();
                    }
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            finally
            {
                this.Previewcontent.IsSeek = false;
                Timelineui.IsBusyUI = false;
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Worker body of m_ThreadSearch. The stages run in a fixed order because the probe sets
        /// MinTime, MaxTime and m_CurrentSearchDate, which the record and event stages read. Any
        /// exception ends the remaining stages. The finally block always clears m_SearchOldData, so
        /// the probe runs once per selected device.
        /// </summary>
        private void m_ThreadSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            bool bb = true;
            try
            {
                #region old
                // The probe runs only right after a device change and only while no cancellation
                // is pending.
                if (this.m_SearchOldData && !worker.CancellationPending)
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    DateTime min, max;


                    List<DateTime> months, days;
                    bb = SearchOldDate(this.LocalChannel.ToString(), out min, out max, out months, out days);

                    ChangeOldDate(min, max, months, days);
                    months = null;
                    days = null;
                    #region 一開始搜尋今天的Record
                    // A failed probe marks the current day as searched with empty lists and
                    // returns before records, events and bookmarks are loaded.
                    if (!bb)
                    {
                        this.MakeRecordManager(m_CurrentSearchDate.Date);
                        this.MakeEventManager(m_CurrentSearchDate.Date);
                        return;
                    }

                    sw.Stop();
                    Trace.WriteLine("QQ-searcholdate:" + sw.ElapsedMilliseconds);
                    #endregion
                }
                #endregion

                #region Record
                // Records exist only on NVRs, DVRs and storage cameras; IP cameras go straight to
                // events.
                if ((Timelineui.IsNVR | Timelineui.IsDVR | Timelineui.IsStorageCamera)
                    && !worker.CancellationPending)
                {
                    if (!m_MangerRecordSearch.Contains(this.m_CurrentSearchDate.Date))
                    {
                        Stopwatch sw = Stopwatch.StartNew();
                        // Runs on this worker thread. Besides parsing, it may move the cursor,
                        // call Seek and adjust MinTime and MaxTime.
                        this.BuildTimelineDayRecord(this.m_CurrentSearchDate);
                        // Invoke waits until the UI thread has drawn the spans and cleared the
                        // staging list, so the next stage starts with it empty.
                        Dispatcher.Invoke((Action)delegate
                        {
                            try
                            {
                                this.Cursor = Cursors.Wait;
                                timeline.AddEvents(m_TemplateRecordList);
                                this.m_TemplateRecordList.Clear();
                            }
                            catch (Exception ee)
                            {
                                this.m_PrintException.Print(ee, "");
                            }
                            finally
                            {
                                this.Cursor = Cursors.Arrow;
                            }
                        }
                            );
                        sw.Stop();
                        Trace.WriteLine("QQ-record:" + sw.ElapsedMilliseconds);
                    }
                }
                #endregion
                #region 攝影機CGI取得Event
                // Events are fetched only when at least one of alarm, manual and motion is
                // enabled, and only once per day.
                if (Timelineui.IsSearch_Alarm || Timelineui.IsSearch_Manual || Timelineui.IsSearch_Motion)
                    if (!worker.CancellationPending)
                    {
                        if (!m_MangetEventSearch.Contains(this.m_CurrentSearchDate.Date))
                        {
                            Stopwatch sw = Stopwatch.StartNew();

                            // Reads times from the DB first and draws them as manual events. The
                            // CGI events and smart search results follow, on the same day.
                            this.BuildTimelineDayEvent2UI_Delegate1(this.m_CurrentSearchDate);
                            this.BuildTimelineDayEvent_Delegate(this.m_CurrentSearchDate);
                            sw.Stop();
                            Trace.WriteLine("QQ-event:" + sw.ElapsedMilliseconds);
                        }
                    }

                #endregion
                #region bookmark
                // Draws this device's bookmarks for the cursor's day. Each AddBookmark call is
                // marshalled to the UI thread because it touches the timeline control.
                var vv = Timelineui.BookmarkList.Where(x => x.DeviceID == this.m_CurrentDevice.Device_id).Where(x => x.Time.Date == Timelineui.CurrentTime.Date);
                foreach (var mark in vv)
                    this.Dispatcher.Invoke((Action)delegate
                    {
                        this.AddBookmark(mark.Time);
                    });
                #region 為了OV與bookmark切換切換搜尋
                // After a switch to another device through a bookmark, the cursor jumps to that
                // bookmark's time once the new device's data is in.
                if (m_SearchOldData)
                {
                    if (m_SwitchBookmark != null)
                        this.Timelineui.CurrentTime = m_SwitchBookmark.Time;
                }
                #endregion
                #endregion
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            finally
            {
                this.m_SearchOldData = false;
            }
        }

        /// <summary>
        /// Idempotent. It creates empty tick lists for the day where missing and marks the day as
        /// event-searched. The parsers index these lists directly, so it must run before any event
        /// for that day is parsed.
        /// </summary>
        private void MakeEventManager(DateTime date)
        {
            #region Event
            if (!m_MangerAlarm.ContainsKey(date.Date))
                this.m_MangerAlarm.Add(date.Date, new List<long>());
            if (!m_MangerManual.ContainsKey(date.Date))
                this.m_MangerManual.Add(date.Date, new List<long>());
            if (!m_MangerMotion.ContainsKey(date.Date))
                this.m_MangerMotion.Add(date.Date, new List<long>());

            if (!m_MangetEventSearch.Contains(date.Date))
                this.m_MangetEventSearch.Add(date.Date);
            #endregion 
        }

        /// <summary>
        /// Loads times for the day from the DB. Each becomes a manual-type point event in row 13,
        /// and its tick is added to the manual list. The events are drawn on the UI thread. When
        /// the DB returns no times, the day is not marked here.
        /// </summary>
        private void BuildTimelineDayEvent2UI_Delegate1(DateTime date)
        {
            List<DateTime> ovlist;
            m_DB.GetOVIVS(date, m_Deviceid, out ovlist);

            if (ovlist.Count > 0)
            {
                this.MakeEventManager(date.Date);
                for (Int32 i = 0; i < ovlist.Count; i++)
                {
                    TimelineEvent te = new TimelineEvent();
                    te.EventType = TimelineEvent.EventTypes.Manual;
                    te.Title = Lang.Timeline_TimelineControl_TimelineEvent_ManualTitle_Tooltip;
                    te.EventColor = "#FF008AFF";
                    // Row numbers place each kind on its own lane: bookmarks 10, manual 13, alarm
                    // 14, motion 15, records 16.
                    te.RowOverride = 13;
                    te.EndDate = te.StartDate = ovlist[i];
                    te.Description = te.StartDate.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                                   + "\r\n" +
                                   te.StartDate.ToString("HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    // Inserting at the front leaves the manual list in the reverse of the DB's
                    // order.
                    m_MangerManual[date.Date].Insert(0, te.StartDate.Ticks);

                    this.m_TemplateEventList.Add(te);
                }
                // Invoke blocks the worker until the events are drawn and the staging list is
                // cleared.
                Dispatcher.Invoke((Action)delegate
                {
                    try
                    {
                        this.Cursor = Cursors.Wait;
                        timeline.AddEvents(m_TemplateEventList);
                        this.m_TemplateEventList.Clear();
                    }
                    catch (Exception ee)
                    {
                        this.m_PrintException.Print(ee, "");
                    }
                    finally
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }
                    );
                m_TemplateEventList.Clear();
            }
        }

        /// <summary>
        /// Marks the day, then asks the device for that day's events. The CGI call gets isnvr set
        /// for NVRs and DVRs. On Error it shows the CGI error and returns before the smart search.
        /// Exceptions are traced, and the day stays marked with whatever lists exist.
        /// </summary>
        private void BuildTimelineDayEvent_Delegate(DateTime date)
        {
            try
            {
                MakeEventManager(date);

                List<string> list;
                bool isnvr = false;
                isnvr = Timelineui.IsNVR | Timelineui.IsDVR;
                if (this.m_CGI.GetEventDataOneDay(date, out list, isnvr) == CGIFunction.Enum_QueryResult.Error)
                {
                    this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), m_CGI.CGIError, "CGI Fail");
                    return;
                }

                if (IsEnableSmartSearch)
                {
                    // The smart search window starts at the date passed in.
                    m_Smartsearch.Begin = date;
                    // End is Begin plus one day minus one second.
                    m_Smartsearch.End = date.AddDays(1).AddSeconds(-1);
                    List<CQSmartSearchData> datalist;
                    m_Smartsearch.Search(out datalist);
                    // Its motion hits are drawn and searched as the day's motion events; they join the
                    // recorder's in front, so the day's list is sorted again for SearchNext/SearchPrevious.
                    BuildTimelineDayEvent2UI_Delegate(datalist.OrderByDescending(x => x.LocalTime).Select(x => "MOTION " + x.Channel + " " + x.LocalTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo)).ToList(), date);
                    m_MangerMotion[date.Date].Sort();
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Parses space-separated event lines. Field 0 is the kind, fields 2 and 3 are the date and
        /// time, read with the invariant culture. Only PIR, ALARM and MOTION become timeline
        /// events; other kinds are parsed and dropped. The day's lists must already exist, because
        /// ticks are inserted with the indexer on date.Date.
        /// </summary>
        private void BuildTimelineDayEvent2UI_Delegate(List<string> list, DateTime date)
        {
            try
            {
                foreach (var strdata in list)
                {
                    TimelineEvent te = new TimelineEvent();
                    // A line with fewer than four fields throws. The outer catch then skips the
                    // rest of the list and the UI call, so events already staged stay in
                    // m_TemplateEventList until the next batch is drawn.
                    string[] ssdata = strdata.Split(' ');
                    #region ssdata[0]:Event TYPE ssdata[2]:year/mm/dd ssdata[3]:hh:mm:ss
                    // For example, "MOTION 2 yyyy/MM/dd HH:mm:ss" gives a point event whose start
                    // and end are both that moment.
                    te.EndDate = te.StartDate = DateTime.Parse(ssdata[2] + " " + ssdata[3], System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    te.Description = te.StartDate.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                        + "\r\n" +
                        te.StartDate.ToString("HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    switch (ssdata[0])
                    {
                        case "MANUAL":
                            break;
                        case "SYSTEM":
                            break;
                        // PIR falls through to the alarm case and is drawn and searched as an
                        // alarm.
                        case "PIR":
                        case "ALARM":
                            te.EventType = TimelineEvent.EventTypes.Alarm;
                            te.Title = Lang.Timeline_TimelineControl_TimelineEvent_AlarmTitle_Tooltip;
                            te.EventColor = "Red";
                            te.RowOverride = 14;
                            // Front insertion reverses the input order. Input listed newest first,
                            // as the smart search list is, ends up ascending, which the binary
                            // searches need.
                            m_MangerAlarm[date.Date].Insert(0, te.StartDate.Ticks);
                            this.m_TemplateEventList.Add(te);
                            break;
                        case "Timer":
                            break;
                        case "MOTION":
                            te.EventType = TimelineEvent.EventTypes.Motion;
                            te.Title = Lang.Timeline_TimelineControl_TimelineEvent_MotionTitle_Tooltip;
                            te.EventColor = "Yellow";
                            te.RowOverride = 15;
                            m_MangerMotion[date.Date].Insert(0, te.StartDate.Ticks);
                            this.m_TemplateEventList.Add(te);
                            break;
                        case "Inflow":
                            break;
                        case "Outflow":
                            break;
                        case "Virtual Fence":
                            break;
                        case "Oneway":
                            break;
                        case "Scene Change":
                            break;
                        default:
                            break;
                    }
                    #endregion
                }
                // Invoke waits for the UI thread. The list is cleared inside, so a later call
                // starts with an empty list.
                Dispatcher.Invoke((Action)delegate
                {
                    try
                    {
                        this.Cursor = Cursors.Wait;
                        timeline.AddEvents(m_TemplateEventList);
                        this.m_TemplateEventList.Clear();
                    }
                    catch (Exception ee)
                    {
                        this.m_PrintException.Print(ee, "");
                    }
                    finally
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }
                    );
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Marks the day as record-searched and makes sure it has a span list. It runs before the
        /// CGI query, so later lookups by day never miss the key.
        /// </summary>
        private void MakeRecordManager(DateTime date)
        {
            try
            {
                if (!this.m_MangerRecordSearch.Contains(date.Date))
                {
                    this.m_MangerRecordSearch.Add(date.Date);
                }

                if (!this.m_MangerRecord.ContainsKey(date.Date))
                {
                    this.m_MangerRecord.Add(date.Date, new List<TimelineEvent>());
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// 找尋下一個record
        /// </summary>
        /// <param name="isforward">是否要往前找</param>
        /// <returns>null:沒找到</returns>
        private TimelineEvent FinNextRecordData(bool isforward)
        {
            // Looks only at the cursor's day. Find returns the first match in list order: going
            // forward, the first span starting at or after the cursor; going backward, the first
            // span ending before the cursor. It returns null when the day is not loaded or nothing
            // matches.
            if (this.m_MangerRecord.ContainsKey(Timelineui.CurrentTime.Date))
            {
                TimelineEvent te = null;
                if (isforward)
                {
                    te = this.m_MangerRecord[Timelineui.CurrentTime.Date].Find(x => x.StartDate >= Timelineui.CurrentTime);
                }
                else
                    te = this.m_MangerRecord[Timelineui.CurrentTime.Date].Find(x => x.EndDate < Timelineui.CurrentTime);
                Trace.WriteLine("PlayBack FinNextRecordData PreLast:" + Timelineui.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss"));
                if (te != null)
                    Trace.WriteLine("PlayBack FinNextRecordData NextFirst:" + te.StartDate.ToString("yyyy/MM/dd HH:mm:ss"));
                return te;
            }
            return null;
        }

        /// <summary>
        /// Looks up the NVRs that back up this device, and reads each one's backup log through CGI,
        /// page by page. From the log it keeps FAILOVER entries for this device's IP on the
        /// requested day, pairs STOP and START entries into yellow spans, drops spans already
        /// covered by a regular span, and adds the rest to m_TemplateRecordList in start order.
        /// </summary>
        private void FindNVRBackup(DateTime datetime)
        {
            try
            {
                List<NVRBackupDataFromNVR> freelist = new List<NVRBackupDataFromNVR>();
                List<IPDevice> list;
                // Each returned NVR gets its own CGIFunction with that NVR's address and
                // credentials, but the channel used is LocalChannel.
                m_DB.GetBackupNVR(this.m_CurrentDevice.IP, this.m_CurrentDevice.Port, out list);

                foreach (var item in list)
                {
                    List<string> datalist = new List<string>();
                    List<string> vv = new List<string>();
                    CGIFunction cgi = new CGIFunction();
                    cgi.IP = item.IP;
                    cgi.Port = item.Port;
                    cgi.Channel = this.LocalChannel;
                    cgi.Username = item.Account;
                    cgi.Password = item.Password;

                    string cgisession = "";
                    // The first request opens a session. Later ones page backward with it while a
                    // page returns at least 5 lines. A failed request ends paging for that NVR and
                    // keeps the lines read so far.
                    do
                    {
                        CGIFunction.Enum_QueryResult result;
                        if (string.IsNullOrEmpty(cgisession))
                        {
                            result = CGIFunction.Enum_QueryResult.OK;
                            result = cgi.GetNVRBackup_First(datetime, out vv, out cgisession);
                            if (result != CGIFunction.Enum_QueryResult.OK)
                            {
                                this.m_PrintException.Print("GetNVRBackup_First " + result);
                                break;
                            }
                        }
                        else
                        {
                            result = cgi.GetNVRBackup_Backward(out vv, cgisession);
                            if (result != CGIFunction.Enum_QueryResult.OK)
                            {
                                this.m_PrintException.Print("GetNVRBackup_Backward " + result);
                                break;
                            }
                        }
                        datalist.AddRange(vv);
                    } while (vv.Count >= 5);
                    // Log times are seconds added to this base with no time zone change, so
                    // "second=60" becomes one minute after it.
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);

                    // Lines come in pairs: the even one holds "second=N", the odd one holds
                    // "&"-separated key=value fields. An odd line count makes the last i + 1 out
                    // of range, and the outer catch then skips the remaining NVRs.
                    for (int i = 0; i < datalist.Count; i += 2)
                    {
                        // Strips the "second=" prefix by its length. A value that does not parse
                        // leaves Time at its default.
                        var vt = datalist[i].Remove(0, "second=".Length);
                        NVRBackupDataFromNVR vvv = new NVRBackupDataFromNVR(item);
                        int ss = 0;
                        if (int.TryParse(vt, out ss))
                        {
                            vvv.Time = dt.AddSeconds(ss);
                        }
                        // The Contains checks run in this order, and the first key found in a
                        // field wins.
                        var vvvsplit1 = datalist[i + 1].Split('&');
                        foreach (var str in vvvsplit1)
                        {

                            if (str.Contains("strType="))
                            {
                                vvv.Types = str.Remove(0, "strType=".Length);
                            }
                            else if (str.Contains("strComment="))
                            {
                                vvv.Comment = str.Remove(0, "strComment=".Length);
                            }
                            else if (str.Contains("Mac="))
                            {
                                vvv.Mac = str.Remove(0, "Mac=".Length);
                            }
                            else if (str.Contains("Ip="))
                            {
                                vvv.IP = str.Remove(0, "Ip=".Length);
                            }
                            else if (str.Contains("Port="))
                            {
                                var port = str.Remove(0, "Port=".Length);
                                int pp = 0;
                                if (int.TryParse(port, out pp))
                                {
                                    vvv.Port = pp;
                                }
                            }
                        }
                        m_PrintException.Print(vvv.ToString());
                        // Only entries on the requested day are kept. The first entry from another
                        // day ends this NVR's scan, since the log is read backward from the
                        // requested time.
                        if (vvv.Time.Date == datetime.Date)
                        {
                            if (vvv.IP == m_CurrentDevice.IP & vvv.Types == "FAILOVER")
                            {
                                vvv.BackupNVR = item;
                                freelist.Add(vvv);
                            }
                        }
                        else
                        {
                            m_PrintException.Print("Findbackup over Date");
                            break;
                        }
                    }
                }
                // Newest first. The pairing below depends on this order.
                freelist = freelist.OrderByDescending(x => x.Time).ToList();
                List<TimelineEvent> ttelist = new List<TimelineEvent>();
                // A single entry cannot form a span, so nothing is added.
                if (freelist.Count == 1)
                {
                    Trace.WriteLine("if (vv.Count() == 1)");
                }
                else if (freelist.Count > 1)
                {
                    // The pairing starts at the latest STOP and stops before the last START. In
                    // descending order STOP 12:00, START 11:00, STOP 10:00, START 09:00, the loop
                    // builds 11:00-12:00 at i = 0 and 09:00-10:00 at i = 2.
                    var vvindex = freelist.FindIndex(x => x.Comment == "STOP");
                    if (vvindex >= 0)
                    {
                        var vvlast = freelist.FindLastIndex(x => x.Comment == "START");
                        for (int i = vvindex; i < vvlast; i += 2)
                        {
                            var vv = BuildTimelineEventForRecord(freelist[i + 1].Time, freelist[i].Time, true,
                            freelist[i].BackupNVR.IP, freelist[i].BackupNVR.Port, this.LocalChannel,
                            freelist[i].Account, freelist[i].Password,
                            m_CurrentDevice.DeviceName, m_CurrentDevice.Device_id);

                            ttelist.Add(vv);
                        }

                    }
                }
                if (ttelist.Count > 0)
                {
                    List<TimelineEvent> same = new List<TimelineEvent>();
                    // A backup span lying completely inside a regular span is dropped; partial
                    // overlaps are kept.
                    foreach (var vvvv in m_TemplateRecordList)
                    {
                        foreach (var vvvvv in ttelist)
                        {
                            if (vvvvv.StartDate >= vvvv.StartDate && vvvvv.EndDate <= vvvv.EndDate)
                            {
                                same.Add(vvvvv);
                            }
                        }
                    }
                    foreach (var item in same)
                    {
                        ttelist.Remove(item);
                    }
                    // Earliest regular start on the day. With no regular span that day, Min throws
                    // and the catch leaves the list unchanged, so backup spans are only shown next
                    // to regular recordings.
                    var mtime = m_TemplateRecordList.Where(oo => oo.StartDate.Date == datetime.Date).Min(x => x.StartDate);
                    foreach (var item in ttelist)
                    {
                        // Only backup spans starting strictly after the first regular recording
                        // are added.
                        if (item.StartDate > mtime)
                        {
                            m_TemplateRecordList.Add(item);
                        }
                    }
                    // Re-sorts by start so later code that takes First, Last, or searches in list
                    // order sees time order.
                    m_TemplateRecordList = m_TemplateRecordList.OrderBy(x => x.StartDate).ToList();

                }
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }


        /// <summary>
        /// Builds a duration event in row 16: yellow for NVR backup spans, green for the device's
        /// own. The address and credentials are stored on the event so CheckPreviewIP, bookmarks
        /// and backup can reach the right recorder. The -1 overrides are passed through to the
        /// timeline event unchanged.
        /// </summary>
        private TimelineEvent BuildTimelineEventForRecord(DateTime start, DateTime end, bool isbackup,
            string ip, Int32 port, Int32 channel, string account, string password,
            string devicename, Int32 deviceid)
        {
            TimelineEvent rend = new TimelineEvent();
            rend.DeviceName = devicename;
            rend.DeviceID = deviceid;
            rend.IP = ip;
            rend.Port = port;
            rend.Channel = channel;
            rend.Account = account;
            rend.Password = password;
            rend.EventType = TimelineEvent.EventTypes.Record;
            rend.RowOverride = 16;
            rend.TopOverride = -1;
            rend.WidthOverride = -1;
            rend.HeightOverride = -1;
            rend.Title = Lang.Timeline_TimelineControl_TimelineEvent_RecordTitle_Tooltip;
            if (isbackup)
                rend.EventColor = "Yellow";
            else
                rend.EventColor = "Green";
            rend.StartDate = start;
            rend.EndDate = end;
            BuildTimelineEventDescription(rend);
            rend.IsDuration = true;
            return rend;
        }

        /// <summary>
        /// Tooltip with begin and end to the minute, so a span ending at 23:59:59 shows 23:59.
        /// </summary>
        private void BuildTimelineEventDescription(TimelineEvent te)
        {
            te.Description =
                Lang.Timeline_TimelineControl_TimelineEvent_RecordBeginTitle_Tooltip + te.StartDate.ToString("yyyy/MM/dd HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo)
                + "\r\n"
                + Lang.Timeline_TimelineControl_TimelineEvent_RecordEndTitle_Tooltip + te.EndDate.ToString("yyyy/MM/dd HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Turns the device's per-minute record map into start/end spans for one day. The "min="
        /// lines are merged, ';' pieces joined, then each hex digit is read as four minutes. A
        /// start is added where recording begins and an end where it stops. An unclosed span ends
        /// at 23:59, then 23:59:59. Any parse error is traced, and the spans built so far (usually
        /// none) are returned.
        /// </summary>
        private List<TimelineEvent> ParseRecordString(string recorddata, DateTime date,
            bool isnvrbackup, string backup_ip, Int32 backup_port, string account, string password, string devicename, Int32 deviceid)
        {
            List<TimelineEvent> lsit = new List<TimelineEvent>();
            List<DateTime> datelist = new List<DateTime>();
            // The parsing steps below use the date part only; times come from the running minute
            // counter.
            String[] split = recorddata.Split('\n');
            String datestr = date.ToString("yyyy/MM/dd");
            try
            {
                // The raw text is reused as the merged map from here on.
                recorddata = "";
                //合併record data
                foreach (String str in split)
                {
                    // Only lines containing "min=" are used, with their first four characters
                    // removed.
                    if (str.Contains("min="))
                    {
                        if (string.IsNullOrEmpty(recorddata))
                        {
                            recorddata = str.Remove(0, 4);
                        }
                        else
                        {
                            // Merges a further line position by position: where the merged map has
                            // '0' the new line's character is taken, otherwise the merged one is
                            // kept. The loop stops before the new line's last character, so the
                            // result is one character shorter than that line.
                            string rd = str.Remove(0, 4);
                            string ss = "";
                            for (int i = 0; i < rd.Length - 1; i++)
                            {
                                if (recorddata[i] == '0')
                                {
                                    ss += rd[i];
                                }
                                else
                                    ss += recorddata[i];
                            }
                            
                            recorddata = ss;
                        }
                    }
                }
                //資料切割
                split = recorddata.Split(';');
                // The text after the last ';' is left out, and the character at index 15 of each
                // piece is removed before the pieces are joined.
                recorddata = "";
                //不要最後一個;
                for (int k = 0; k < split.Length - 1; k++)
                {
                    // A piece shorter than 16 characters makes Remove throw, and the catch returns
                    // an empty list.
                    recorddata += split[k].Remove(15, 1);
                }

                // isrecord is the current state. Every change of state adds one DateTime, so the
                // list alternates start, end, start, end.
                bool isrecord = false;
                int min = 0;
                for (int i = 0; i < recorddata.Length; i++)
                {
                    // 'f' means all four minutes recorded and '0' none, so both advance min by 4
                    // with at most one state change.
                    if (recorddata[i] == 'f')
                    {
                        if (!isrecord)
                        {
                            datelist.Add(DateTime.Parse(datestr + " " + (min / 60).ToString() + ":" + ((min) % 60).ToString()));
                            isrecord = true;
                        }
                        min += 4;
                    }
                    else if (recorddata[i] == '0')
                    {
                        // For example, "f0" gives a start at 00:00 and, at minute 4, an end at
                        // 00:04.
                        if (isrecord)
                        {
                            datelist.Add(DateTime.Parse(datestr + " " + (min / 60).ToString() + ":" + ((min) % 60).ToString()));
                            isrecord = false;
                        }
                        min += 4;
                    }
                    else
                    {
                        // Any other hex digit is expanded to four binary digits, padded with
                        // leading zeros.
                        string bits = recorddata[i].ToString();
                        bits = Convert.ToString(Convert.ToInt64(bits, 16), 2);
                        while (bits.Length < 4)
                            bits = bits.Insert(0, "0");
                        // Reads bit index 3 down to 0, the lowest bit first, one minute each. '3'
                        // is "0011", so minutes 0 and 1 are recorded and minute 2 closes the span:
                        // 00:00 to 00:02.
                        for (int j = 3; j >= 0; j--)
                        {
                            if (bits[j] == '1')
                            {
                                if (!isrecord)
                                {
                                    datelist.Add(DateTime.Parse(datestr + " " + (min / 60).ToString() + ":" + ((min) % 60).ToString()));
                                    isrecord = true;
                                }
                            }
                            else
                            {
                                if (isrecord)
                                {
                                    datelist.Add(DateTime.Parse(datestr + " " + (min / 60).ToString() + ":" + ((min) % 60).ToString()));
                                    isrecord = false;
                                }
                            }
                            min++;
                        }
                    }
                }
                // An odd count means the day ended while recording, so an end at 23:59 is added.
                if (datelist.Count % 2 != 0)
                {
                    min = (23 * 60 + 59);
                    datelist.Add(DateTime.Parse(datestr + " " + (min / 60).ToString() + ":" + ((min) % 60).ToString()));
                }

                //根據record data的時間點加入timelineevent
                for (int i = 0; i < datelist.Count; i += 2)
                {
                    // Backup spans carry the given backup address; the device's own spans use the
                    // selected device's IP and port. Both use LocalChannel.
                    if (isnvrbackup)
                    {
                        var ttevv = BuildTimelineEventForRecord(datelist[i], datelist[i + 1], isnvrbackup,
                            backup_ip, backup_port, this.LocalChannel, account, password,
                            devicename, deviceid);
                        lsit.Add(ttevv);
                    }
                    else
                    {
                        var ttev = BuildTimelineEventForRecord(datelist[i], datelist[i + 1], isnvrbackup,
                            m_CurrentDevice.IP, m_CurrentDevice.Port, this.LocalChannel, account, password,
                            devicename, deviceid);
                        lsit.Add(ttev);
                    }
                }
                if (lsit.Count > 0)
                {
                    // A span closed at 23:59 is stretched to 23:59:59, so it reaches the end of
                    // the day.
                    if (lsit.Last().EndDate.Hour == 23 & lsit.Last().EndDate.Minute == 59)
                    {
                        lsit.Last().EndDate = lsit.Last().EndDate.AddSeconds(59);
                    }
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
            return lsit;
        }

        /// <summary>
        /// Runs on m_ThreadSearch's worker. It marks the day, fetches and parses the minute map,
        /// adds NVR backup spans when enabled, and stores the spans under the day. It can then
        /// extend span starts by probing, and move the cursor and adjust MinTime and MaxTime from
        /// the new spans. The caller draws and clears m_TemplateRecordList afterwards.
        /// </summary>
        private void BuildTimelineDayRecord(DateTime date)
        {

            try
            {
                // Marks the day before the query, so a failed query is not repeated for this day.
                MakeRecordManager(date);
                String recorddata;
                // 取得Record Data
                BuildRecordDataString(date, this.LocalChannel, out recorddata);

                // 解析Record Data取得TimelineEvent
                this.m_TemplateRecordList.AddRange(
                    ParseRecordString(recorddata, date, false, "", 0, m_CurrentDevice.UserName, m_CurrentDevice.Password, m_CurrentDevice.DeviceName, m_CurrentDevice.Device_id)
                    );
                #region 找找看有沒有NVR Backup data
                // Backup spans are merged into m_TemplateRecordList before it is copied into
                // m_MangerRecord, so both hold them.
                if (this.IsNVRBackup)
                {
                    m_PrintException.Print("FindNVRBackup this.IsNVRBackup == true");
                    this.FindNVRBackup(date);
                }
                #endregion

                // Copies references. The TimelineEvent objects are shared, so the start changes
                // made by the probe below also show in m_MangerRecord.
                this.m_MangerRecord[date.Date].AddRange(m_TemplateRecordList);

                #region if幾點有record,但cgi顯示沒record,自動往前加1分鐘
                // Spans are walked from last to first. The limit for each is the previous span's
                // end, or midnight for the first span.
                if (this.IsEnableTestRecordData)
                {
                    // Holds the earliest time a span may be moved back to: the previous span's
                    // end, or midnight for the first span.
                    DateTime lastenddate = DateTime.MinValue;
                    for (int i = m_TemplateRecordList.Count - 1; i >= 0; i--)
                    {
                       
                        lastenddate = m_TemplateRecordList[i].StartDate.Date;
                        if (i > 0)
                            lastenddate = m_TemplateRecordList[i - 1].EndDate;
                        // Spans starting at midnight and spans already touching the previous one
                        // are left alone.
                        if (m_TemplateRecordList[i].StartDate != m_TemplateRecordList[i].StartDate.Date)
                        {
                            if (m_TemplateRecordList[i].StartDate > lastenddate)
                            {
                                bool bb = false;
                                bool hasdata;
                                do
                                {
                                    // Each pass asks whether the minute before the start has data
                                    // and moves the start back one minute if so. With a previous
                                    // end of 10:00 and a start of 10:03, the start moves to 10:02,
                                    // 10:01 and 10:00, and the next pass stops because it has
                                    // reached the previous end.
                                    bb = m_CGI.Test(m_TemplateRecordList[i].StartDate.AddMinutes(-1), 0, out hasdata);
                                    if (m_TemplateRecordList[i].StartDate <= lastenddate)
                                    {
                                        break;
                                    }
                                    else
                                        if (hasdata)
                                        {
                                            m_TemplateRecordList[i].StartDate = m_TemplateRecordList[i].StartDate.AddMinutes(-1);
                                            this.BuildTimelineEventDescription(m_TemplateRecordList[i]);
                                        }
                                } while (hasdata && bb != false);
                            }
                        }
                    }
                }
                #endregion
                // Nothing changes on screen for a day without recordings.
                if (this.m_TemplateRecordList.Count > 0)
                {
                    // On the first load after a selection, the cursor goes to the latest end plus
                    // FirstOpenPreTimeSpan and the player seeks there. When only one day has data,
                    // MinTime is narrowed to the first start.
                    if (this.m_IsFirstSearch)
                    {
                        this.m_IsFirstSearch = false;
                        var maxe = this.FindMaxEndDateTime(m_TemplateRecordList);
                        Timelineui.CurrentTime = maxe.Add(this.FirstOpenPreTimeSpan);
                        Seek();
                        // HasDataList_Day comes from ChangeOldDate. With one day of data, the band
                        // begins at that day's first recording instead of midnight.
                        if (this.Timelineui.HasDataList_Day.Count == 1)
                        {
                            Timelineui.MinTime = this.m_TemplateRecordList.First().StartDate;
                        }
                    }
                    else
                    {
                        // On later loads MinTime is narrowed only when this is the first day with
                        // data.
                        if (this.Timelineui.MinTime.Date == this.m_TemplateRecordList.First().StartDate.Date)
                        {
                            this.Timelineui.MinTime = this.m_TemplateRecordList.First().StartDate;
                        }
                    }
                    // When this day is the last day with data, MaxTime is narrowed from 23:59:59
                    // to the real end of the last recording.
                    if (this.m_TemplateRecordList.Last().EndDate.Date == this.Timelineui.MaxTime.Date)
                    {
                        this.Timelineui.MaxTime = this.FindMaxEndDateTime(m_TemplateRecordList);
                    }
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Returns the latest end time in the list. Max throws on an empty list; the caller only
        /// passes lists with entries.
        /// </summary>
        private DateTime FindMaxEndDateTime(List<TimelineEvent> data)
        {
            DateTime maxend = DateTime.Now.ToLocalTime();
            maxend = data.Max(x => x.EndDate);
            return maxend;
        }



        private void BuildRecordDataString(DateTime date, Int32 channel, out String recorddata)
        {

            // On a failed query an error is shown, and whatever the CGI call put into recorddata
            // is returned to the parser.
            if (this.m_CGI.IsDataForMin(date, out recorddata) != CGIFunction.Enum_QueryResult.OK)
            {
                this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), m_CGI.CGIError, "CGI Fail");
            }
        }

        #region for record
        /// <summary>
        /// The drag is over, so the day under the cursor is loaded or sought. IsSeek is cleared
        /// here as well as in m_ThreadSearch_RunWorkerCompleted when a search was started.
        /// </summary>
        private void TimelineBand_OnCanvasEndDrag(Point obj)
        {
            this.SearchDataByDate();
            Previewcontent.IsSeek = false;
        }

        /// <summary>
        /// Entry point for moving the cursor by date or time. Recorders ignore positions outside
        /// MinTime to MaxTime; IP cameras are searched at any date.
        /// </summary>
        private void SearchDataByDate()
        {
            try
            {
                if (this.Timelineui.IsNVR || this.Timelineui.IsDVR)
                {
                    if (this.Timelineui.MaxTime < this.Timelineui.CurrentTime)
                        return;
                    if (this.Timelineui.MinTime > this.Timelineui.CurrentTime)
                        return;
                }

                SearchSingleThread();
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
            }
        }
        #endregion
        #region for event
        /// <summary>
        /// Adds the latest tick before CurrentTime - 1 s, or the exact match, to result. The list
        /// must be ascending for BinarySearch. An event exactly at the cursor is skipped, so
        /// repeated clicks keep moving back.
        /// </summary>
        private long SearchPrevious(List<long> list, ref List<long> result)
        {
            // The one-second step keeps the event the cursor sits on from being found again.
            var nexttime = this.Timelineui.CurrentTime.AddSeconds(-1);
            var pos = list.BinarySearch(nexttime.Ticks);

            if (pos < 0)
            {
                // When the value is not found, BinarySearch returns the complement of the
                // insertion index, which is -index - 1. -pos - 2 is therefore the last element
                // before the target. For ticks [10, 20, 30] and target 25 it returns -3, which
                // gives index 1 (20). A negative result means every event is later, and nothing is
                // added.
                pos = pos * -1 - 2;
                if (pos >= 0)
                    result.Add(list[pos]);
            }
            else
                result.Add(list[pos]);
            return 0;
        }

        private void button_previous_Click(object sender, RoutedEventArgs e)
        {
            m_SearchEvent_Cancel = false;
            // A click while the previous scan is still running is ignored.
            if (!m_ThreadSearch_Previous.IsBusy)
                m_ThreadSearch_Previous.RunWorkerAsync();
        }

        /// <summary>
        /// Adds the first tick at or after CurrentTime + 1 s. At 10:00:00 an event at 10:00:00 is
        /// skipped and one at 10:00:01 is found as an exact match. The list must be ascending.
        /// </summary>
        private void SearchNext(List<long> list, ref List<long> result)
        {
            var nexttime = this.Timelineui.CurrentTime.AddSeconds(1);
            var pos = list.BinarySearch(nexttime.Ticks);          
            if (pos < 0)
            {
                // -pos - 1 is the insertion index, the first element after the target. For [10,
                // 20, 30] and target 25 it is 2 (30). An index equal to Count means no later event
                // on this day.
                pos = pos * -1 - 1;
                if (pos < list.Count)
                    result.Add(list[pos]);
            }
            else
                result.Add(list[pos]);
        }

        /// <summary>
        /// A click while the next scan is still running is ignored.
        /// </summary>
        private void button_next_Click(object sender, RoutedEventArgs e)
        {
            m_SearchEvent_Cancel = false;
            if (!this.m_ThreadSearch_Next.IsBusy)
                m_ThreadSearch_Next.RunWorkerAsync();
        }
        #endregion 
        #region for morion or alarm
        /// <summary>
        /// Applies the new window only when the drag ends, because ZoomSingle redraws the band.
        /// slider_scale_ValueChanged updates only the label during the drag.
        /// </summary>
        private void slider_scale_LostMouseCapture(object sender, MouseEventArgs e)
        {

            this.Cursor = Cursors.Wait;
            int dbvalue = (int)this.slider_scale.Value;
            // Inverse of the constructor's mapping: WindowSize = Maximum - (Value - Minimum).
            timebrand_hours.TimelineWindowSize = (int)(slider_scale.Maximum - (this.slider_scale.Value - this.slider_scale.Minimum));
            this.textblock_showhors.Text = (this.timebrand_hours.TimelineWindowSize).ToString();
            this.timeline.ZoomSingle(this.timebrand_hours);
            this.Cursor = Cursors.Arrow;
        }
        #endregion

        #region UI

        #region Delegate
        /// <summary>
        /// Fills the error text and shows the message window. It must run on the UI thread; workers
        /// call it through Dispatcher.Invoke. It also clears IsBusyUI, so a failed search or
        /// playback releases the busy state.
        /// </summary>
        private void ShowError(Exception ee, String caption)
        {
            try
            {
                if (ee != null)
                {
                    // Timeouts show a fixed connection hint instead of the exception text.
                    if (ee is System.TimeoutException)
                    {
                        this.textbox_errormessage.Text = "Message : " + "Please Check NVR Connection" + "\r\n";
                    }
                    else
                        this.textbox_errormessage.Text = "Message : " + ee.Message + "\r\n";
                    if (ee.StackTrace != null)
                    {
                        this.textbox_errormessage.Text += "Content :\r\n";
                        this.textbox_errormessage.Text += ee.StackTrace.ToString();
                    }
                }
                this.childwindow_message.Caption = caption;
                this.childwindow_message.Show();
                this.Timelineui.IsBusyUI = false;
            }
            catch (Exception eee)
            {
                this.m_PrintException.Print(eee, "");
            }
        }

        /// <summary>
        /// ShowErrorDelegate is what workers pass to Dispatcher.Invoke to reach ShowError;
        /// CloseTimelineEventHandler carries QEventArgs, whose flag tells the host whether a backup
        /// or download is still running.
        /// </summary>
        private delegate void ChangeOldDateDelegate(DateTime min, DateTime max, List<DateTime> months, List<DateTime> days);
        public delegate void CloseTimelineEventHandler(object sender, QEventArgs e);
        public delegate void ExpandTimelineEventHandler(object sender, EventArgs e);
        private delegate void ShowErrorDelegate(Exception ee, string msg);

        /// <summary>
        /// Applies the probe's results. It is called from a worker thread, and the calendar, the
        /// data-day lists and most range settings are set inside Dispatcher.Invoke. With no data,
        /// the band collapses to one second on each side of now. Otherwise it spans the first to
        /// the last day with data, and the cursor moves to now or to the last day.
        /// </summary>
        private void ChangeOldDate(DateTime min, DateTime max, List<DateTime> months, List<DateTime> days)
        {
            try
            {
                DateTime cur = this.Timelineui.CurrentTime;
                // No month and no day with data: the cursor goes to now and the range to now ±1 s.
                if (months.Count == 0 && days.Count == 0)
                {
                    m_PrintException.Print("ChangeOldDate no record data");
                    this.Timelineui.CurrentTime = DateTime.Now;
                    // MaxTime is first widened to MaxValue and then set to its final value after
                    // MinTime; the same order is used in the branch below.
                    this.Timelineui.MaxTime = DateTime.MaxValue;
                    this.Timelineui.MinTime = this.Timelineui.CurrentTime.AddSeconds(-1);
                    this.Timelineui.MaxTime = this.Timelineui.CurrentTime.AddSeconds(1);
                    this.Dispatcher.Invoke((Action)delegate
                    {
                        this.calendar.Blockouts.Clear();
                        this.ui_backup1.calendar.Blockouts.Clear();
                        this.Timelineui.HasDataList_Day = days;
                        this.Timelineui.HasDataList_Month = months;
                    });
                }
                else
                {
                    // Calendar blockouts and the range are changed on the UI thread; the worker
                    // waits for them.
                    this.Dispatcher.Invoke((Action)delegate
                    {
                        this.calendar.Blockouts.Clear();
                        this.ui_backup1.calendar.Blockouts.Clear();
                        foreach (var dt in days)
                        {
                            this.calendar.Blockouts.Add(dt);
                            this.ui_backup1.calendar.Blockouts.Add(dt);
                        }


                        this.Timelineui.HasDataList_Day = days;
                        this.Timelineui.HasDataList_Month = months;
                        // Each day with data is added to Blockouts of both calendars. MaxTime then
                        // becomes the last day plus 23:59:59.
                        this.Timelineui.MaxTime = DateTime.MaxValue;
                        this.Timelineui.MinTime = min;
                        this.Timelineui.MaxTime = max.Add(new TimeSpan(23, 59, 59));
                        // When the latest day is today the cursor goes to now; otherwise it goes
                        // to max itself. m_CurrentSearchDate follows the cursor's day.
                        if (max.Date == DateTime.Now.Date)
                        {
                            this.Timelineui.CurrentTime = DateTime.Now;
                            this.m_CurrentSearchDate = this.Timelineui.CurrentTime.Date;
                        }
                        else
                        {
                            this.Timelineui.CurrentTime = max;
                            this.m_CurrentSearchDate = this.Timelineui.CurrentTime.Date;
                            this.m_CurrentSearchDate = this.m_CurrentSearchDate.Add(new TimeSpan(23, 59, 59));
                        }
                    });
                    m_PrintException.Print("this.Timelineui.MinTime:" + Timelineui.MinTime.ToString("yyyy/MM/dd HH:mm:ss"));
                    m_PrintException.Print("this.Timelineui.MaxTime:" + Timelineui.MaxTime.ToString("yyyy/MM/dd HH:mm:ss"));
                }

                
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "ChangeOldDate");
            }
        }

        #endregion

        #region ocx
        /// <summary>
        /// Marks the preview as not playing and shows the player's own error on the UI thread.
        /// </summary>
        void ui_playback_OnOpenPlayerError(object sender, EventArgs e)
        {
            this.Previewcontent.IsPreviewPlay = false;
            this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), ui_playback.m_PlayerError, "Player warning");
        }
        #endregion

        #region DB
        /// <summary>
        /// Same filter as Init. Devices must allow playback for the current user. Entries of NVRs
        /// or DVRs whose channel is "/ch0" are left out; every other permitted entry is kept.
        /// </summary>
        private List<CameraData> GetDeviceList()
        {
            List<CameraData> devicelist = new List<CameraData>();
            this.m_DB.LoadCamera();
            foreach (var item in m_DB.m_List)
            {
                m_DB.GetPermission(item, this.m_UserLevel, this.m_UserID);
                if (item.CanPlayBack)
                {
                    m_DB.GetSubDeviceType(item);
                    if (item.IsNVR || item.IsDVR)
                    {
                        if (item.Channel != "/ch0")
                            devicelist.Add(item);
                    }
                    else
                        devicelist.Add(item);
                }
            }
            return devicelist;
        }

        /// <summary>
        /// Rebuilds CameraList from the DB with the user's permissions, then preselects m_Deviceid.
        /// If that id is the "/ch0" entry of an NVR or DVR, the channel picker opens with
        /// thumbnails instead. With no playable channel it shows a dialog that closes itself after
        /// 10 seconds. Selecting a row raises listview_camera_SelectionChanged, which starts the
        /// search.
        /// </summary>
        private void Init()
        {
            try
            {
                this.grid_selectchannel.Visibility = Visibility.Hidden;
                // The list is refilled from scratch on every call, so SetDeviceID and Loaded
                // always see the current DB.
                this.Timelineui.CameraList.Clear();
                this.m_DB.LoadCamera();
                List<CameraData> list = new List<CameraData>();

                foreach (var item in m_DB.m_List)
                {
                    m_DB.GetPermission(item, m_UserLevel, m_UserID);
                    if (item.CanPlayBack)
                    {
                        m_DB.GetSubDeviceType(item);
                        if (item.IsNVR || item.IsDVR)
                        {
                            if (item.Channel != "/ch0")
                                list.Add(item);
                        }
                        else
                            list.Add(item);
                    }
                }
                // Sorted by MappingCH when any entry has a value other than -1; otherwise by IP,
                // then port.
                if (list.Count(x => x.MappingCH != -1) > 0)
                    list = list.OrderBy(x => x.MappingCH).ToList();
                else
                    list = list.OrderBy(x => x.IP).ThenBy(x => x.Port).ToList();

                foreach (var item in list)
                {
                    // Entries whose ModelName equals this fixed string get the extra check button;
                    // its column is only sized when at least one such entry exists.
                    item.IsOtherCheck = item.ModelName == "AVM591";
                    this.Timelineui.CameraList.Add(item);
                }
                if (this.Timelineui.CameraList.Count(x => x.IsOtherCheck) > 0)
                {
                    // NaN lets the column size itself to its content, which makes it visible.
                    this.gridviewcolumn_othercheck.Width = Double.NaN;
                }
                if (this.Timelineui.CameraList.Count > 0)
                {
                    bool b = false;
                    for (int i = 0; i < m_DB.m_List.Count; i++)
                    {
                        if (this.m_DB.m_List[i].Device_id == this.m_Deviceid)
                        {
                            // A "/ch0" NVR or DVR entry stands for the whole recorder. The user
                            // picks one of its channels instead of it being preselected.
                            if (this.m_DB.m_List[i].Channel == "/ch0")
                            {
                                if (this.m_DB.m_List[i].IsNVR || this.m_DB.m_List[i].IsDVR)
                                {
                                    try
                                    {
                                        Timelineui.SelectChannelList.Clear();
                                        // Thumbnails are read from tempSnap\<device id>\ under the
                                        // application folder.
                                        string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"tempSnap\" + this.m_Deviceid.ToString() + @"\";
                                        Dictionary<string, string> imagedic = new Dictionary<string, string>();
                                        try
                                        {
                                            // A missing folder just means no thumbnails; errors
                                            // reading it are traced and the picker still opens.
                                            if (Directory.Exists(path))
                                            {
                                                var aa = Directory.GetFiles(path).ToList();
                                                foreach (var item in aa)
                                                {
                                                    // Files are keyed by their names: ...\3.jpg
                                                    // gives "3.jpg", which matches channel "/ch3"
                                                    // below, and ...\13.jpg gives "13.jpg".
                                                    imagedic.Add(Path.GetFileName(item), item);
                                                }

                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            m_PrintException.Print(ex, "");
                                        }
                                        b = true;
                                        // Sibling channels are the entries with the same IP and
                                        // port, in Device_id order, without the "/ch0" entry
                                        // itself.
                                        var vv = this.m_DB.m_List.Where(x => x.IP == this.m_DB.m_List[i].IP && x.Port == this.m_DB.m_List[i].Port);
                                        var vv1 = vv.OrderBy(x => x.Device_id);
                                        List<CameraData> vv2 = vv1.ToList();
                                        foreach (var item in vv2)
                                        {
                                            if (item.Channel != "/ch0")
                                            {
                                                // Drops the first three characters, so "/ch3" leaves
                                                // "3" and looks for "3.jpg".
                                                var vvv = item.Channel.Remove(0, 3);
                                                Int32 cc = 0;
                                                if (Int32.TryParse(vvv, out cc))
                                                {
                                                    var key = cc.ToString() + ".jpg";
                                                    if (imagedic.ContainsKey(key))
                                                    {
                                                        // The file is read completely into memory and the
                                                        // reader is closed, so the image is decoded from a
                                                        // MemoryStream and does not keep the file open.
                                                        BinaryReader br = new BinaryReader(File.Open(imagedic[key], FileMode.Open));
                                                        try
                                                        {

                                                            FileInfo fileInfo = new FileInfo(imagedic[key]);
                                                            byte[] data = br.ReadBytes((int)fileInfo.Length);
                                                            br.Close();
                                                            BitmapImage bmpimage = new BitmapImage();
                                                            bmpimage.BeginInit();

                                                            bmpimage.StreamSource = new MemoryStream(data);
                                                            bmpimage.EndInit();
                                                            bmpimage.CacheOption = BitmapCacheOption.OnLoad;

                                                            item.PreviewImage = bmpimage;
                                                        }
                                                        finally
                                                        {
                                                            if (br != null)
                                                                br.Dispose();
                                                        }


                                                    }
                                                }

                                                this.Timelineui.SelectChannelList.Add(item);
                                            }
                                        }
                                        // Shows the picker and stops scanning the DB list. No row
                                        // is preselected; Listbox_selectchannel_SelectionChanged
                                        // does that.
                                        this.grid_selectchannel.Visibility = Visibility.Visible;
                                        break;
                                    }
                                    catch (Exception ed)
                                    {
                                        m_PrintException.Print(ed, "");
                                        // If building the picker fails, the loop goes on with the
                                        // remaining DB entries.
                                        continue;
                                    }
                                }
                            }
                            // A storage camera matching the id is preselected normally, even if an
                            // earlier entry opened the picker.
                            if (this.m_DB.m_List[i].IsStorageCamera)
                            {
                                b = false;
                                break;
                            }
                        }
                    }
                    // Without the picker, the row with m_Deviceid is selected, or the first row if
                    // none matches.
                    if (!b)
                    {
                        for (int i = 0; i < this.Timelineui.CameraList.Count; i++)
                        {
                            if (this.Timelineui.CameraList[i].Device_id == this.m_Deviceid)
                            {
                                this.listview_camera.SelectedIndex = i;
                                break;
                            }
                        }
                        // Falls back to the first row when m_Deviceid is not in the list.
                        if (this.listview_camera.SelectedIndex == -1)
                        {
                            m_PrintException.Print("this.listview_camera.SelectedIndex == -1 this.m_Deviceid:" + m_Deviceid);
                            this.listview_camera.SelectedIndex = 0;
                        }
                    }
                    // Every Init gives the snapshot panel fresh data.
                    ui_playbacksnapshot.PlaybackSnapshotUIdata = new PlaybackSnapshotUIData();
                    ui_playbacksnapshot.DataContext = ui_playbacksnapshot.PlaybackSnapshotUIdata;
                }
                else
                {
                    // No channel the user may play back: show the dialog and start the 10-second
                    // auto close.
                    this.childwindow_nochannelcanplayback.Show();
                    this.m_TimerAutoClose.Start();
                }
            }
            catch (Exception ee)
            {
                this.m_PrintException.Print(ee, "");
                this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), ee, "Init Fail");
            }
        }
        #endregion

        /// <summary>
        /// 初始化一些變數
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            #region DPI

            // Traces the DPI transform of the hosting window.
            PresentationSource source = PresentationSource.FromVisual(this);
            var dpiy = source.CompositionTarget.TransformToDevice;
            System.Diagnostics.Trace.WriteLine(dpiy);

            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            if (hwndSource != null)
            {
                var compositionTarget = hwndSource.CompositionTarget;
                if (compositionTarget != null)
                {
                    // Switches the hosting window's composition target to software rendering,
                    // which affects the whole window and not just this control.
                    compositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }

            #endregion
            try
            {
                // m_DB exists only from here on, so DB-based handlers depend on Loaded having run.
                // Failures in this block are traced and loading goes on.
                this.m_DB = new DataBase();
                this.m_DB.Init(this.MySQLIP);
                this.ui_doubleconfirm.m_DB = m_DB;
                string path;
                m_DB.GetBackupPath(out path);
                // Backup files go to the DB's backup path plus a backslash; the folder is created
                // when missing.
                ui_playback.Backupcontent.Savepath = path + "\\";
                try
                {
                    if (!Directory.Exists(ui_playback.Backupcontent.Savepath))
                        Directory.CreateDirectory(ui_playback.Backupcontent.Savepath);
                }
                catch (Exception ee)
                {
                    m_PrintException.Print(ee, "");
                }
                // The backslash is added only when the DB returns a snapshot path.
                if (m_DB.GetSnapshotPath(out m_SnapshotPath)) m_SnapshotPath += "\\";
                // User 0 always sees the backup button. Other ids (including -1 when SetUserLevel
                // was not called) are looked up, and the button is changed only when the lookup
                // succeeds.
                if (this.m_UserID != 0)
                {
                    var vv = m_DB.GetUserLevel(m_UserID, ref m_UserLevel, out m_UserCanPlayback, out m_UserCanBackup);
                    if (vv)
                    {
                        if (this.m_UserCanBackup)
                            this.button_backup.Visibility = Visibility.Visible;
                        else
                            this.button_backup.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.button_backup.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }

            #region UIData
            // Bindings in the XAML read from Timelineui, which the constructor creates.
            this.DataContext = this.Timelineui;
            var backup_uidata = new Backup_1UI();
            backup_uidata.Lang = Lang;
            this.ui_backup1.DataContext = backup_uidata;

            this.textblock_showhors.Text = this.timebrand_hours.TimelineWindowSize.ToString();
            // Applies the current dependency property values, including defaults that never raised
            // a change callback.
            UpdateIsEnableBookmark();
            UpdateIsShowBookmark();
            UpdateIsEnableRecordSnapshot();
            UpdateIsShowDeviceList();
            this.ui_playback.IsNVRBackup = this.IsNVRBackup;
            #endregion

            this.ui_playback.checkbox_osd.Visibility = this.IsShowOSDSelect ? Visibility.Visible : Visibility.Collapsed;

            // Loads cameras and preselects one; the selection handler then starts the first
            // search.
            this.Init();

            // Loads the user's bookmarks and completes each with the address and credentials from
            // CameraList. Bookmarks whose device is not in CameraList are deleted from the DB, so
            // bookmarks for devices the user can no longer play back are removed for good.
            List<Bookmarkdata> bookmarkids;
            m_DB.LoadBookMarks(m_UserID, out bookmarkids);
            for (int i = 0; i < bookmarkids.Count; i++)
            {
                var tt = this.Timelineui.CameraList.Where(x => x.Device_id == bookmarkids[i].DeviceID);
                if (tt.Count() > 0)
                {
                    bookmarkids[i].IP = tt.First().IP;
                    bookmarkids[i].Port = tt.First().Port;

                    bookmarkids[i].Account = tt.First().UserName;
                    bookmarkids[i].Password = tt.First().Password;
                    bookmarkids[i].DeviceName = tt.First().DeviceName;
                    Timelineui.BookmarkList.Add(bookmarkids[i]);
                }
                else
                {
                    this.m_DB.RemoveBookMark(bookmarkids[i]);
                }

            }
        }

        /// <summary>
        /// Selects the camera row for the picked channel; when several rows match, the last one is
        /// selected. The first row is used when none matches, and the picker is hidden.
        /// </summary>
        private void Listbox_selectchannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = (CameraData)(this.Listbox_selectchannel.SelectedItem);
            for (int i = 0; i < Timelineui.CameraList.Count; i++)
            {
                if (data.Device_id == Timelineui.CameraList[i].Device_id)
                {
                    listview_camera.SelectedIndex = i;
                }
            }
            if (listview_camera.SelectedIndex == -1)
            {
                listview_camera.SelectedIndex = 0;
            }
            this.grid_selectchannel.Visibility = Visibility.Hidden;
        }

        #region CGI
        /// <summary>
        /// Handler for events pushed by the CGI object. Empty lists are ignored. The lists for that
        /// day must exist, since the parser indexes them directly.
        /// </summary>
        private void m_CGI_OnRefreshNewEvent(List<string> list, DateTime date)
        {
            if (list.Count > 0)
            {
                this.BuildTimelineDayEvent2UI_Delegate(list, date);
            }
        }
        #endregion
        #region SelectDevice
        /// <summary>
        /// Runs when a camera row is selected. It resets playback state and works out the channel.
        /// Only when the IP, port or channel differs from m_CGI's current target does it clear all
        /// caches, reconfigure CGI, the player, the preview and snapshots, and start a new search.
        /// Selecting the same device and channel again reloads nothing.
        /// </summary>
        private void listview_camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The next record load jumps to the latest recording again.
                this.m_IsFirstSearch = true;
                m_CurrentDevice = (CameraData)this.listview_camera.SelectedItem;
                if (m_CurrentDevice == null)
                    return;
                this.m_Deviceid = m_CurrentDevice.Device_id;
                this.expander_camera.IsExpanded = false;
                this.expander_bookmark.IsExpanded = false;
                this.Previewcontent.IsShowPlaybackSpeedNormalButton = false;
                // An open preview is closed first. When switching through a bookmark the player
                // stays visible, so the new device can continue in it.
                if (Previewcontent.IsLoad)
                {
                    Previewcontent.IsLoad = false;
                    ui_playback.Remote_Close();
                    if (this.m_SwitchBookmark == null)
                    {
                        ui_playback.Visibility = Visibility.Hidden;
                        ChangePlayer(false);
                    }
                }
                // Playback buttons are reset, except during a bookmark switch.
                if (this.m_SwitchBookmark == null)
                    Previewcontent.IsPreviewPlay = Previewcontent.IsEnablePlaybackButton = false;

                // "/ch3" gives "3"; shorter strings are kept as they are.
                String defchannel = m_CurrentDevice.Channel;
                if (defchannel.Length > 3)
                    defchannel = defchannel.Remove(0, 3);
                Int32 ch = 1;
                // Player mode follows the device type: anything but NVR or DVR is treated as an IP
                // camera.
                ui_playback.IsIPCam = !(m_CurrentDevice.IsDVR | m_CurrentDevice.IsNVR);
                // For an NVR the channel must parse, or nothing below runs. Other devices continue
                // even when parsing fails, which leaves ch at 0.
                if (Int32.TryParse(defchannel, out ch) || !m_CurrentDevice.IsNVR)
                {
                    m_Smartsearch.IP = m_CurrentDevice.IP;
                    m_Smartsearch.Port = m_CurrentDevice.Port;
                    m_Smartsearch.Channel = ch;
                    m_Smartsearch.Account = m_CurrentDevice.UserName;
                    m_Smartsearch.Password = m_CurrentDevice.Password;
                    // Smart search defaults to today up to now. Each day search overwrites Begin
                    // and End.
                    m_Smartsearch.Begin = DateTime.Now.Date;
                    m_Smartsearch.End = DateTime.Now;
                    #region 非NVR channel 換成1
                    // Devices other than NVR or DVR always use channel 1.
                    if (!m_CurrentDevice.IsNVR & !m_CurrentDevice.IsDVR)
                    {
                        ch = 1;
                    }
                    #endregion
                    #region timeline取得新攝影機的備份channel
                    // The cached days belong to one IP, port and channel, so a change to any of
                    // them invalidates the cache.
                    if ((m_CGI.IP != m_CurrentDevice.IP) || (m_CGI.Port != m_CurrentDevice.Port) || this.LocalChannel != ch)
                    {
                        this.LocalChannel = ch;
                        m_CGI.Channel = this.LocalChannel;
                        m_CGI.IP = m_CurrentDevice.IP;
                        m_CGI.Port = m_CurrentDevice.Port;
                        m_CGI.Username = m_CurrentDevice.UserName;
                        m_CGI.Password = m_CurrentDevice.Password;
                        Timelineui.DownloadChannelName = m_CurrentDevice.DeviceName + "_" + m_CGI.Channel;
                        #region 清除紀錄
                        // All day caches and drawn events are cleared so the new device's days are
                        // fetched fresh.
                        m_MangerAlarm.Clear();
                        m_MangerManual.Clear();
                        m_MangerMotion.Clear();
                        m_MangerRecord.Clear();
                        m_MangerRecordSearch.Clear();
                        m_MangetEventSearch.Clear();
                        timeline.ClearEvents();
                        #endregion
                        m_CGI.Channel = ch;
                        if (m_CurrentDevice.MappingCH < 0)
                            textblock_canera.Text = m_CurrentDevice.DeviceName;
                        else
                            textblock_canera.Text = m_CurrentDevice.DeviceName + " (" + Lang.Timeline_SelectDevice_ListView_GridViewColumn_Channel + m_CurrentDevice.MappingCH + ")";
                        #region video type
                        Timelineui.IsNVR = m_CurrentDevice.IsNVR;
                        Timelineui.IsDVR = m_CurrentDevice.IsDVR;
                        Timelineui.IsStorageCamera = m_CurrentDevice.IsStorageCamera;
                        // A recorder or storage camera first gets the month/day probe on its next
                        // search.
                        m_SearchOldData = Timelineui.IsNVR | Timelineui.IsDVR | Timelineui.IsStorageCamera;
                        #endregion
                        m_PrintException.Print("listview_selectchanged " + m_CurrentDevice.ToString());
                        // The search starts here on the worker, while the rest of this handler is
                        // still filling in the player and preview settings.
                        SearchSingleThread();
                        #region playback設置device data
                        string saveauto;

                        m_DB.GetSnapshotPath(out saveauto);
                        ui_playback.Backupcontent.QuickPlaycontent.DBSavePath = ui_playback.QuickPlaycontent.DBSavePath = saveauto;
                        ui_playback.Backupcontent.DeviceName = m_CurrentDevice.DeviceName;
                        ui_playback.Backupcontent.QuickPlaycontent.IP = ui_playback.QuickPlaycontent.IP = m_CurrentDevice.IP;
                        ui_playback.Backupcontent.QuickPlaycontent.Port = ui_playback.QuickPlaycontent.Port = m_CurrentDevice.Port;
                        ui_playback.Backupcontent.QuickPlaycontent.Password = ui_playback.QuickPlaycontent.Password = m_CurrentDevice.Password;
                        ui_playback.Backupcontent.QuickPlaycontent.UserName = ui_playback.QuickPlaycontent.UserName = m_CurrentDevice.UserName;
                        ui_playback.Backupcontent.QuickPlaycontent.DeviceName = ui_playback.QuickPlaycontent.DeviceName = m_CurrentDevice.DeviceName;
                        ui_playback.Backupcontent.QuickPlaycontent.Channel = ui_playback.QuickPlaycontent.Channel = ch;
                        DateTime dtt = DateTime.Now;
                        DateTime time = dtt.ToLocalTime();
                        // Snapshots go to <snapshot root>\<yyyyMMddHH of now>\<device name>_<mac
                        // without colons>\.
                        var preview = time.ToString("yyyyMMddHH");
                        var previewmac = "";
                        try
                        {
                            // Splitting on ':' and joining the parts removes the colons. A null
                            // Mac throws, is traced, and leaves the MAC part empty.
                            var vv = m_CurrentDevice.Mac.Split(':');
                            foreach (var item in vv)
                            {
                                if (item != ":")
                                    previewmac += item;
                            }
                        }
                        catch (Exception ee)
                        {
                            m_PrintException.Print(ee, "");
                        }
            
                        ui_playback.QuickPlaycontent.SnapPath = m_SnapshotPath + preview + "\\" + m_CurrentDevice.DeviceName + "_" + previewmac + "\\";
                        ui_playback.Backupcontent.QuickPlaycontent.SnapPath = m_SnapshotPath + preview + "\\" + m_CurrentDevice.DeviceName + "_" + previewmac + "\\";
                        #endregion
                        #region playback設置device data
                        var tt1 = ui_playback.ClientPlaybackAVI;
                        var tt2 = ui_playback.Clientplayback;
                        var tt3 = m_SnapshotPath + preview + "\\" + m_CurrentDevice.DeviceName + "_" + previewmac + "\\";
                        tt2.SnapPath = tt1.SnapPath = tt3;
                        #endregion
                        #region 加入preview
                        this.Previewcontent.IsNVRBackup = this.IsNVRBackup;
                        // The play button drives remote playback only for NVRs, DVRs and storage
                        // cameras; other devices use alarm quick play in tooglebutton_play_Click.
                        this.Previewcontent.IsCanPlaybackDevice = m_CurrentDevice.IsNVR | m_CurrentDevice.IsDVR | m_CurrentDevice.IsStorageCamera;
                        this.Previewcontent.IP = m_CurrentDevice.IP;
                        this.Previewcontent.Password = m_CurrentDevice.Password;
                        this.Previewcontent.Username = m_CurrentDevice.UserName;
                        this.Previewcontent.Channel = ch;
                        this.Previewcontent.Port = m_CurrentDevice.Port;
                        this.Previewcontent.Channel = LocalChannel;
                        #endregion

                        #region Snapshot
                        this.ui_playbacksnapshot.IP = m_CurrentDevice.IP;
                        this.ui_playbacksnapshot.Port = m_CurrentDevice.Port;
                        this.ui_playbacksnapshot.Account = m_CurrentDevice.UserName;
                        this.ui_playbacksnapshot.Password = m_CurrentDevice.Password;
                        this.ui_playbacksnapshot.Channel = LocalChannel;
                        #endregion
                        this.ui_playback.IsNVR = this.m_CurrentDevice.IsNVR;

                        #region Bookmark

                        // The backup button follows the device's permission from the DB.
                        if (this.m_CurrentDevice.CanBackup)
                        {
                            this.button_backup.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.button_backup.Visibility = Visibility.Hidden;
                        }
                        #endregion
                        #region 啟用bookmark查詢bookmark
                        // Refreshes whether the next/previous buttons are usable.
                        this.EnableSearchEvent();
                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Decides what a cursor move needs. The search day is set to 23:59:59 of the cursor's day.
        /// Recorders start m_ThreadSearch when the day's records, or its events with an event kind
        /// on, are not loaded yet; otherwise they only seek. IP cameras only fetch events, or check
        /// alarms near the cursor. Nothing happens while m_ThreadSearch is busy.
        /// </summary>
        private void SearchSingleThread()
        {
            this.m_CurrentSearchDate = this.Timelineui.CurrentTime.Date;
            this.m_CurrentSearchDate = this.m_CurrentSearchDate.Add(new TimeSpan(23, 59, 59));

            if (Timelineui.IsNVR || Timelineui.IsDVR || Timelineui.IsStorageCamera)
            {
                if (!this.m_ThreadSearch.IsBusy)
                {
                    #region Record
                    // Records come first; a day without records loaded always gets the full
                    // search, which also fetches events.
                    if (!this.m_MangerRecordSearch.Contains(this.m_CurrentSearchDate.Date))
                    {
                        this.Timelineui.IsBusyUI = true;
                        this.m_ThreadSearch.RunWorkerAsync();
                    }
                    #endregion
                    #region Event
                    else if (!this.m_MangetEventSearch.Contains(this.m_CurrentSearchDate.Date))
                    {
                        if (this.Timelineui.IsSearch_Alarm || Timelineui.IsSearch_Manual || Timelineui.IsSearch_Motion)
                        {
                            this.Timelineui.IsBusyUI = true;
                            this.m_ThreadSearch.RunWorkerAsync();
                        }
                        else
                        {
                            Seek();
                        }
                    }
                    else
                    {
                        Seek();
                    }
                    #endregion
                }
            }
            else
            {
                // IP cameras have no records, so only events are fetched; with no event kind on,
                // nothing is done.
                if (!this.m_ThreadSearch.IsBusy)
                {

                    if (!this.m_MangetEventSearch.Contains(this.m_CurrentSearchDate.Date))
                    {
                        if (this.Timelineui.IsSearch_Alarm || Timelineui.IsSearch_Manual || Timelineui.IsSearch_Motion)
                        {
                            this.Timelineui.IsBusyUI = true;
                            this.m_ThreadSearch.RunWorkerAsync();
                        }
                    }
                    else
                    {
                        // The day is loaded; only the play button state is refreshed.
                        CheckIPCameEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Enables the play button when an alarm lies within 30 seconds either side of the cursor.
        /// With the cursor at 10:00:00, an alarm at 10:00:25 enables it and one at 10:00:31 does
        /// not. It is reached only for days in m_MangetEventSearch, whose alarm list
        /// MakeEventManager created, so the indexer finds the key.
        /// </summary>
        private void CheckIPCameEvent()
        {
            var currenttime = Timelineui.CurrentTime;
            DateTime maxdatetime = currenttime.Date;
            List<Int64> ssvv = m_MangerAlarm[maxdatetime].ToList();
            DateTime mintime = this.Timelineui.CurrentTime.AddSeconds(-30);
            DateTime maxtime = this.Timelineui.CurrentTime.AddSeconds(30);
            var vv = ssvv.Where(oo => oo >= mintime.Ticks && oo <= maxtime.Ticks);
            if (vv.ToList().Count > 0)
            {
                Previewcontent.IsEnablePlaybackButton = true;
            }
            else
            {
                Previewcontent.IsEnablePlaybackButton = false;
            }
        }

        /// <summary>
        /// Only sets the cancel flag; the scan workers reset it to false when started.
        /// </summary>
        private void button_cancelsearchevent_Click(object sender, RoutedEventArgs e)
        {
            m_SearchEvent_Cancel = true;
        }
        #endregion
        /// <summary>
        /// Updates the label live while the slider moves; the window itself changes on lost mouse
        /// capture. The null check covers ValueChanged events raised during InitializeComponent,
        /// before the label exists.
        /// </summary>
        private void slider_scale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.textblock_showhors != null)
            {
                var aa = slider_scale.Maximum - (slider_scale.Value - this.slider_scale.Minimum);
                int dbvalue = (int)aa;
                this.textblock_showhors.Text = dbvalue.ToString();
            }
        }

        /// <summary>
        /// Close TimeLine
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            // Hides the work area first, then tells the host. The flag says whether a backup or
            // download is still running. When none is, an open preview download is closed;
            // otherwise it is left running. Nothing is closed when no host handler is attached.
            this.grid_bg.Visibility = Visibility.Visible;
            this.grid_work.Visibility = System.Windows.Visibility.Hidden;
            if (this.OnCloseTimeline != null)
            {
                var bisbackuping = this.ui_playback.Backupcontent.Is2AVI | this.ui_playback.Backupcontent.QuickPlaycontent.IsDownload;
                this.OnCloseTimeline(this, new QEventArgs(bisbackuping));
                if (!bisbackuping)
                {
                    if (this.Previewcontent.IsLoad)
                    {
                        this.Previewcontent.IsLoad = false;
                        this.Previewcontent.IsPreviewPlay = false;
                        ui_playback.ax.get_CGIDownloadPBClose(0);
                    }
                }
            }
        }

        /// <summary>
        /// Next/previous are usable when any event checkbox is checked or any bookmark exists. |
        /// binds tighter than ||, so the three checkboxes are combined first and then or-ed with
        /// the bookmark count.
        /// </summary>
        private void EnableSearchEvent()
        {
            bool b = (this.checkbox_searchalarm.IsChecked.GetValueOrDefault() && this.checkbox_searchalarm.IsChecked.HasValue) |
            (this.checkbox_searchmanual.IsChecked.GetValueOrDefault() && this.checkbox_searchmanual.IsChecked.HasValue) |
            (this.checkbox_searchmotion.IsChecked.GetValueOrDefault() && this.checkbox_searchmotion.IsChecked.HasValue) ||
            this.Timelineui.BookmarkList.Count > 0;
            Timelineui.IsEnableSearchEvent_Next = Timelineui.IsEnableSearchEvent_Previous = b;
        }

        /// <summary>
        /// 備份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_backup_Click(object sender, RoutedEventArgs e)
        {
            // Moves the player back to the work grid, hidden, before the confirmation appears.
            ChangePlayer(false, false);

            // The backup starts once a second user confirms it (ui_doubleconfirm_OnDoubleConfirmResult).
            this.ui_doubleconfirm.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Moves the single player between the full work grid and the preview grid. Preview mode
        /// applies only when HD remote playback is off. Leaving preview closes an open preview
        /// download, resets the preview flags and disables the play button. autoshow decides
        /// whether the player is made visible.
        /// </summary>
        private void ChangePlayer(bool preview, bool autoshow = true)
        {

            // Player events are hooked and the player is placed in grid_work while it is not
            // loaded. Once it is loaded, later calls only move it.
            if (!this.ui_playback.IsLoaded)
            {
                ui_playback.OnDownloadPercent += new PlayBackPlayer.DownloadPercentEventHandler(ui_playback_OnDownloadPercent);
                this.ui_playback.OnOpenPlayerError += new EventHandler(ui_playback_OnOpenPlayerError);
                this.ui_playback.OnBackupingClose += new EventHandler(ui_playback_OnBackupingClose);
                this.ui_playback.OnRemoteOpenResult += new PlayBackPlayer.RemoteOpenResultDelegate(ui_playback_OnRemoteOpenResult);
                this.grid_work.Children.Add(ui_playback);
                Grid.SetRowSpan(this.ui_playback, 2);
            }

            // HD remote playback keeps the player full size even when a preview is requested.
            if (preview && !this.ui_playback.IsRemotePlaybackHD)
            {
                if (!this.grid_preview.Children.Contains(this.ui_playback))
                {
                    this.ui_playback.OCXAutoSize = false;
                    this.ui_playback.IsRemotePlaybackHD = false;
                    this.ui_playback.SwitchToPreview();
                    this.grid_work.Children.Remove(ui_playback);
                    this.grid_preview.Children.Add(ui_playback);
                    Grid.SetRow(this.ui_playback, 1);
                    ui_playback.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    if (!IsShowPreviewTime)
                    {
                        grid_preview_datetime.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        grid_preview_datetime.Visibility = Visibility.Visible;
                    }

                    var tt = this.PreviewSize;
                    this.ui_playback.Width = this.PreviewSize.Width;
                    this.ui_playback.Height = this.PreviewSize.Height;
                    if (autoshow)
                        this.ui_playback.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // In full mode the player fills rows 0 to 2 and sizes itself through OCXAutoSize.
                grid_preview_datetime.Visibility = Visibility.Visible;
                this.ui_playback.OCXAutoSize = true;
                if (!autoshow)
                    this.ui_playback.Visibility = Visibility.Hidden;
                // Only a player currently in the preview grid is moved, so calling this twice in
                // full mode changes nothing more.
                if (this.grid_preview.Children.Contains(this.ui_playback))
                {
                    if (Previewcontent.IsLoad)
                    {
                        this.Previewcontent.IsLoad = false;
                        this.Previewcontent.IsPreviewPlay = false;
                        this.Previewcontent.IsSeek = false;
                        ui_playback.ax.get_CGIDownloadPBClose(0);
                    }
                    this.grid_preview.Children.Remove(ui_playback);
                    this.grid_work.Children.Add(ui_playback);
                    this.ui_playback.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.ui_playback.VerticalAlignment = VerticalAlignment.Stretch;
                    this.ui_playback.Height = Double.NaN;
                    this.ui_playback.Width = Double.NaN;
                    Grid.SetRow(this.ui_playback, 0);
                    Grid.SetRowSpan(this.ui_playback, 3);
                    Previewcontent.IsEnablePlaybackButton = false;
                }
            }
        }
        /// <summary>
        /// 擷取百分比 對話視窗 on or off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        bool ui_playback_OnDownloadPercent(object sender, DownloadEventArgs e)
        {
            // Mirrors download progress into the bound UI data and always returns true.
            Timelineui.IsAVC2AVI = ui_playback.Backupcontent.Is2AVI;
            Timelineui.Download = e.Percent;
            return true;
        }

        /// <summary>
        /// The timeline is expanded only when the host has subscribed to OnExpandTimeline.
        /// </summary>
        private void button_backtimeline_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnExpandTimeline != null)
            {
                this.OnExpandTimeline(this, new EventArgs());
                ExpandTimeline();
            }
        }


        /// <summary>
        /// Shows the work area and hides the background. A player in the middle of a backup is made
        /// visible again.
        /// </summary>
        public void ExpandTimeline()
        {
            this.grid_work.Visibility = System.Windows.Visibility.Visible;
            this.grid_bg.Visibility = Visibility.Hidden;
            if (ui_playback.PlaybackUI.Mode == PlayBackUI.EnumMode.Backuping)
            {
                ui_playback.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Passes mouse presses on the collapsed background to the host.
        /// </summary>
        private void grid_bg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OnDownladMosueDown != null)
                this.OnDownladMosueDown(this, e);
        }

        private void grid_bg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnDownladMosueUp != null)
                this.OnDownladMosueUp(this, e);
        }

        /// <summary>
        /// Disposes the four search workers, empties the staging lists and deletes the player's
        /// temporary backup and high quality files.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_ThreadSearch.Dispose();
            m_ThreadSearch_DayEvent.Dispose();
            m_ThreadSearch_Next.Dispose();
            m_ThreadSearch_Previous.Dispose();


            m_TemplateMoveEventList.Clear();
            m_TemplateEventList.Clear();
            m_TemplateRecordList.Clear();

            if (ui_playback != null)
            {
                ui_playback.DeleteBackupTemp();
                ui_playback.DeleteHightQulityTemp();
            }
        }

        /// <summary>
        /// Same as closing, except that an open preview is never closed here.
        /// </summary>
        private void ui_playback_OnBackupingClose(object sender, EventArgs e)
        {
            this.grid_bg.Visibility = Visibility.Visible;
            this.grid_work.Visibility = System.Windows.Visibility.Hidden;
            if (this.OnCloseTimeline != null)
            {
                var bisbackuping = this.ui_playback.Backupcontent.Is2AVI | this.ui_playback.Backupcontent.QuickPlaycontent.IsDownload;
                this.OnCloseTimeline(this, new QEventArgs(bisbackuping));
            }
        }

        /// <summary>
        /// Checked means play, unchecked means pause. Playing loads IVS data for the cursor. NVRs,
        /// DVRs and storage cameras start remote playback in the preview from the cursor; other
        /// devices quick-play an alarm near the cursor. Pausing only acts on a loaded preview.
        /// </summary>
        private void tooglebutton_play_Click(object sender, RoutedEventArgs e)
        {
            var tb = sender as ToggleButton;
            if (tb != null)
            {
                if (tb.IsChecked.GetValueOrDefault() && tb.IsChecked.HasValue)
                {
                    #region 播放
                    this.ui_playback.IsRemotePlaybackHD = false;
                    // The IVS refresh time and data are reset to the cursor before playback
                    // starts.
                    m_LastIVSRefreshTime = this.Timelineui.CurrentTime;
                    m_IVSDatas.Clear();
                    m_DB.GetIVS(this.m_Deviceid, ref this.m_IVSDatas, this.Timelineui.CurrentTime, false);
                    this.ui_playback.IsShowPreviewOCXTime = this.IsShowPreviewOCXTime;
                    if (this.Previewcontent.IsCanPlaybackDevice)
                    {
                        #region 有播放能力
                        // On the first open the controls are locked until
                        // ui_playback_OnRemoteOpenResult reports a result.
                        if (!this.Previewcontent.IsLoad)
                        {
                            this.Timelineui.IsBusyUI = true;
                            this.grid_control.IsEnabled = false;
                            this.button_hdplay.IsEnabled = button_zoomplay.IsEnabled = false;
                        }
                        // EndTime becomes 23:59:59 of the last day with data; StartTime is
                        // overwritten with the cursor right after.
                        this.Previewcontent.StartTime = this.Previewcontent.EndTime = new DateTime(this.Timelineui.MaxTime.Year, this.Timelineui.MaxTime.Month,
                            this.Timelineui.MaxTime.Day, 23, 59, 59);

                        this.Previewcontent.StartTime = Timelineui.CurrentTime;
                        this.ChangePlayer(preview: true);
                        // Points the preview at the span under the cursor, so a backup NVR span
                        // plays from that NVR.
                        CheckPreviewIP();
                        // A fresh open starts on a whole minute: 10:15:42 becomes 10:15:00.
                        if (!this.Previewcontent.IsLoad)
                        {
                            Timelineui.CurrentTime = new DateTime(Timelineui.CurrentTime.Year, Timelineui.CurrentTime.Month, Timelineui.CurrentTime.Day,
                                Timelineui.CurrentTime.Hour, Timelineui.CurrentTime.Minute, 0);
                        }
                        this.ui_playback.Remote_Play(Previewcontent);
                        // The IVS loop exits when the preview unloads, so it is restarted here
                        // whenever it is not running.
                        if (!m_Thread_IVS.IsBusy)
                            m_Thread_IVS.RunWorkerAsync();
                        #endregion
                    }
                    else
                    {
                        #region 沒有播放能力
                        // Without remote playback, the first alarm within ±30 seconds of the
                        // cursor is played from 3 seconds before it to 3 minutes after it.
                        var time = Timelineui.CurrentTime;
                        DateTime maxdatetime;
                        maxdatetime = new DateTime(time.Year, Timelineui.CurrentTime.Month, Timelineui.CurrentTime.Day);
                        if (m_MangerAlarm.ContainsKey(maxdatetime))
                        {
                            List<Int64> ssvv = m_MangerAlarm[maxdatetime].ToList();
                            DateTime mintime = this.Timelineui.CurrentTime.AddSeconds(-30);
                            DateTime maxtime = this.Timelineui.CurrentTime.AddSeconds(30);
                            var vv = ssvv.Where(oo => oo >= mintime.Ticks && oo <= maxtime.Ticks);
                            if (vv.ToList().Count > 0)
                            {
                                ChangePlayer(preview: false);
                                var time1 = new DateTime(vv.ToList().First());
                                ui_playback.SwitchToQuickPlay(Previewcontent, time1.AddSeconds(-3), time1.AddMinutes(3));
                            }
                            else
                            {
                                Previewcontent.IsEnablePlaybackButton = false;
                            }
                        }
                        // The play button is disabled after this branch whether or not an alarm
                        // was found.
                        Previewcontent.IsEnablePlaybackButton = false;
                        #endregion
                    }
                    #endregion
                }
                else
                {
                    #region 暫停
                    if (Previewcontent.IsLoad)
                        ui_playback.Remote_Pause();
                    #endregion
                }
            }
        }

        /// <summary>
        /// Fast forward and rewind show the normal-speed button during a preview;
        /// button_speed_normal_Click hides it again.
        /// </summary>
        private void button_fastforward_Click(object sender, RoutedEventArgs e)
        {
            if (Previewcontent.IsPreviewPlay)
                Previewcontent.IsShowPlaybackSpeedNormalButton = true;
            ui_playback.Remote_Fastfoward(true);
        }

        private void button_rewind_Click(object sender, RoutedEventArgs e)
        {
            if (Previewcontent.IsPreviewPlay)
                Previewcontent.IsShowPlaybackSpeedNormalButton = true;
            ui_playback.Remote_Rewind(true);
        }

        #region seek
        /// <summary>
        /// While IsSeek is set, ui_playback_OnRemoteOpenResult stops moving the cursor to the
        /// player's time, so a drag is not pulled back by the running playback.
        /// </summary>
        private void TimelineBand_OnCanvasBeginDrag(Point obj)
        {
            this.Previewcontent.IsSeek = true;
        }

        /// <summary>
        /// 檢查預覽的IP
        /// </summary>
        private void CheckPreviewIP()
        {
            // Moves the quick play, backup and preview addresses to the span returned by
            // HasDataFromTimeline. Nothing changes when no span starts at or before the cursor.
            try
            {
                var te = this.HasDataFromTimeline();
                if (te != null)
                {
                    this.ui_playback.QuickPlaycontent.IP = te.IP;
                    ui_playback.QuickPlaycontent.Port = te.Port;
                    ui_playback.QuickPlaycontent.Channel = te.Channel;
                    ui_playback.Backupcontent.QuickPlaycontent.IP = te.IP;
                    ui_playback.Backupcontent.QuickPlaycontent.Port = te.Port;
                    ui_playback.Backupcontent.QuickPlaycontent.Channel = te.Channel;
                    Previewcontent.IP = te.IP;
                    Previewcontent.Port = te.Port;
                    Previewcontent.Channel = te.Channel;
                    Trace.WriteLine("PlayBack CheckPreviewIP " + te.ToString());
                }
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }
        /// <summary>
        /// With a loaded preview, it resets the seek timeout, remembers the target, retargets the
        /// address, locks the controls until the player reports back, and sends the seek. Without
        /// one it only enables the play button when a recording starts at or before the cursor.
        /// </summary>
        private void Seek()
        {
            if (Previewcontent.IsLoad)
            {
                Previewcontent.SeeTimeout = 0;
                Previewcontent.LastSeek = Timelineui.CurrentTime;
                CheckPreviewIP();

                this.Timelineui.IsBusyUI = true;
                this.grid_work.IsEnabled = false;
                this.button_hdplay.IsEnabled = button_zoomplay.IsEnabled = false;
                this.Previewcontent.IsShowPlaybackSpeedNormalButton = false;
                this.ui_playback.Remote_Seek(Timelineui.CurrentTime);
            }
            else
            {
                Previewcontent.IsEnablePlaybackButton = this.HasDataFromTimeline() == null ? false : true;
            }
        }

        /// <summary>
        /// 搜尋qeuery時間之前的最近一筆資料
        /// </summary>
        /// <returns></returns>
        private TimelineEvent HasDataFromTimeline()
        {
            // Returns the last span of the cursor's day, in list order, that starts at or before
            // the cursor. The end is not checked, so with spans 08:00-09:00 and 10:00-11:00 a
            // cursor at 09:30 returns the first. Returns null when the day is not loaded or every
            // span starts later.
            if (m_MangerRecord.ContainsKey(Timelineui.CurrentTime.Date))
            {
                var vv = this.m_MangerRecord[Timelineui.CurrentTime.Date].Where(oo => oo.StartDate <= Timelineui.CurrentTime);
                if (vv.Count() > 0)
                {
                    return vv.Last();

                }
                else
                {
                    Trace.WriteLine("");
                }
            }
            return null;
        }
        #endregion
        #region Buttons.

        /// <summary>
        /// Opens the duration dialog only when a recording exists at or before the cursor.
        /// </summary>
        private void button_zoomplay_Click(object sender, RoutedEventArgs e)
        {
            if (this.HasDataFromTimeline() != null)
            {
                ChangePlayer(false, false);
                this.childwindow_highqulityduration.Show();
            }
            else
                MessageBox.Show("No Record Data");
        }

        /// <summary>
        /// Switches the player to HD remote playback from the cursor, full size and hidden until it
        /// is shown by the player.
        /// </summary>
        private void button_hdplay_Click(object sender, RoutedEventArgs e)
        {
            this.Previewcontent.IsShowPlaybackSpeedNormalButton = false;
            if (this.HasDataFromTimeline() != null)
            {
                ChangePlayer(false, false);
                this.Previewcontent.StartTime = Timelineui.CurrentTime;
                this.ui_playback.IsRemotePlaybackHD = true;
                this.ui_playback.SwitchToPreview();
            }
            else
                MessageBox.Show("No Record Data");
        }

        private void button_sethighqulityduration_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.childwindow_highqulityduration.Close();
        }

        /// <summary>
        /// The dialog's minutes and seconds are turned into seconds: 2 min 30 s gives 150, passed
        /// as 10 and 140.
        /// </summary>
        private void button_sethighqulityduration_ok_Click(object sender, RoutedEventArgs e)
        {
            this.childwindow_highqulityduration.Close();
            var vv = this.Timelineui.HighQulityDration_Min * 60 + this.Timelineui.HighQulityDration_Sec;
            this.ui_playback.SwitchToQuickPlay(this.timeline.CurrentDateTime, this.m_MangerRecord, 10, vv - 10);

        }
        #endregion
        /// <summary>
        /// Only stores the user id and always returns true. Permissions are read in
        /// UserControl_Loaded, so it must be called before the control loads to affect the backup
        /// button and bookmarks.
        /// </summary>
        public bool SetUserLevel(Int32 user_id)
        {
            bool b = true;
            Trace.WriteLine("UserID:" + user_id);
            this.m_UserID = user_id;
            return b;
        }

        /// <summary>
        /// On confirmation, the backup starts at the timeline's current time cut to whole minutes,
        /// with the loaded record spans. On refusal the confirmation panel is hidden.
        /// </summary>
        private void ui_doubleconfirm_OnDoubleConfirmResult(bool hr)
        {
            if (hr)
            {
                DateTime dt = timeline.CurrentDateTime;
                DateTime curdate = new DateTime(dt.Year, timeline.CurrentDateTime.Month, timeline.CurrentDateTime.Day, timeline.CurrentDateTime.Hour,
                       timeline.CurrentDateTime.Minute, 0);
                this.ui_playback.SwitchToBackup(curdate, LocalChannel, this.m_MangerRecord);
            }
            else
            {
                this.ui_doubleconfirm.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// remote結果
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="info"></param>
        /// <param name="infostr"></param>
        /// <returns>失敗或無資料,回傳fail</returns>
        private bool ui_playback_OnRemoteOpenResult(int uid, Dictionary<string, string> info, string infostr)
        {

            // Player callback. While no seek is in progress and the pointer is not over the
            // preview time, the cursor follows the player's reported time. The preview closes at
            // the end of the latest loaded recording, and a storage camera moves on to its next
            // recording. Status values turn into messages. The return value is true only for
            // "Playback success".
            bool b = false;
            string message = "";

            DateTime timenow;
            #region time
            // m_IsUpdatePreviewTime is false while the mouse is over the preview date and time, so
            // the displayed value does not change under the pointer.
            if (!Previewcontent.IsSeek && m_IsUpdatePreviewTime)
            {
                if (info.ContainsKey("Time"))
                {
                    // Time is parsed with the invariant culture; an unparseable value leaves the
                    // cursor where it is.
                    if (DateTime.TryParse(info["Time"], System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out timenow))
                    {
                        if (Previewcontent.IsPreviewPlay)
                        {
                            Timelineui.CurrentTime = timenow;
                            // m_MangerRecord is sorted by day, so this is the end of the latest
                            // recording loaded; a day loaded with no recordings is passed over.
                            // Reaching it closes the preview.
                            var lastday = this.m_MangerRecord.Values.LastOrDefault(x => x.Count > 0);
                            if (lastday != null && this.Timelineui.CurrentTime >= lastday.Last().EndDate)
                            {
                                this.ui_playback.Remote_Close();
                                Trace.WriteLine("PlayBack this.Timelineui.CurrentTime >= lastday.Last().EndDate");
                                Trace.WriteLine("PlayBack this.Timelineui.CurrentTime:" + this.Timelineui.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss"));
                                Trace.WriteLine("PlayBack lastday.Last().EndDate:" + lastday.Last().EndDate.ToString("yyyy/MM/dd HH:mm:ss"));
                                this.Previewcontent.IsShowPlaybackSpeedNormalButton = false;
                                this.Dispatcher.Invoke((Action)delegate
                                {
                                    this.ChangePlayer(false, false);
                                });
                            }
                            // A storage camera plays its recordings one by one: past the end of one, the reopen
                            // timer moves on to the next.
                            else if (Timelineui.IsStorageCamera && !m_TimerReOpen.IsEnabled && HasDataFromTimeline() != null
                                && Timelineui.CurrentTime >= HasDataFromTimeline().EndDate)
                            {
                                m_TimerReOpen.Start();
                            }
                        }
                    }
                }
            }
            #endregion

            // Every status except "Playback success" and unknown values produces a message, which
            // closes the preview below.
            if (info.ContainsKey("Status"))
            {
                switch (info["Status"])
                {
                    case "Playback success":
                        b = true;
                        Previewcontent.IsLoad = true;
                        Previewcontent.IsPreviewPlay = true;
                        this.Timelineui.IsBusyUI = false;
                        break;
                    case "Playback fail":
                        Trace.WriteLine("QQ-PlayBack " + infostr);
                        this.Timelineui.IsBusyUI = false;
                        message = "Playback Fail";
                        break;
                    case "No record data":
                        Trace.WriteLine("QQ-PlayBack " + infostr);
                        this.Timelineui.IsBusyUI = false;
                        message = "No Record Data";
                        break;
                    case "Playback stop":
                        Trace.WriteLine("QQ-PlayBack " + infostr);
                        this.Timelineui.IsBusyUI = false;
                        Trace.WriteLine("QQ-PlayBack ui_playback_OnRemoteOpenResult Status=Playback stop " + DateTime.Now.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss.ffff"));
                        message = "Playback stop";
                        break;
                    case "0":
                        Trace.WriteLine("QQ-PlayBack " + infostr);
                        this.Timelineui.IsBusyUI = false;
                        message = "Playback end";
                        break;
                    default:
                        Trace.WriteLine("QQ-PlayBack " + infostr);
                        break;
                }
            }
            // Controls locked by Seek or play are re-enabled for every result, queued without
            // waiting.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                this.grid_work.IsEnabled = true;
                this.grid_control.IsEnabled = true;
                this.button_hdplay.IsEnabled = button_zoomplay.IsEnabled = true;
            });
            // A failure message is shown as an error, and the player is moved back to full size
            // and hidden.
            if (!string.IsNullOrEmpty(message))
            {
                this.Dispatcher.Invoke(new ShowErrorDelegate(ShowError), new Exception(message), "Preview Fail");
                this.Dispatcher.BeginInvoke((Action)delegate
                {
                    this.ChangePlayer(false, false);
                });
            }

            return b;
        }

        /// <summary>
        /// Collapsed rather than hidden, so the button takes no space when the feature is off.
        /// </summary>
        private void UpdateIsEnableRecordSnapshot()
        {
            try
            {
                if (IsEnableRecordSnapshot)
                {
                    this.button_recordsnapshot.Visibility = Visibility.Visible;
                }
                else
                {
                    this.button_recordsnapshot.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// The camera list expander is collapsed when the device list is switched off.
        /// </summary>
        private void UpdateIsShowDeviceList()
        {
            if (this.IsShowDevieList)
                this.expander_camera.Visibility = Visibility.Visible;
            else
                this.expander_camera.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The bookmark list and the add-bookmark button are always shown or hidden together.
        /// </summary>
        private void UpdateIsShowBookmark()
        {
            if (this.IsShowBookmark)
            {
                this.expander_bookmark.Visibility = Visibility.Visible;
                this.button_addbookmark.Visibility = this.expander_bookmark.Visibility;
            }
            else
            {
                this.expander_bookmark.Visibility = Visibility.Collapsed;
                this.button_addbookmark.Visibility = this.expander_bookmark.Visibility;
            }
        }

        /// <summary>
        /// Also copies the flag into Timelineui, which the scans and button_addbookmark_Click read.
        /// The bookmark column takes a star share when enabled and collapses to auto width when
        /// disabled.
        /// </summary>
        private void UpdateIsEnableBookmark()
        {
            try
            {
                if (IsEnableBookmark)
                {
                    Timelineui.IsEnableBookmark = true;
                    this.expander_bookmark.Visibility = Visibility.Visible;
                    this.button_addbookmark.Visibility = Visibility.Visible;
                    this.columnDefinition_bookmarkbutton.Width = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    Timelineui.IsEnableBookmark = false;
                    this.expander_bookmark.Visibility = Visibility.Collapsed;
                    this.button_addbookmark.Visibility = Visibility.Collapsed;
                    this.columnDefinition_bookmarkbutton.Width = new GridLength(0, GridUnitType.Auto);
                }
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }

        /// <summary>
        /// Draws a bookmark mark in row 10. It touches the timeline control, so callers on workers
        /// go through Dispatcher.Invoke. It shares m_TemplateEventList with the day loaders and
        /// empties it right after drawing.
        /// </summary>
        private void AddBookmark(DateTime datetime)
        {
            try
            {
                TimelineEvent te = new TimelineEvent();
                te.EndDate = te.StartDate = datetime;
                te.Description = te.StartDate.ToString("yyyy/MM/dd") + "\r\n" + te.StartDate.ToString("HH:mm:ss");
                te.EventType = TimelineEvent.EventTypes.Bookmark;
                te.Title = "BookMark";
                te.EventColor = "#FFDA70D6";
                te.RowOverride = 10;
                this.m_TemplateEventList.Add(te);

                this.timeline.AddEvents(m_TemplateEventList);
                this.m_TemplateEventList.Clear();
            }
            catch (Exception ee)
            {
                Trace.WriteLine(ee.Message);
                Trace.WriteLine(ee.StackTrace);
            }
        }

        /// <summary>
        /// Adds a bookmark at the cursor only when bookmarks are enabled and a recording starts at
        /// or before the cursor. The device, address and credentials come from that span, so a
        /// backup NVR span stores the NVR's address. A bookmark with exactly the same time, on any
        /// device, blocks a new one.
        /// </summary>
        private void button_addbookmark_Click(object sender, RoutedEventArgs e)
        {
            var vv = HasDataFromTimeline();
            if (this.Timelineui.IsEnableBookmark && vv != null)
            {
                if (!this.Timelineui.BookmarkList.Any(x => x.Time == Timelineui.CurrentTime))
                {
                    AddBookmark(Timelineui.CurrentTime);
                    var bookmark = new Bookmarkdata()
                    {
                        DeviceID = vv.DeviceID,
                        DeviceName = vv.DeviceName,
                        Time = Timelineui.CurrentTime,
                        IP = vv.IP,
                        Port = vv.Port,
                        Account = vv.Account,
                        Password = vv.Password,
                        UserID = this.m_UserID,
                    };
                    // Written to the DB first, then added to the bound list.
                    m_DB.AddBookMark(bookmark, this.m_UserID);
                    this.Timelineui.BookmarkList.Add(bookmark);
                }

                this.EnableSearchEvent();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to its ListViewItem and returns the
        /// item's Bookmarkdata, or null when there is none.
        /// </summary>
        private Bookmarkdata GetBookmarkdata(object sender)
        {
            DependencyObject parent = (DependencyObject)sender;
            while (parent != null)
            {
                if (parent is ListViewItem)
                {
                    return (Bookmarkdata)((ListViewItem)parent).Content;
                }
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Jumps to a clicked bookmark. For the current device the cursor moves there, and
        /// recorders load that day. For another device the bookmark is remembered and that device
        /// is selected; its search then moves the cursor (see m_ThreadSearch_DoWork).
        /// </summary>
        private void listview_bookmark_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the remove image are left to image_removebookmark_MouseLeftButtonUp.
            if (e.OriginalSource is Image) return;
            m_SwitchBookmark = null;
            HitTestResult hitTest = VisualTreeHelper.HitTest(this.listview_bookmark, e.GetPosition(this.listview_bookmark));
            if (hitTest.VisualHit != null)
            {
                var bookmarkdata = GetBookmarkdata(hitTest.VisualHit);
                if (bookmarkdata != null)
                {
                    if (bookmarkdata.DeviceID == this.m_CurrentDevice.Device_id)
                    {
                        Timelineui.CurrentTime = bookmarkdata.Time;
                        if (this.Timelineui.IsNVR | this.Timelineui.IsDVR)
                        {
                            SearchSingleThread();
                        }


                    }
                    else
                    {
                        // A bookmark whose device is not in CameraList does nothing except become
                        // the selected item.
                        var vv = this.Timelineui.CameraList.Where(x => x.Device_id == bookmarkdata.DeviceID);
                        if (vv.Count() > 0)
                        {
                            this.m_SwitchBookmark = bookmarkdata;
                            this.listview_camera.SelectedItem = vv.First();
                        }
                    }

                    this.listview_bookmark.SelectedItem = bookmarkdata;

                }
            }
        }

        /// <summary>
        /// Removes the mark at the bookmark's time from the timeline, from the bound list and from
        /// the DB, then refreshes the next/previous buttons.
        /// </summary>
        private void image_removebookmark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            try
            {
                Image ss = sender as Image;
                Bookmarkdata bookmarkdata = ss.DataContext as Bookmarkdata;
                if (bookmarkdata != null)
                {
                    timeline.RemoveEvent(bookmarkdata.Time);
                    this.Timelineui.BookmarkList.Remove(bookmarkdata);
                    m_DB.RemoveBookMark(bookmarkdata);
                }
                this.EnableSearchEvent();
            }
            catch (Exception ee)
            {
                m_PrintException.Print(ee, "");
            }
        }

        #region Snapshot
        /// <summary>
        /// The snapshot panel moves the cursor to the time of a picked snapshot.
        /// </summary>
        private void ui_playbacksnapshot_OnCurrentDateTime(DateTime time)
        {
            Timelineui.CurrentTime = time;
        }
        #endregion
        /// <summary>
        /// Only NVR cameras open the record snapshot panel, with a window from 30 seconds before
        /// the cursor up to the cursor.
        /// </summary>
        private void button_recordsnapshot_Click(object sender, RoutedEventArgs e)
        {
            var camera = listview_camera.SelectedItem as CameraData;

            if (camera != null)
            {
                if (camera.IsNVR)
                {
                    if (this.ui_playbacksnapshot.DataContext != null)
                    {
                        this.ui_playbacksnapshot.PlaybackSnapshotUIdata.Begin = this.Timelineui.CurrentTime.AddSeconds(-30);
                        this.ui_playbacksnapshot.PlaybackSnapshotUIdata.End = this.Timelineui.CurrentTime;
                    }
                    ui_playbacksnapshot.Open();
                }
            }
        }

        /// <summary>
        /// Opens the download backup window for the clicked camera row, using the DB's backup path.
        /// </summary>
        private void button_othercheck_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null)
            {
                CameraData di = bt.DataContext as CameraData;
                if (di != null)
                {
                    string path;
                    m_DB.GetBackupPath(out path);
                    this.ui_melvareldownloadbackup.BackupPath = path;
                    this.ui_melvareldownloadbackup.Open(di);
                }
            }
        }

        /// <summary>
        /// Keeps the time of day and changes only the date. IsSeek stops the player's time updates
        /// until m_ThreadSearch_RunWorkerCompleted clears it; when no search starts, it is cleared
        /// at once.
        /// </summary>
        private void calendar_OnCurrentDateChange(object sender, RoutedEventArgs e)
        {
            this.Previewcontent.IsSeek = true;
            this.Timelineui.CurrentTime = new DateTime(this.calendar.CurrentDate.Year, this.calendar.CurrentDate.Month, this.calendar.CurrentDate.Day,
                                       this.Timelineui.CurrentTime.Hour, this.Timelineui.CurrentTime.Minute, this.Timelineui.CurrentTime.Second);
            this.SearchDataByDate();
            if (!this.m_ThreadSearch.IsBusy)
                this.Previewcontent.IsSeek = false;
        }

        /// <summary>
        /// Combines the calendar's date with the time picker's time, then loads or seeks like a
        /// calendar change.
        /// </summary>
        private void button_gototime_ok_Click(object sender, RoutedEventArgs e)
        {
            this.timeslelect.Enter();
            this.Previewcontent.IsSeek = true;
            this.Timelineui.CurrentTime = new DateTime(this.calendar.CurrentDate.Year, this.calendar.CurrentDate.Month, this.calendar.CurrentDate.Day,
                this.timeslelect.CurrentTime.Hour, this.timeslelect.CurrentTime.Minute, this.timeslelect.CurrentTime.Second);
            this.SearchDataByDate();
            if (!this.m_ThreadSearch.IsBusy)
                this.Previewcontent.IsSeek = false;
        }

        /// <summary>
        /// When alarm search is switched on, that day's events are fetched on
        /// m_ThreadSearch_DayEvent. The worker checks the day's .Date against the searched-day set
        /// again before fetching. The next/previous buttons are refreshed either way.
        /// </summary>
        private void checkbox_searchalarm_Click(object sender, RoutedEventArgs e)
        {
            var vv = sender as CheckBox;
            if (vv.IsChecked.GetValueOrDefault() && vv.IsChecked.HasValue)
            {
                this.m_CurrentSearchDate = Timelineui.CurrentTime.Date;
                this.m_CurrentSearchDate = this.m_CurrentSearchDate.Add(new TimeSpan(23, 59, 59));
                // Compares the 23:59:59 value with the set; the worker's own check on its date
                // decides whether the fetch actually runs.
                if (!m_ThreadSearch_DayEvent.IsBusy && !m_MangetEventSearch.Contains(this.m_CurrentSearchDate))
                {
                    this.Timelineui.IsBusyUI = true;
                    this.m_ThreadSearch_DayEvent.RunWorkerAsync();
                }
            }
            this.EnableSearchEvent();
        }
       
        /// <summary>
        /// Opening the camera panel copies the cursor into the time picker.
        /// </summary>
        private void expander_camera_Expanded(object sender, RoutedEventArgs e)
        {
            timeslelect.CurrentTime = Timelineui.CurrentTime;
        }

        /// <summary>
        /// Moves the player out of the preview and opens the backup window for the current CGI
        /// target at the cursor.
        /// </summary>
        private void button_backup1_Click(object sender, RoutedEventArgs e)
        {
            this.ChangePlayer(false, false);
            this.ui_backup1.SetAddress(this.m_CGI, this.Timelineui.IsNVR || this.Timelineui.IsDVR, this.Timelineui.CurrentTime);
            this.childwindow_backup1.Show();
        }


        #region for ui
        /// <summary>
        /// Cleared while the mouse is over the preview date/time; read in
        /// ui_playback_OnRemoteOpenResult.
        /// </summary>
        bool m_IsUpdatePreviewTime = true;

        private void grid_preview_datetime_MouseEnter(object sender, MouseEventArgs e)
        {
            m_IsUpdatePreviewTime = false;
        }

        private void grid_preview_datetime_MouseLeave(object sender, MouseEventArgs e)
        {
            m_IsUpdatePreviewTime = true;
        }
        #endregion

        /// <summary>
        /// Hides the normal-speed button and calls Remote_Play again with the preview settings to
        /// return to normal speed.
        /// </summary>
        private void button_speed_normal_Click(object sender, RoutedEventArgs e)
        {
            this.Previewcontent.IsShowPlaybackSpeedNormalButton = false;
            this.ui_playback.Remote_Play(Previewcontent);
        }

        /// <summary>
        /// Entering a date or time in the pickers loads or seeks the cursor's day like any other
        /// cursor move.
        /// </summary>
        private void QDatePicker1_OnEnter(object sender, RoutedEventArgs e)
        {
            SearchDataByDate();
        }

        private void QTimerPicker1_OnEnter(object sender, RoutedEventArgs e)
        {
            SearchDataByDate();
        }
        #endregion


    }
}
