/*
 * Runs a multi-channel video playback panel: the user picks channels or NVRs, the control searches
 * each one's recordings for a day through a local record service and shows them on timelines, then
 * drives a video control to play, seek and loop over them, and exports a selected time range to
 * files. Three background workers share the state here. The search worker polls the m_IsFirst and
 * m_IsSeekSearch flags that the click handlers raise and rebuilds m_ManagerPlayback, the
 * dictionary the video control also holds. The CGI worker watches every entry's state and loops
 * range playback. The export worker downloads one queued ExportData at a time and starts the next
 * on completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using QRecordService.Define;
using System.Diagnostics;
using System.IO;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using RenreLixElement_Interop;
using MultiPlayBackCommon.Define;
using MultiPlayBackCommon;
using MultiPlayBackCommon.UI;
using static MultiPlayBack.Define.PlaybackTime;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// MultiPlayback.xaml 的互動邏輯
    /// </summary>
    public partial class MultiPlayback : UserControl
    {
        /// <summary>
        /// View-model bound as DataContext in UserControl_Loaded; it stays null until then, so
        /// handlers that touch it assume the control has loaded.
        /// </summary>
        private MultiPlayBackUIData m_MultiPlayBackUIData;
        /// <summary>
        /// Playback entries keyed by uID; the search worker assigns keys 0 to n-1 in list order,
        /// and the CGI worker relies on that when it indexes by position.
        /// </summary>
        private Dictionary<int, PlaybackData> m_ManagerPlayback;
        /// <summary>
        /// Started once by button_openplayback_Click; its DoWork loops forever, so later clicks
        /// only set flags for it to pick up.
        /// </summary>
        private BackgroundWorker m_ThreadSearch;
        private BackgroundWorker m_ThreadExport;
        private BackgroundWorker m_ThreadCGI;
        /// <summary>
        /// True while a milestone bar drag or a go-to-date change is in progress; the CGI worker
        /// skips range looping while it is set.
        /// </summary>
        private bool m_IsMilestoneDrag = false;
        private Window_GotoDateTime m_Window_GotoDateTime;
        /// <summary>
        /// Raised by SearchNew when some entry's current day has not been searched yet; the search
        /// worker clears it after the new searches.
        /// </summary>
        private bool m_IsSeekSearch;
        /// <summary>
        /// Raised by button_openplayback_Click to ask the search worker for a full rebuild of the
        /// entries from m_TemplateSearchList.
        /// </summary>
        private bool m_IsFirst;
        /// <summary>
        /// Entries built from the user's selection, waiting for the search worker to search them
        /// and publish them.
        /// </summary>
        private List<PlaybackData> m_TemplateSearchList;
        /// <summary>
        /// Timeline time at drag begin or from the go-to-date window; used to tell whether a drag
        /// moved and as the seek target after a new search.
        /// </summary>
        private DateTime m_TemplateSeekTime;
        /// <summary>
        /// Focused entry's time when Pause was clicked; OpenCGI compares it with the current time
        /// to decide between resuming and seeking.
        /// </summary>
        private DateTime m_TemplateSeekTimePause;
        private WelbeVan.CQListViewGridViewColumn m_ListView;
        private PlayBack.QRecordCGI m_CGI;
        /// <summary>
        /// Set by Stop and cleared by Play; the CGI worker's loop ends once it is true.
        /// </summary>
        private bool m_IsExit;
        /// <summary>
        /// Export items whose download threw; SearchCanExportData skips them so the export chain
        /// does not retry them forever.
        /// </summary>
        private HashSet<ExportData> m_FailedExports = new HashSet<ExportData>();

        public string MySQLIP { set; get; }

        /// <summary>
        /// The CMS database file; where it does not exist, the CMS database is the MySQL one at MySQLIP.
        /// </summary>
        public string SQLite { get; set; }

        /// <summary>
        /// Upper limit on checked channels; replaced by the CMS database value in
        /// UserControl_Loaded when that lookup succeeds.
        /// </summary>
        private int m_MaxPlaybackCount = 9;

        /// <summary>
        /// User whose permissions are read for each NVR in UserControl_Loaded; defaults to 1 in the
        /// constructor.
        /// </summary>
        public int UserID { get; set; }

        public bool ShowNVRMode { get; set; }
        
        public MultiPlayback()
        {
            // Set before InitializeComponent so the default is in place before any XAML-triggered
            // handler runs; a host can overwrite it before loading.
            UserID = 1;
            InitializeComponent();

            m_TemplateSearchList = new List<PlaybackData>();
            m_IsFirst = false;
            m_IsMilestoneDrag = false;
            m_ManagerPlayback = new Dictionary<int, PlaybackData>();
            // The player reports the time it plays on each entry's timeline, and the pane clicked.
            ui_ocx.ManagerPlayback = m_ManagerPlayback;
            ui_ocx.OnSelectChanged += ui_ocx_OnSelectChanged;
            MySQLIP = "127.0.0.1";

            // Workers are wired here but started only on demand, each guarded by IsBusy so a
            // second start is never attempted while one runs.
            m_ThreadSearch = new BackgroundWorker();
            m_ThreadSearch.DoWork += new DoWorkEventHandler(m_ThreadSearch_DoWork);

            m_ThreadExport = new BackgroundWorker();
            m_ThreadExport.DoWork += new DoWorkEventHandler(m_ThreadExport_DoWork);
            m_ThreadExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadExport_RunWorkerCompleted);

            m_ThreadCGI = new BackgroundWorker();
            m_ThreadCGI.DoWork += new DoWorkEventHandler(m_ThreadCGI_DoWork);
            m_ThreadCGI.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadCGI_RunWorkerCompleted);

            // The record service runs locally on port 3333; device lists, day searches and exports
            // all go through it.
            m_CGI = new PlayBack.QRecordCGI();
            m_CGI.IP = "127.0.0.1";
            m_CGI.Port = 3333;
            m_CGI.Account = m_CGI.Password = "admin";
        }

        /// <summary>
        /// Loops every 10 ms until Stop sets m_IsExit or no entry remains open, closing entries
        /// that fail or reach the end of their recording, and looping range playback. The for loop
        /// reads m_ManagerPlayback by position, so it depends on keys 0 to n-1; a missing key
        /// throws, is traced, and the loop moves on.
        /// </summary>
        private void m_ThreadCGI_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!m_IsExit)
            {
                for (int i = 0; i < m_ManagerPlayback.Count; i++)
                {
                    try
                    {
                        PlaybackData data = m_ManagerPlayback[i];

                        // An entry in the Error state or past its last recorded segment is closed,
                        // so the stopping check further down can eventually see every entry
                        // Closed.
                        if (data.CGIState == PlaybackData.Statess.Error)
                        {
                            ui_ocx.Close(data);
                        }
                        else if (IsRecordEnd(data))
                        {
                            ui_ocx.Close(data);
                        }

                        // Range looping is suspended during a drag so a wrap-around seek does not
                        // fight the user's drag.
                        if (data.Timeline.IsPlaySelectRange & !m_IsMilestoneDrag)
                        {
                            if (data.CGIState == PlaybackData.Statess.Closed)
                            {
                                // A closed entry in range mode is reopened from the range start,
                                // so range playback restarts after the end-of-record close above.
                                OpenCGI(data, data.Timeline.SelectBegin);
                            }
                            else if (data.PlayDirection == PlaybackData.PlayDirections.Rewind)
                            {
                                // Rewinding wraps from the range start back to its end, so a range
                                // of 10:00 to 10:05 reached at 09:59:59 jumps to 10:05.
                                if (data.Timeline.CurrentDateTime <= data.Timeline.SelectBegin)
                                {
                                    data.Timeline.CurrentDateTime = data.Timeline.SelectEnd;
                                    Seek(data, data.Timeline.CurrentDateTime);
                                }
                            }
                            else
                            {
                                // Playing forward wraps at the range end, so with 10:00 to 10:05 a
                                // time of 10:05:01 seeks back to 10:00.
                                if (data.Timeline.CurrentDateTime >= data.Timeline.SelectEnd)
                                {
                                    data.Timeline.CurrentDateTime = data.Timeline.SelectBegin;
                                    Seek(data, data.Timeline.CurrentDateTime);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("MultiPlayBack " + ex.Message);
                    }

                    // IsSearchNVR mirrors whether any entry is still Opening, and is refreshed
                    // after each entry.
                    if (m_ManagerPlayback.Values.Where(x => x.CGIState == PlaybackData.Statess.Opening).Count() > 0)
                    {
                        m_MultiPlayBackUIData.IsSearchNVR = true;
                    }
                    else
                    {
                        m_MultiPlayBackUIData.IsSearchNVR = false;
                    }
                }

                // The worker ends on its own once every entry is Closed; OpenCGI starts it again
                // when an entry is next opened.
                if (m_ManagerPlayback.Values.Where(x => x.CGIState != PlaybackData.Statess.Closed).Count() == 0) return;
                Thread.Sleep(10);
            }
        }

        private void m_ThreadCGI_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// True when at least one entry is in the Play state; the seek overloads use it to seek
        /// only while something is playing.
        /// </summary>
        private bool CheckAllPlay()
        {
            int play = m_ManagerPlayback.Values.Where(x => x.CGIState == PlaybackData.Statess.Play).Count();

            return play > 0;
        }

        /// <summary>
        /// Runs after each export job. The DoWork handler catches its own exceptions and puts them
        /// in Result, so a failure arrives here as an Exception result rather than in e.Error.
        /// </summary>
        private void m_ThreadExport_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is ExportData)
            {
                ExportData data = e.Result as ExportData;
                // Marking the item exported removes it from SearchCanExportData's results, so the
                // same item is not started again.
                data.IsExported = true;
            }
            else if (e.Result is Exception)
            {
                Exception ex = e.Result as Exception;
                Trace.WriteLine(ex.Message);
            }

            // Exports run one at a time: each completion starts the next unexported item. A failed
            // item keeps IsExported false but is skipped by the search below.
            ExportData nextExport = SearchCanExportData();
            if(nextExport != null)
            {
                // The IsBusy guard prevents a second RunWorkerAsync on the same worker; a queued
                // item left waiting is found by the next completion.
                if (!m_ThreadExport.IsBusy)
                {
                    m_ThreadExport.RunWorkerAsync(nextExport);
                }
            }
        }

        /// <summary>
        /// Returns the first unexported item that has not failed, in list order, or null when all
        /// are done or the list is empty.
        /// </summary>
        private ExportData SearchCanExportData()
        {
            var query = from x in m_MultiPlayBackUIData.ExportList
                        where !x.IsExported && !m_FailedExports.Contains(x)
                        select x;

            if (query.Count() > 0)
            {
                return query.ElementAt(0);
            }

            return null;
        }

        /// <summary>
        /// Downloads the time range of one ExportData for each of its devices in order, on a new
        /// service client per device that uses the device's own account and ID as key. Every device
        /// writes progress into the same ExportData, so Progress restarts from zero for each
        /// device, and any exception stops the remaining devices.
        /// </summary>
        private void m_ThreadExport_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ExportData data = e.Argument as ExportData;

                if (data != null)
                {
                    // Progress is reported as a percentage, so its maximum is fixed at 100.
                    data.ProgressMax = 100;
                    for (int i = 0; i < data.DeviceList.Count; i++)
                    {
                        PlayBack.QRecordCGI cgi = new PlayBack.QRecordCGI();
                        cgi.Account = data.DeviceList[i].Account;
                        cgi.Password = data.DeviceList[i].Password;
                        cgi.IP = "127.0.0.1";
                        cgi.Port = 3333;
                        cgi.Key = data.DeviceList[i].DeviceID;
                        cgi.OnDownloadProcess += new PlayBack.QRecordCGI.DownloadProcessDelegate(cgi_OnDownloadProcess);
                        // The whole export range is sent as a single record from Begin to End.
                        QRecordService.Define.RecordData record = new QRecordService.Define.RecordData();
                        record.Begin = data.Begin;
                        record.End = data.End;
                        // Creates the nested output folders (save path, folder name, device and,
                        // in NVR mode, channel) before the download writes the file.
                        Directory.CreateDirectory(Path.GetDirectoryName(data.DeviceList[i].DownloadFile));
                        cgi.DownloadDelegate(new List<QRecordService.Define.RecordData>() { record }, data.DeviceList[i].DownloadFile, data);
                    }

                    // Returning the item itself lets the completion handler mark it exported.
                    e.Result = data;
                }
            }
            catch (Exception ex)
            {
                e.Result = ex;
                // Recorded here so SearchCanExportData never returns this item again.
                m_FailedExports.Add(e.Argument as ExportData);
                Trace.WriteLine("MultiPlayBack " + ex.Message);
            }
        }

        /// <summary>
        /// Converts bytes done into a percentage: 100 divided by size, times value, so 500 of 2000
        /// bytes gives 25. Division is in double, so a size of 0 gives infinity or NaN rather than
        /// an exception. Always returns true.
        /// </summary>
        bool cgi_OnDownloadProcess(long value, long size, object obj)
        {
            ExportData data = obj as ExportData;

            if (data != null)
            {
                double percentPerByte = 100;
                percentPerByte /= size;
                data.Progress = percentPerByte * value;
            }

            return true;
        }


        #region Event
        /// <summary>
        /// 重搜尋錄影資料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_ThreadSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            // Never exits; each pass handles at most one request (a full rebuild takes priority
            // over a seek search) and then sleeps one second. Exceptions are traced and the loop
            // continues.
            while (true)
            {
                try
                {
                    if (m_IsFirst)
                    {
                        // The shared dictionary is swapped for an empty one during the rebuild, so
                        // the video control and the CGI worker see no entries while searches run.
                        m_ManagerPlayback = ui_ocx.ManagerPlayback = new Dictionary<int, PlaybackData>();
                        Dictionary<int, PlaybackData> playback = new Dictionary<int, PlaybackData>();
                        // -1 means no entry is focused while the entries are rebuilt.
                        m_MultiPlayBackUIData.Index = -1;
                        for (int i = 0; i < m_TemplateSearchList.Count; i++)
                        {
                            PlaybackData data = m_TemplateSearchList[i];

                            if (!playback.ContainsKey(i))
                            {
                                // Keys follow the position in m_TemplateSearchList, which is what
                                // the CGI worker's positional loop and Timeline.Index depend on.
                                data.uID = i;
                                BuildSearch(data.Timeline.CurrentDateTime, data, false);
                                playback.Add(data.uID, data);
                                data.Timeline.Index = i;
                            }

                            // Searches are spaced 100 ms apart.
                            Thread.Sleep(100);
                        }

                        // Both this control and the video control get the same new dictionary in
                        // one assignment.
                        m_ManagerPlayback = ui_ocx.ManagerPlayback = playback;

                        // With an empty selection m_IsFirst stays true, so this block runs again
                        // on every pass until a new selection arrives.
                        if (m_TemplateSearchList.Count > 0)
                        {
                            CheckNVRLastTime();

                            m_MultiPlayBackUIData.Index = ui_ocx.GetFocuseArea();
                            m_IsFirst = false;
                        }

                        foreach (PlaybackData data in m_ManagerPlayback.Values)
                        {
                            if (data.IsNVRLastTime)
                            {
                                // Only entries flagged IsNVRLastTime have their last segment
                                // shortened.
                                CheckEnd(data);
                            }

                            // Each entry's position is reset from FindLastPlayTime once its
                            // recordings are known.
                            data.Timeline.CurrentDateTime = FindLastPlayTime(data);
                        }

                        m_MultiPlayBackUIData.IsSearchNVR = false;

                        // The focus set from GetFocuseArea above is replaced by 0 once the rebuild
                        // finishes.
                        m_MultiPlayBackUIData.Index = 0;
                        m_MultiPlayBackUIData.IsStartPlayback = false;
                    }
                    else if (m_IsSeekSearch)
                    {
                        // Searches the day of each entry's current time again, then flips
                        // RefreshFlag so the timeline notices its data changed.
                        foreach (var data in m_ManagerPlayback.Values)
                        {
                            BuildSearch(data.Timeline.CurrentDateTime, data);
                            data.Timeline.RefreshFlag = !data.Timeline.RefreshFlag;
                            Thread.Sleep(100);
                        }

                        CheckNVRLastTime();

                        // After the new searches, all entries seek to the time recorded at drag
                        // end or from the go-to-date window, but only while something is playing.
                        if (CheckAllPlay())
                        {
                            Seek(m_TemplateSeekTime);
                        }

                        m_IsSeekSearch = false;
                        m_MultiPlayBackUIData.IsSearchNVR = false;
                    }

                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("MultiPlayBack " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Shortens the last recorded segment by two minutes when it lasts at least two minutes;
        /// 10:00 to 10:05 becomes 10:00 to 10:03, while 10:00 to 10:01 is left as is.
        /// </summary>
        private void CheckEnd(PlaybackData data)
        {
            if (data.IsNVRLastTime)
            {
                if ((data.Timeline.TotalDeviceData[data.uID].Last().End - data.Timeline.TotalDeviceData[data.uID].Last().Begin).TotalMinutes >= 2)
                {
                    data.Timeline.TotalDeviceData[data.uID].Last().End = data.Timeline.TotalDeviceData[data.uID].Last().End.AddMinutes(-2);
                }
                else
                {
                    Trace.WriteLine("");
                }
            }
        }

        private void CheckNVRLastTime()
        {
            try
            {
                var devicesByIP = m_ManagerPlayback.Values.GroupBy(x => x.IP);

                int notLastTimeCount = 0;
                foreach (var data in devicesByIP)
                {
                    notLastTimeCount = data.Where(x => x.IsNVRLastTime == false).Count();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// 建立錄影搜尋清單
        /// </summary>
        /// <param name="time"></param>
        /// <param name="data"></param>
        /// <param name="update"></param>
        private void BuildSearch(DateTime time, PlaybackData data, bool update = false)
        {
            Trace.WriteLine("MultiPlayBack BuildSearch " + data.ToString());

            int key = data.uID;

            for (int i = 1; i < 2; i++)
            {
                // m_CGI is shared, so the device key is set just before the search that uses it.
                m_CGI.Key = data.Item.DeviceID;

                CQSearchRecordResult result;
                m_CGI.SearchRecordByDay(time, out result);
                // One record list per result item; all of them are flattened into the same entry
                // below.
                List<List<RecordData>> recordLists = result.Datas.Select(x => x.Records).ToList();

                // Ensures a bucket exists for this key even when the day has no recordings, so
                // later lookups by key succeed.
                if (!data.Timeline.TotalDeviceData.ContainsKey(key))
                {
                    data.Timeline.TotalDeviceData.Add(key);
                }

                if (!update)
                {
                    foreach (List<RecordData> records in recordLists)
                    {
                        foreach (RecordData record in records)
                        {
                            data.RecordList.PlayFiles.Add(new CQPlayFileData(record.ID, record.Begin, record.End, record.File));
                            // Play files are re-sorted by begin after every add, so the list stays
                            // in time order throughout.
                            data.RecordList.PlayFiles = data.RecordList.PlayFiles.OrderBy(x => x.Begin).ToList();

                            data.Timeline.TotalDeviceData[key].Add(new BufferShowData(record.Begin, record.End));
                        }
                    }
                }

                //調整結尾位置 23:59:00 之後
                if (data.Timeline.TotalDeviceData[key].Count > 0)
                {
                    DateTime lastEnd = data.Timeline.TotalDeviceData[key].Last().End;

                    // A last segment ending at 23:59 is moved on by one minute so it reaches the
                    // next day; an end of 23:59:30 becomes 00:00:30.
                    if (lastEnd.Hour == 23 &
                        data.Timeline.TotalDeviceData[key].Last().End.Minute == 59)
                    {
                        data.Timeline.TotalDeviceData[key].Last().End = data.Timeline.TotalDeviceData[key].Last().End.AddMinutes(1);
                    }
                }

                if (recordLists.Count > 0)
                {
                    // Sorting only when the service returned lists keeps earlier data in its order
                    // when nothing new came in.
                    data.Timeline.TotalDeviceData[key].Sort();
                }
            }

            // Records the searched day; SearchNew checks an entry's searched days through
            // SearchedList before asking for a new search.
            data.AddSearchDate(time);
        }
        #endregion

        #region control event
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The null check makes the setup run once, even if Loaded fires again when the
                // control is re-parented.
                if (m_MultiPlayBackUIData == null)
                {
                    m_MultiPlayBackUIData = new MultiPlayBackUIData();
                    // Runs before any entry exists, so at this point it only sets the scale text
                    // for the slider's starting value.
                    UpdateShowDuration(slider_showduration.Value);
                    this.DataContext = m_MultiPlayBackUIData;

                    //取得通道
                    List<CQRecordDevice> recordDevices;
                    // Every device the record service lists becomes a channel the user may both
                    // play back and back up.
                    m_CGI.GetDeviceList(out recordDevices);
                    foreach (var data in recordDevices)
                    {
                        IPDeviceItem deviceItem = new IPDeviceItem();
                        deviceItem.IP = data.IP;
                        deviceItem.Port = data.Port;
                        deviceItem.Account = data.Account;
                        deviceItem.Password = data.Password;
                        deviceItem.DeviceName = data.Name;
                        deviceItem.CanBackup = deviceItem.CanPlayback = true;
                        deviceItem.DeviceID = data.ID;

                        m_MultiPlayBackUIData.DeviceList.Add(deviceItem);
                    }

                    // The CMS database: how many channels play at once, and the NVRs of NVR mode with what the
                    // user may do with them.
                    DB.DataBase db = new DB.DataBase();
                    // When the database cannot be opened, the limit stays at its default and the
                    // NVR list stays empty.
                    if (db.Init(MySQLIP, SQLite))
                    {
                        int count;
                        if (db.GetMaxPlaybackCount(out count))
                        {
                            m_MaxPlaybackCount = count;
                        }
                        List<IPDevice> devices;
                        db.GetAllDevice(out devices);
                        foreach (IPDevice device in devices.Where(x => x.DeviceType == IPDevice.DeviceTypes.NVR))
                        {
                            // Fills the device's permissions for this user before it is wrapped as
                            // a list item.
                            db.GetPermission(device, UserID);
                            m_MultiPlayBackUIData.NVRList.Add(new IPDeviceItem(device));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("MultiPlayBack " + ex.Message);
            }
        }

        /// <summary>
        /// Called by the video control with the key of the focused pane; a pane with no entry sets
        /// Index to -1.
        /// </summary>
        private void ui_ocx_OnSelectChanged(int index)
        {
            if (m_ManagerPlayback.ContainsKey(index))
            {
                m_MultiPlayBackUIData.Index = index;

                foreach (var data in m_ManagerPlayback.Values)
                {
                    // Every selected entry is first reset to the list-view highlight, then only
                    // the focused one is raised to OCXSelect below.
                    data.Item.SelectType = (data.Item.IsSelect) ? IPDeviceItem.SelectTypes.ListViewSelect : IPDeviceItem.SelectTypes.None;
                }

                if (m_ManagerPlayback[m_MultiPlayBackUIData.Index].Item.IsSelect)
                {
                    m_ManagerPlayback[m_MultiPlayBackUIData.Index].Item.SelectType = IPDeviceItem.SelectTypes.OCXSelect;
                }
            }
            else
            {
                m_MultiPlayBackUIData.Index = -1;
            }
        }

        /// <summary>
        /// 設定通道選取
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void devicelist_select_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            // At most m_MaxPlaybackCount checked channels (nine unless the CMS database says otherwise).
            // The loop stops at the one past it, and the checkbox just clicked is unchecked again.
            int total = m_MaxPlaybackCount;
            if (cb != null)
            {
                int c = 0;
                // Items after the break keep their previous SelectType, since the loop stops
                // before reaching them.
                foreach (var data in m_MultiPlayBackUIData.DeviceList)
                {
                    if (data.IsSelect)
                    {
                        c++;
                        if (c > total)
                        {
                            break;
                        }
                        data.SelectType = IPDeviceItem.SelectTypes.ListViewSelect;
                    }
                    else
                    {
                        data.SelectType = IPDeviceItem.SelectTypes.None;
                    }
                }
                //超過選取上限清掉
                if (c > total)
                {
                    IPDeviceItem deviceItem = cb.DataContext as IPDeviceItem;
                    if (deviceItem != null)
                    {
                        deviceItem.IsSelect = false;
                        deviceItem.SelectType = IPDeviceItem.SelectTypes.None;
                    }
                }
            }
        }

        /// <summary>
        /// 開始影片回放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_openplayback_Click(object sender, RoutedEventArgs e)
        {
            foreach (var data in m_ManagerPlayback.Values)
            {
                ui_ocx.Close(data);
            }

            // Dragging is turned off for the new session.
            ui_ocx.SetDrag(false);

            m_TemplateSearchList.Clear();
            m_MultiPlayBackUIData.TimelineList.Clear();

            switch (m_MultiPlayBackUIData.SelectMode)
            {
                #region Channel
                case MultiPlayBackUIData.SelectModes.Channel:
                    foreach (var data in m_MultiPlayBackUIData.DeviceList)
                    {
                        if (data.IsSelect)
                        {
                            //Timeline
                            TimelineControl timeline = new TimelineControl();
                            timeline.SelectionTitleBeginLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginLeft;
                            timeline.SelectionTitleEndLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndLeft;
                            timeline.SelectionTitleDurationLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationLeft;
                            timeline.SelectionTitleBeginRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginRight;
                            timeline.SelectionTitleEndRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndRight;
                            timeline.SelectionTitleDurationRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationRight;
                            timeline.DeviceName = data.DeviceName;
                            timeline.DeviceName1 = m_MultiPlayBackUIData.Lang.MilestoneBar_Device1;
                            timeline.IsShowDeviceData = true;

                            PlaybackData pbdata = new PlaybackData(data);
                            pbdata.Item = data;
                            pbdata.Timeline = timeline;
                            pbdata.PlaybackMode = m_MultiPlayBackUIData.SelectMode;
                            m_TemplateSearchList.Add(pbdata);

                            m_MultiPlayBackUIData.TimelineList.Add(timeline);
                        }
                    }

                    // Layout by count: one entry uses one pane, two to four use four, five or more
                    // use nine; with none selected the layout is left as it was.
                    if (m_TemplateSearchList.Count == 1)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area1);
                    }
                    else if (m_TemplateSearchList.Count > 4)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area9);
                    }
                    else if (m_TemplateSearchList.Count > 1)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area4);
                    }
                    break;
                #endregion

                #region NVR
                case MultiPlayBackUIData.SelectModes.NVR:
                    // NVR mode first falls back to one pane, so an empty NVR selection still
                    // changes the layout.
                    ui_ocx.ChangeArea(OCX.AreaTypes.Area1);
                    foreach (var data in m_MultiPlayBackUIData.NVRList)
                    {
                        if (data.IsSelect)
                        {
                            //Timeline
                            TimelineControl timeline = new TimelineControl();
                            timeline.SelectionTitleBeginLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginLeft;
                            timeline.SelectionTitleEndLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndLeft;
                            timeline.SelectionTitleDurationLeft = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationLeft;
                            timeline.SelectionTitleBeginRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionBeginRight;
                            timeline.SelectionTitleEndRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionEndRight;
                            timeline.SelectionTitleDurationRight = m_MultiPlayBackUIData.Lang.MilestoneBar_SelectionDurationRight;
                            // In NVR mode the timeline shows total data with a time grid instead
                            // of per-device data, and is labelled with the NVR's name.
                            timeline.DeviceName1 = data.DeviceName;
                            timeline.IsShowTotalData = true;
                            timeline.IsShowTimeGrid = true;
                            timeline.IsShowDeviceData = false;

                            PlaybackData pbdata = new PlaybackData(data);
                            pbdata.Item = data;
                            pbdata.Timeline = timeline;
                            pbdata.PlaybackMode = m_MultiPlayBackUIData.SelectMode;

                            m_TemplateSearchList.Add(pbdata);

                            m_MultiPlayBackUIData.TimelineList.Add(timeline);
                        }
                    }

                    if (m_TemplateSearchList.Count == 1)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area1);
                    }
                    else if (m_TemplateSearchList.Count > 4)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area9);
                    }
                    else if (m_TemplateSearchList.Count > 1)
                    {
                        ui_ocx.ChangeArea(OCX.AreaTypes.Area4);
                    }
                    break;
                #endregion
            }

            m_MultiPlayBackUIData.IsSearchNVR = true;
            // Must be set after m_TemplateSearchList is complete, since the worker may read the
            // list as soon as the flag is seen.
            m_IsFirst = true;

            //列搜尋清單
            if (!m_ThreadSearch.IsBusy)
            {
                // The worker runs forever once started, so this starts it only on the first
                // session.
                m_ThreadSearch.RunWorkerAsync();
            }

            // The search worker sets this back to false when the first build finishes.
            m_MultiPlayBackUIData.IsStartPlayback = true;
        }

        /// <summary>
        /// Seek歷程
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datetime"></param>
        private void Seek(PlaybackData data, DateTime datetime)
        {
            data.Timeline.CurrentDateTime = datetime;
            ui_ocx.Seek(data);
        }

        /// <summary>
        /// Moves every entry to the same time; with checkplay true nothing happens unless some
        /// entry is playing, with false it seeks regardless.
        /// </summary>
        private void Seek(DateTime datetime, bool checkplay = true)
        {
            bool canseek = false;

            if (checkplay)
            {
                canseek = CheckAllPlay();
            }

            if (canseek | !checkplay)
            {
                foreach (var data in m_ManagerPlayback.Values)
                {
                    Seek(data, datetime);
                }
            }
        }

        /// <summary>
        /// Ends a drag. A new search or seek is started only when the time moved since the drag
        /// began; the saved time is updated in either case.
        /// </summary>
        private void milstonebar_OnDragEnd(object sender)
        {
            MilestoneBar milestoneBar = sender as MilestoneBar;
            if (milestoneBar != null)
            {
                TimelineControl timeline = milestoneBar.DataContext as TimelineControl;
                if (timeline != null)
                {
                    if (m_TemplateSeekTime != timeline.CurrentDateTime)
                    {
                        // Range playback is turned off for entries dragged outside their range
                        // before searching, so the CGI worker does not pull them back.
                        CheckPlayselectRange();

                        SearchNew();
                    }

                    m_TemplateSeekTime = timeline.CurrentDateTime;
                }
            }

            foreach (PlaybackData data in m_ManagerPlayback.Values)
            {
                data.Timeline.IsSeek = false;
            }

            // Cleared last, so the CGI worker resumes range looping only after the new position is
            // in place.
            m_IsMilestoneDrag = false;
        }

        /// <summary>
        /// For each entry whose current day has not been searched, requests a seek search from the
        /// worker; for each already searched one, seeks all entries to that entry's time right
        /// away, which only happens while something plays.
        /// </summary>
        private void SearchNew()
        {
            bool isnew = false;
            foreach (var data in m_ManagerPlayback.Values)
            {
                List<DateTime> searchedDays = data.SearchedList;

                int searchedCount = searchedDays.Count(x => x.Date == data.Timeline.CurrentDateTime.Date);
                if (searchedCount == 0)
                {
                    isnew = true;
                }
                else
                {
                    Seek(data.Timeline.CurrentDateTime);
                }
            }

            if (isnew)
            {
                m_MultiPlayBackUIData.IsSearchNVR = true;
                m_IsSeekSearch = true;
            }
        }

        /// <summary>
        /// Starts or resumes one entry, depending on its state. Closed: opens it from datetime to
        /// the end of its last recorded segment and ensures the CGI worker runs; nothing opens when
        /// HasData finds no recording. Paused or other non-error state: resumes play if it is the
        /// focused entry.
        /// </summary>
        private void OpenCGI(PlaybackData data, DateTime datetime)
        {
            if (data.CGIState == PlaybackData.Statess.Closed)
            {
                List<BufferShowData> hasdata = HasData(data);

                if (hasdata.Count > 0)
                {
                    // Marks the panel busy while the entry opens; the CGI worker clears it once no
                    // entry is Opening.
                    m_MultiPlayBackUIData.IsSearchNVR = true;
                    data.Begin = datetime;
                    data.End = hasdata.Last().End;
                    ui_ocx.Open(data);
                    if (!m_ThreadCGI.IsBusy)
                    {
                        m_ThreadCGI.RunWorkerAsync();
                    }
                }
            }
            else if (data.CGIState == PlaybackData.Statess.Pause)
            {
                m_MultiPlayBackUIData.IsSearchNVR = true;
                // If the timeline moved more than 15 s either way from where Pause was clicked,
                // all entries seek there; paused at 10:00:00 and now at 10:00:20 gives a seek, at
                // 10:00:10 a plain resume.
                if (m_TemplateSeekTimePause > data.Timeline.CurrentDateTime.AddSeconds(15) |
                   m_TemplateSeekTimePause < data.Timeline.CurrentDateTime.AddSeconds(-15))
                {
                    Seek(data.Timeline.CurrentDateTime, false);
                }
                else
                {
                    // Only the focused pane resumes, and only when the focused pane has an entry.
                    if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()) && m_ManagerPlayback[ui_ocx.GetFocuseArea()] == data)
                    {
                        ui_ocx.Play(data);
                    }
                }
            }
            else if (data.CGIState != PlaybackData.Statess.Error)
            {
                // Entries in the Error state are not played; the CGI worker closes them.
                if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()) && m_ManagerPlayback[ui_ocx.GetFocuseArea()] == data)
                {
                    ui_ocx.Play(data);
                }
            }
        }

        #region 工具列
        // 播放
        private void button_play_Click(object sender, RoutedEventArgs e)
        {
            // Cleared before opening, so the CGI worker started by OpenCGI keeps looping.
            m_IsExit = false;
            foreach (var data in m_ManagerPlayback.Values)
            {
                OpenCGI(data, data.Timeline.CurrentDateTime);
            }

            if (m_ManagerPlayback.Values.Where(x => x.CGIState != PlaybackData.Statess.Closed).Count() > 0)
            {
                m_MultiPlayBackUIData.IsStartPlayback = true;
            }
        }
        // 暫停
        private void button_pause_Click(object sender, RoutedEventArgs e)
        {
            // Pause, fast, slow and rewind act only on the focused entry, and do nothing when the
            // focused pane has no entry.
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Pause(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
                // Saved so a later Play can tell whether the timeline was moved while paused.
                m_TemplateSeekTimePause = m_ManagerPlayback[ui_ocx.GetFocuseArea()].Timeline.CurrentDateTime;
            }
        }
        // 快轉
        private void button_fast_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Fast(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }
        // 慢轉
        private void button_slow_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Slow(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }
        // 倒轉
        private void button_rewind_Click(object sender, RoutedEventArgs e)
        {
            if (m_ManagerPlayback.ContainsKey(ui_ocx.GetFocuseArea()))
            {
                ui_ocx.Rewind(m_ManagerPlayback[ui_ocx.GetFocuseArea()]);
            }
        }
        // 停止
        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
            // Set first so the CGI worker stops at its next loop check.
            m_IsExit = true;
            foreach (var data in m_ManagerPlayback.Values)
            {
                ui_ocx.Stop(data);
            }

            foreach (var data in m_MultiPlayBackUIData.DeviceList)
            {
                // Restores list highlighting, dropping any OCXSelect left on the focused entry.
                data.SelectType = (data.IsSelect) ? IPDeviceItem.SelectTypes.ListViewSelect : IPDeviceItem.SelectTypes.None;
            }

            m_MultiPlayBackUIData.IsStartPlayback = false;
        }

        /// <summary>
        /// Tells whether an entry's current time is at or past the end of its recordings. Channel
        /// mode looks up the bucket at Timeline.Index and treats a missing bucket, a missing entry
        /// or an empty bucket as ended; NVR mode compares the maximum from TotalDeviceData. Any
        /// other mode counts as ended.
        /// </summary>
        public bool IsRecordEnd(PlaybackData data)
        {
            bool ret = true;

            switch (data.PlaybackMode)
            {
                case MultiPlayBackUIData.SelectModes.Channel:
                    if (!data.Timeline.TotalDeviceData.ContainsKey(data.Timeline.Index))
                    {
                        ret = true;
                    }
                    else if (!m_ManagerPlayback.ContainsKey(data.Timeline.Index))
                    {
                        ret = true;
                    }
                    else
                    {
                        if (data.Timeline.TotalDeviceData[data.Timeline.Index].Count > 0)
                        {
                            ret = data.Timeline.TotalDeviceData[data.Timeline.Index].Last().End <= data.Timeline.CurrentDateTime;
                        }
                        else
                        {
                            ret = true;
                        }
                    }
                    break;
                case MultiPlayBackUIData.SelectModes.NVR:
                    DateTime maxdatetime = data.Timeline.TotalDeviceData.Max();

                    ret = maxdatetime <= data.Timeline.CurrentDateTime;
                    break;
            }
            return ret;
        }
        #endregion

        #region Timeline
        /// <summary>
        /// Starts a drag: saves the time it started from, marks every timeline as seeking, and
        /// suspends range looping in the CGI worker until the drag ends.
        /// </summary>
        private void milstonebar_OnDragBegin(object sender)
        {
            MilestoneBar milestoneBar = sender as MilestoneBar;
            if (milestoneBar != null)
            {
                TimelineControl timeline = milestoneBar.DataContext as TimelineControl;
                if (timeline != null)
                {
                    timeline.TemplateSeekTime = timeline.CurrentDateTime;
                    m_TemplateSeekTime = timeline.CurrentDateTime;
                }
            }

            foreach (PlaybackData data in m_ManagerPlayback.Values)
            {
                data.Timeline.IsSeek = true;
            }

            m_IsMilestoneDrag = true;
        }

        /// <summary>
        /// The range menu items are enabled only for a right click strictly inside the shown
        /// selection range; a click on its edge or outside disables them.
        /// </summary>
        private void milstonebar_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MilestoneBar milestoneBar = sender as MilestoneBar;
            if (milestoneBar != null)
            {
                TimelineControl timeline = milestoneBar.DataContext as TimelineControl;
                if (timeline != null)
                {
                    if (timeline.IsShowSelectRange)
                    {
                        Point pos = e.GetPosition(milestoneBar);
                        DateTime clickedTime = milestoneBar.GetDateTimeFromPos(pos);
                        if (timeline.SelectBegin < clickedTime & clickedTime < timeline.SelectEnd)
                        {
                            timeline.IsShowSelectRangeFeature = true;
                        }
                        else
                        {
                            timeline.IsShowSelectRangeFeature = false;
                        }
                    }
                    else
                    {
                        timeline.IsShowSelectRangeFeature = false;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the go-to-date window without blocking, starting at the clicked timeline's time;
        /// the new time is applied in its Closing handler.
        /// </summary>
        private void menuitem_gotodatetime_Click(object sender, RoutedEventArgs e)
        {
            m_Window_GotoDateTime = new Window_GotoDateTime();
            m_Window_GotoDateTime.Closing += new System.ComponentModel.CancelEventHandler(m_Window_GotoDateTime_Closing);
            m_Window_GotoDateTime.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            m_Window_GotoDateTime.DataContext = m_MultiPlayBackUIData;
            MenuItem menuItem = sender as MenuItem;
            TimelineControl timeline = menuItem.DataContext as TimelineControl;
            if (timeline != null)
            {
                m_Window_GotoDateTime.CurrentDateTime = timeline.CurrentDateTime;
                m_Window_GotoDateTime.Show();
            }
        }

        /// <summary>
        /// Applies the chosen time to every entry when the window reports a change.
        /// m_IsMilestoneDrag is held true meanwhile so the CGI worker does not wrap a range entry
        /// back while the time changes.
        /// </summary>
        private void m_Window_GotoDateTime_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_IsMilestoneDrag = true;
            if (m_Window_GotoDateTime.IsChange)
            {
                foreach (PlaybackData data in m_ManagerPlayback.Values)
                {
                    data.Timeline.CurrentDateTime = m_Window_GotoDateTime.CurrentDateTime;
                }
                m_TemplateSeekTime = m_Window_GotoDateTime.CurrentDateTime;

                CheckPlayselectRange();

                SearchNew();
            }
            m_IsMilestoneDrag = false;
        }

        /// <summary>
        /// Turns range playback off for entries now outside their range. &amp;&amp; binds looser
        /// than |, so the test reads range mode AND (after end OR before begin); with 10:00 to
        /// 10:05, a time of 10:06 clears it and 10:03 keeps it.
        /// </summary>
        private void CheckPlayselectRange()
        {
            foreach (var data in m_ManagerPlayback.Values)
            {
                if (data.Timeline.IsPlaySelectRange && data.Timeline.SelectEnd < data.Timeline.CurrentDateTime |
                   data.Timeline.SelectBegin > data.Timeline.CurrentDateTime)
                {
                    data.Timeline.IsPlaySelectRange = false;
                }
            }
        }

        /// <summary>
        /// [輸出檔案]
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuitem_exportselectrange_Click(object sender, RoutedEventArgs e)
        {
            // Returns when no entry may be backed up, which includes having no entries at all (0
            // equals 0).
            int noBackupCount = m_ManagerPlayback.Values.Where(x => x.CanBackup == false).Count();
            if (noBackupCount == m_ManagerPlayback.Values.Count) return;

            Window_Export W_Export = new Window_Export();

            Window_ExportUIData data = new Window_ExportUIData(m_MultiPlayBackUIData.Lang);
            data.ExportFormat = ExportData.ExportFormats.AVI;
            MenuItem menuItem = sender as MenuItem;
            TimelineControl timeline = menuItem.DataContext as TimelineControl;

            try
            {
                // Only entries on the clicked timeline are listed.
                foreach (var d in m_ManagerPlayback.Values)
                {
                    if (d.Timeline == timeline)
                    {
                        switch (d.PlaybackMode)
                        {
                            case MultiPlayBackUIData.SelectModes.Channel:
                                if (d.CanBackup)
                                {
                                    List<BufferShowData> hasdata = HasData(d, d.Timeline.SelectBegin, d.Timeline.SelectEnd);

                                    // OK only when recording overlaps the selected range.
                                    // NoRecordData rows are listed but are not exported.
                                    data.DeviceList.Add(new IPDeviceItemExport(d, (hasdata.Count > 0) ? IPDeviceItemExport.StateTypes.OK : IPDeviceItemExport.StateTypes.NoRecordData));
                                    data.DeviceList.Last().IsSelect = true;
                                }
                                else
                                {
                                    data.DeviceList.Add(new IPDeviceItemExport(d, IPDeviceItemExport.StateTypes.NoPermessionBuckup));
                                }

                                // The mode is stored on the row so the file path below can add a
                                // channel folder for NVR rows.
                                data.DeviceList.Last().PlaybackMode = d.PlaybackMode;
                                break;
                            case MultiPlayBackUIData.SelectModes.NVR:
                                // An NVR entry gets one row per key in TotalDeviceData, numbered
                                // from 1 in enumeration order, each checked for recordings under
                                // its own key.
                                for (int i = 0; i < d.Timeline.TotalDeviceData.Count; i++)
                                {
                                    if (d.CanBackup)
                                    {
                                        var t = d.Timeline.TotalDeviceData.ElementAt(i);
                                        List<BufferShowData> hasdata = HasData(d, d.Timeline.SelectBegin, d.Timeline.SelectEnd, t.Key);

                                        data.DeviceList.Add(new IPDeviceItemExport(d, (hasdata.Count > 0) ? IPDeviceItemExport.StateTypes.OK : IPDeviceItemExport.StateTypes.NoRecordData));
                                        data.DeviceList.Last().IsSelect = true;
                                    }
                                    else
                                    {
                                        data.DeviceList.Add(new IPDeviceItemExport(d, IPDeviceItemExport.StateTypes.NoPermessionBuckup));
                                    }
                                    data.DeviceList.Last().Channel = (i + 1);
                                    data.DeviceList.Last().PlaybackMode = d.PlaybackMode;
                                }
                                break;
                        }

                    }
                }
                W_Export.DataContext = data;
                // Nothing is queued unless the dialog closes with OK.
                if (W_Export.ShowDialog() == true)
                {
                    ExportData export = new ExportData();
                    export.Begin = timeline.SelectBegin;
                    export.End = timeline.SelectEnd;
                    export.SavePath = data.SavePath;
                    export.ExportFormat = data.ExportFormat;
                    export.ExportResolution = data.ExportResolution;
                    export.FolderName = data.FolderName;

                    //檔名=時間_通道
                    //C:\\Record\\輸出時間\\裝置名稱\\匯出檔名.avi

                    string exportFolder = export.SavePath + "\\" + export.FolderName + "\\";
                    foreach (var d in data.DeviceList)
                    {
                        // Only checked rows with recordings in the range become files;
                        // NoRecordData and permission rows are skipped.
                        if (d.IsSelect && d.StateType == IPDeviceItemExport.StateTypes.OK)
                        {
                            string exportFile = exportFolder + d.DeviceName + "\\";

                            if (d.PlaybackMode == MultiPlayBackUIData.SelectModes.NVR)
                            {
                                exportFile += d.Channel + "\\";
                            }

                            // The file name is the range begin with the invariant culture, so a
                            // begin of 13:05:09 ends in _130509; the .avi extension is added
                            // whatever ExportFormat was chosen.
                            exportFile += export.Begin.ToString("yyyyMMdd_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo);

                            exportFile += ".avi";

                            export.DeviceList.Add(new IPDeviceExportData(d, exportFile));
                        }
                    }
                    // An export with no files is not queued.
                    if (export.DeviceList.Count > 0)
                    {
                        m_MultiPlayBackUIData.ExportList.Add(export);
                        if (!m_ThreadExport.IsBusy)
                        {
                            // If another export is running, this one waits in ExportList and is
                            // started by the completion handler.
                            m_ThreadExport.RunWorkerAsync(export);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// [播放所選範圍]
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuitem_playselectrange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                TimelineControl timeline = menuItem.DataContext as TimelineControl;
                if (timeline != null)
                {
                    // An empty or reversed range is ignored.
                    if (timeline.SelectBegin < timeline.SelectEnd)
                    {
                        if (timeline.CurrentDateTime != timeline.SelectBegin)
                        {
                            timeline.CurrentDateTime = timeline.SelectBegin;
                        }

                        foreach (var data in m_ManagerPlayback.Values)
                        {
                            if (data.Timeline == timeline)
                            {
                                // Closing first sends the entry back to Closed, so OpenCGI reopens
                                // it from the range start instead of resuming.
                                ui_ocx.Close(data);

                                OpenCGI(data, timeline.CurrentDateTime);
                            }
                        }

                        // Set after opening; from here the CGI worker loops the entry between
                        // SelectBegin and SelectEnd.
                        timeline.IsPlaySelectRange = true;

                        if (m_ManagerPlayback.Values.Where(x => x.CGIState != PlaybackData.Statess.Closed).Count() > 0)
                        {
                            m_MultiPlayBackUIData.IsStartPlayback = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 選取裝置模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radiobutton_device_Click(object sender, RoutedEventArgs e)
        {
            // Device mode shows the device lists and mode selector and hides the export list;
            // export mode below does the reverse.
            if (radiobuton_export.IsChecked == false)
            {
                listbox_export.Visibility = System.Windows.Visibility.Hidden;
                grid_device.Visibility = System.Windows.Visibility.Visible;
                grid_selectmode.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 輸出檔案模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radiobuton_export_Click(object sender, RoutedEventArgs e)
        {
            if (radiobuton_export.IsChecked == true)
            {
                listbox_export.Visibility = System.Windows.Visibility.Visible;
                grid_device.Visibility = System.Windows.Visibility.Hidden;
                grid_selectmode.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void slider_showduration_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateShowDuration(e.NewValue);
        }

        /// <summary>
        /// Slider values are keys into ShowTimeSpan; a value with no entry changes nothing. The
        /// span is applied to every entry's timeline, and the scale label is set when a label
        /// exists for it.
        /// </summary>
        private void UpdateShowDuration(double data)
        {
            if (m_MultiPlayBackUIData.ShowTimeSpan.ContainsKey(data))
            {
                TimeSpan ts = m_MultiPlayBackUIData.ShowTimeSpan[data];
                foreach (var d in m_ManagerPlayback.Values)
                {
                    d.Timeline.ShowDuration = ts;
                }

                if (m_MultiPlayBackUIData.MilestoneScales.ContainsKey(ts))
                {
                    textblock_milestonebarscale.Text = m_MultiPlayBackUIData.MilestoneScales[ts];
                }
            }
        }

        private void menuitem_showselectrange_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                TimelineControl timeline = menuItem.DataContext as TimelineControl;
                if (timeline != null)
                {
                    timeline.IsShowSelectRange = menuItem.IsChecked;
                }
            }
        }

        /// <summary>
        /// Keeps all timelines at the time of the one that changed, except any timeline being
        /// dragged, so the drag is not overridden.
        /// </summary>
        private void milestonebar_OnCurrentDateTimeChange(object sender)
        {
            //同步時間
            TimelineControl timeline = GetTimelineControl(sender);
            if (timeline != null)
            {
                foreach (PlaybackData playback in m_ManagerPlayback.Values)
                {
                    if (playback.Timeline.IsDrag == false)
                    {
                        playback.Timeline.CurrentDateTime = timeline.CurrentDateTime;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the timeline bound to a milestone bar, or null when the sender is not one.
        /// </summary>
        private TimelineControl GetTimelineControl(object sender)
        {
            TimelineControl ret = null;

            MilestoneBar milestoneBar = sender as MilestoneBar;
            if (milestoneBar != null)
            {
                return ret = milestoneBar.DataContext as TimelineControl;
            }

            return ret;
        }
        #endregion

        #region NVR模式
        /// <summary>
        /// The chosen mode decides, on the next open-playback click, which list the entries are
        /// built from.
        /// </summary>
        private void radiobutton_channel_Click(object sender, RoutedEventArgs e)
        {
            listview_list_nvr.Visibility = System.Windows.Visibility.Hidden;
            listview_list.Visibility = System.Windows.Visibility.Visible;

            m_MultiPlayBackUIData.SelectMode = MultiPlayBackUIData.SelectModes.Channel;
        }

        private void radiobutton_nvr_Click(object sender, RoutedEventArgs e)
        {
            listview_list_nvr.Visibility = System.Windows.Visibility.Visible;
            listview_list.Visibility = System.Windows.Visibility.Hidden;

            m_MultiPlayBackUIData.SelectMode = MultiPlayBackUIData.SelectModes.NVR;
        }
        #endregion

        #endregion
    }
}
