/*
 * Browses and plays back recorded video from one of two back ends, chosen by PlaybackTarget: a
 * MELBETRA storage device reached through MELBETRA.CGI clients and the media player, or a CMS
 * record service reached through PlayBack.QRecordCGI and the media_record player. On first load
 * the device list is filled from the SQLite database or the record service. Picking a device
 * resets the channel pickers and starts background workers that fill calendar blockout days, the
 * day's record ranges and a paged event list; the workers change UI-bound collections only through
 * Dispatcher.Invoke. The play buttons configure one player, and its position and state events move
 * the playback bar, load more ranges and draw the play-state mark. Backups are queued in
 * BackupDatas and drained one at a time by a worker that downloads, can convert to AVI through an
 * external process, and removes each item when done.
 */
using EagleEyesPlayback_Interop;
using SDK = EagleEyesPlayback_Interop.SDK;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Threading;
using MELBETRA.CGI;
using System.Diagnostics;
using Xceed.Wpf.Toolkit;
using System.IO;
using System.Net;
using System.Diagnostics.Contracts;
using System.Xml.Serialization;
using RenreLixElement_Interop;
using QEagleEyesPlayback.UIData;
using QEagleEyesPlayback.Define;
using QEagleEyesPlaybackCommon.UI;
using QEagleEyesPlayback.DB;
using AllinOnePlayBack.UI;
using System.Net.Cache;
using System.Windows.Threading;
namespace QEagleEyesPlayback
{
    /// <summary>
    /// Interaction logic for EagleEyesPlayback.xaml
    /// </summary>
    public partial class EagleEyesPlayback: UserControl
    {
        /// <summary>
        /// Member values start at 1, so default(CMSVersions), which is 0, matches no named member.
        /// </summary>
        public enum CMSVersions
        {
            Lite = 1,
            Plus = 2,
            Pro = 3
        }

        /// <summary>
        /// The switches in this control branch on this value. MELBETRA_Storage is 0, so it is the
        /// target when PlaybackTarget is never set.
        /// </summary>
        public enum PlaybackTargets
        {
            MELBETRA_Storage = 0,
            CMS_Record = 1
        }

        public CMSVersions CMSVersion { get; set; }

        #region Parament

        /// <summary>
        /// Passed unchanged to CQDatabase and to ui_allinone the first time the control loads, so
        /// it has to be set before Loaded fires.
        /// </summary>
        public string SQLiteDB { get; set; }
        /// <summary>
        /// User whose permissions m_DB.GetPermission loads onto each device and sub-channel during
        /// the first load.
        /// </summary>
        public int UserID { get; set; }
        

        


        /// <summary>
        /// View model created in UserControl_Loaded and set as DataContext. It stays null until
        /// then, and that null check is what limits setup to the first Loaded; the workers and
        /// handlers below dereference it without checks.
        /// </summary>
        CQEagleEyesPlaybackUI m_EagleEyesPlaybackUI;
        /// <summary>
        /// Runs GetEventList. It is started by the Next button, the event channel picker and the
        /// event-type radio buttons, each only when IsBusy on the worker is false, so one event
        /// query runs at a time.
        /// </summary>
        BackgroundWorker m_ThreadEventList;
        /// <summary>
        /// Reloads month blockouts and the day's ranges after the calendar channel choice is
        /// confirmed.
        /// </summary>
        BackgroundWorker m_Thread_Calendar;
        BackgroundWorker m_Thread_RecordData;
        /// <summary>
        /// Full refresh for a newly chosen device: blockouts, day ranges, first event batch and the
        /// playback check.
        /// </summary>
        BackgroundWorker m_Thread_NewDevice;
        /// <summary>
        /// Fetches the JPEG snapshot of each playable channel for the calendar picker.
        /// </summary>
        BackgroundWorker m_Thread_GetSnapshot;
        CQDatabase m_DB;
        /// <summary>
        /// Single worker that drains BackupDatas, so queued backups run strictly one after another.
        /// </summary>
        BackgroundWorker m_Thread_Backup;
        /// <summary>
        /// Item the backup worker is processing. avitest_process_OutputDataReceived also writes
        /// converter progress into it, so it must point at the item being converted.
        /// </summary>
        CQBackupData m_CurrentBackupData = null;

        /// <summary>
        /// Two separate CGI clients, each with its own Channels set: the calendar one holds the
        /// channels ticked for the calendar, the event one holds the 1-based channel numbers ticked
        /// for the event list.
        /// </summary>
        MELBETRA.CGI.CGI m_CGI_Calendar = new MELBETRA.CGI.CGI();
        MELBETRA.CGI.CGI m_CGI_EventList = new MELBETRA.CGI.CGI();
        
        /// <summary>
        /// Loads ranges for the playback timeline. It has only a DoWork handler, so finishing it
        /// changes no busy flag.
        /// </summary>
        BackgroundWorker m_Thread_GetRecordData = new BackgroundWorker();
        /// <summary>
        /// Days already requested for the playback timeline in the current playback session, so
        /// RefreshPlaybackTimeline asks for each day once; a new playback clears it.
        /// </summary>
        HashSet<DateTime> m_SearchDates = new HashSet<DateTime>();
        /// <summary>
        /// Folder where snapshots go; SelectPlayback reads it from the database for the chosen
        /// device.
        /// </summary>
        String m_SnapshotFolder = "";
        /// <summary>
        /// Record service client. Its address comes from the database on load and its Key is set to
        /// the chosen device's ID.
        /// </summary>
        PlayBack.QRecordCGI m_RecordCGI = new PlayBack.QRecordCGI();

        /// <summary>
        /// Event list paging: page p shows the items at indexes 20p up to 20p + 19 of EventList;
        /// totalPage is recomputed after each event query.
        /// </summary>
        private int itemPerPage = 20;//20 per page
        /// <summary>
        /// Zero-based current page; GetEventList resets it and totalPage to 0 when it starts with
        /// an empty list.
        /// </summary>
        private int currentPageIndex;
        private int totalPage;
        /// <summary>
        /// Device chosen from the device list. The playback buttons set it before calling
        /// SelectPlayback, and the workers read it without null checks, so no worker may start
        /// before a device is chosen.
        /// </summary>
        QEagleEyesPlayback.Define.CQDeviceData m_CurrentDeviceData;
        /// <summary>
        /// High- and low-resolution video sizes of the playing channel, fetched by GetVideoSize
        /// when MELBETRA playback starts and reused by the resolution radio buttons.
        /// </summary>
        System.Windows.Size m_PlaybackSize_High;
        System.Windows.Size m_Playback_Low;
        /// <summary>
        /// One shared folder dialog; its SelectedPath is the backup destination used by
        /// BuildDownloadNameAVI for every later backup.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog m_FolderSelect = new System.Windows.Forms.FolderBrowserDialog();
        #endregion

        #region Function

        /// <summary>
        /// Creates and wires the background workers. The event, calendar, snapshot and new-device
        /// workers have completion handlers that clear IsBusy; the record-data and backup workers
        /// have none and never touch IsBusy.
        /// </summary>
        public EagleEyesPlayback()
        {
            InitializeComponent();

            m_Thread_NewDevice = new BackgroundWorker();
            m_Thread_NewDevice.DoWork += new DoWorkEventHandler(m_Thread_NewDevice_DoWork);
            m_Thread_NewDevice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_NewDevice_RunWorkerCompleted);

            m_ThreadEventList = new BackgroundWorker();
            m_ThreadEventList.DoWork += new DoWorkEventHandler(m_ThreadEventList_DoWork);
            m_ThreadEventList.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadEventList_RunWorkerCompleted);

            m_Thread_Calendar = new BackgroundWorker();
            m_Thread_Calendar.DoWork += new DoWorkEventHandler(m_Thread_Calendar_DoWork);
            m_Thread_Calendar.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_Calendar_RunWorkerCompleted);

            m_Thread_GetSnapshot = new BackgroundWorker();
            m_Thread_GetSnapshot.DoWork += new DoWorkEventHandler(m_Thread_GetSnapshot_DoWork);
            m_Thread_GetSnapshot.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_GetSnapshot_RunWorkerCompleted);

            m_Thread_GetRecordData.DoWork += new DoWorkEventHandler(m_Thread_GetRecordData_DoWork);

            m_Thread_Backup = new BackgroundWorker();
            m_Thread_Backup.DoWork += new DoWorkEventHandler(m_Thread_Backup_DoWork);
            
        }


        /// <summary>
        /// Loops until BackupDatas is empty. Each pass takes the head item, runs it through the
        /// back end for PlaybackTarget, deletes partial files if it ended cancelled, and removes it
        /// on the UI thread. Items added while this runs are picked up because the count is checked
        /// again after each removal; an item already marked Cancel is removed without any download.
        /// </summary>
        void m_Thread_Backup_DoWork(object sender, DoWorkEventArgs e)
        {
            // Cleared so an item finished by a previous run is not taken again when the queue
            // turns out empty.
            m_CurrentBackupData = null;
            CQEagleEyes_Dwonload download;
            SDK.OpenData opendata;
            PlayBack.QRecordCGI cgi;
            List<QRecordService.Define.RecordData> records;
            do
            {
                // Always the head: it is removed at the end of the pass, so the next pass reaches
                // the following item.
                if (m_EagleEyesPlaybackUI.BackupDatas.Count > 0)
                {
                    m_CurrentBackupData = m_EagleEyesPlaybackUI.BackupDatas.First();
                }

                if (m_CurrentBackupData != null)
                {
                    if (m_CurrentBackupData.State != CQBackupData.States.Cancel)
                    {
                        switch (PlaybackTarget)
                        {
                            case PlaybackTargets.MELBETRA_Storage:
                                download = new CQEagleEyes_Dwonload();
                                opendata = new SDK.OpenData();
                                opendata.account = m_CurrentBackupData.Account;
                                opendata.password = m_CurrentBackupData.Password;
                                opendata.ip = m_CurrentBackupData.IP;
                                opendata.port = m_CurrentBackupData.Port;
                                opendata.channel = m_CurrentBackupData.Channel;
                                opendata.begin_time = new SDK.SYSTEMTIME(m_CurrentBackupData.Begin, true);
                                opendata.end_time = new SDK.SYSTEMTIME(m_CurrentBackupData.End, true);
                                opendata.download_avc = m_CurrentBackupData.SaveFile_AVC;
                                opendata.width = (int)m_CurrentBackupData.BackupSize.Width;
                                opendata.heigh = (int)m_CurrentBackupData.BackupSize.Height;
                                // Open starts the download. A false return marks the item Fail,
                                // which skips the progress loop and the conversion below.
                                if (!download.Open(opendata))
                                {
                                    m_CurrentBackupData.State = CQBackupData.States.Fail;
                                }
                                else
                                {
                                    m_CurrentBackupData.State = CQBackupData.States.Backup;
                                }

                                // Polls once a second. The loop ends when the download reports 100
                                // or the state leaves Backup, for example when the backup list's
                                // cancel button sets Cancel.
                                while (m_CurrentBackupData.State == CQBackupData.States.Backup && download.Progress < 100)
                                {
                                    // With AVI conversion the download fills only the first half
                                    // of the bar: download progress 60 shows as 30, and the
                                    // converter's output later maps onto 50 to 100.
                                    if (m_CurrentBackupData.IsToAVI)
                                    {
                                        m_CurrentBackupData.Progress = download.Progress / 2;
                                    }
                                    else
                                    {
                                        m_CurrentBackupData.Progress = download.Progress;
                                    }

                                    System.Threading.Thread.Sleep(1000);
                                }
                                // Reached on every exit from the loop, including Fail and Cancel.
                                download.Close();

                                // Conversion reads the AVC files written above, so it must run
                                // after download.Close(). The AVC source is deleted only after
                                // TransformAVI returns. A cancelled or failed download is not converted.
                                if (m_CurrentBackupData.IsToAVI && m_CurrentBackupData.State == CQBackupData.States.Backup)
                                {
                                    TransformAVI(m_CurrentBackupData);
                                    CQEagleEyes_Dwonload.DeleteAVCFile(opendata.download_avc);
                                }
                                // Only a download that ran to the end is marked Compelete. A cancelled
                                // item keeps Cancel for the cleanup below, a failed one keeps Fail.
                                if (m_CurrentBackupData.State == CQBackupData.States.Backup)
                                    m_CurrentBackupData.State = CQBackupData.States.Compelete;
                                break;

                            // The CMS back end downloads one range straight to the AVI file.
                            // Progress arrives through cgi_OnDownloadProcess, which receives the
                            // backup item as its state object.
                            case PlaybackTargets.CMS_Record:
                                cgi = new PlayBack.QRecordCGI();
                                cgi.OnDownloadProcess += cgi_OnDownloadProcess;
                                cgi.Account = m_CurrentBackupData.Account;
                                cgi.Password = m_CurrentBackupData.Password;
                                cgi.IP = m_CurrentBackupData.IP;
                                cgi.Port = m_CurrentBackupData.Port;
                                cgi.Key = m_CurrentBackupData.Channel;
                                records = new List<QRecordService.Define.RecordData>();
                                {
                                    QRecordService.Define.RecordData record = new QRecordService.Define.RecordData();
                                    record.Begin = m_CurrentBackupData.Begin;
                                    record.End = m_CurrentBackupData.End;
                                    records.Add(record);
                                }
                                cgi.DownloadDelegate(records, m_CurrentBackupData.SaveFile_AVI, m_CurrentBackupData);

                                // Waits, one second per check, while the item is in Backup and
                                // Progress is below 100.
                                while (m_CurrentBackupData.State == CQBackupData.States.Backup &&
                                        m_CurrentBackupData.Progress < 100)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }
                                cgi.GetType();

                                break;
                        }
                        // A cancelled item loses its partial .idx, .grp and .avc files. A failed
                        // delete is only traced, and the item is still removed below.
                        if (m_CurrentBackupData.State == CQBackupData.States.Cancel)
                        {
                            try
                            {
                                if (File.Exists(m_CurrentBackupData.SaveFile_IDX)) File.Delete(m_CurrentBackupData.SaveFile_IDX);
                                if (File.Exists(m_CurrentBackupData.SaveFile_GRP)) File.Delete(m_CurrentBackupData.SaveFile_GRP);
                                if (File.Exists(m_CurrentBackupData.SaveFile_AVC)) File.Delete(m_CurrentBackupData.SaveFile_AVC);

                            }
                            catch (Exception E)
                            {
                                Trace.WriteLine(E.Message);
                                Trace.WriteLine(E.StackTrace);
                            }
                        }
                    }
                    // BackupDatas is bound to the UI, so removal goes through the dispatcher. It
                    // runs for completed, failed and cancelled items alike, so each item is
                    // handled once.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        m_EagleEyesPlaybackUI.BackupDatas.Remove(m_CurrentBackupData);
                    }));
                }

            }
            while (m_EagleEyesPlaybackUI.BackupDatas.Count != 0);
        }



        /// <summary>
        /// Converts a downloaded item to AVI by running an external converter from the application
        /// folder and blocking the backup worker until it exits or is killed. With device-name or
        /// custom OSD text it writes a line-based job file for AVITest_OSD.exe; otherwise it
        /// serializes a CQAVITestODS job listing the .avc files for AVITest.exe. The job file is
        /// the only argument and is written to a relative path, so it lands in the current working
        /// directory.
        /// </summary>
        public void TransformAVI(Define.CQBackupData data)
        {
            // The single | evaluates both checks; either non-empty OSD string selects the OSD
            // converter.
            if (!String.IsNullOrEmpty(data.OSD_Custom) |
                        !String.IsNullOrEmpty(data.OSD_DeivceName))
            {
                // Job lines in order: source .avc, intermediate OSD AVI, final AVI, the value -1,
                // then one line per OSD text with a number after the text.
                string file = "BackupTr_OSD.txt";
                // Overwritten on each run and written in the system ANSI code page given by
                // Encoding.Default.
                using (StreamWriter writer = new StreamWriter(file, false, Encoding.Default))
                {
                    writer.WriteLine(data.SaveFile_AVC);
                    writer.WriteLine(data.SaveFile_AVI_OSDTemp);
                    writer.WriteLine(data.SaveFile_AVI);
                    writer.WriteLine("-1");
                    if (!String.IsNullOrEmpty(data.OSD_DeivceName))
                    {
                        writer.WriteLine(String.Format("{0} 2", data.OSD_DeivceName));
                    }
                    if (!String.IsNullOrEmpty(data.OSD_Custom))
                    {
                        writer.WriteLine(String.Format("{0} 6", data.OSD_Custom));
                    }
                }

                Process avitest_process = new Process();
                ProcessStartInfo sinfo = new ProcessStartInfo(
                        AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "AVITest_OSD.exe");
                sinfo.CreateNoWindow = true;
                sinfo.RedirectStandardOutput = true;
                sinfo.UseShellExecute = false;
                sinfo.Arguments = file;
                // Each output line goes to avitest_process_OutputDataReceived, which turns
                // progress= values into backup progress.
                avitest_process.OutputDataReceived += avitest_process_OutputDataReceived;
                avitest_process.StartInfo = sinfo;
                avitest_process.Start();
                avitest_process.BeginOutputReadLine();

                // WaitForExit takes milliseconds, so the OSD converter gets about 33 minutes
                // before it is killed.
                if (!avitest_process.WaitForExit(2000000))
                {
                    avitest_process.Kill();
                }

            }
            else
            {
                String file = "BackupTr.txt";
                FileInfo avc_fi = new FileInfo(data.SaveFile_AVC);
                // Matches every .avc whose name starts with the download's base name. Example:
                // SaveFile_AVC cam-a.avc gives the pattern cam-a*.avc, which also matches
                // cam-a_1.avc in the same folder.
                String search_str = String.Format("{0}*.avc", avc_fi.Name.Replace(avc_fi.Extension, ""));
                string[] avcs = Directory.GetFiles(avc_fi.DirectoryName,search_str);
                AVC2AVI_Interop.CQAVITestODS tr_ods = new AVC2AVI_Interop.CQAVITestODS();
                foreach (string avc in avcs )
                {
                    tr_ods.AVCs.Add(avc);
                }
                tr_ods.OutputAVI = data.SaveFile_AVI;


                // The job is XML despite the .txt name; FileMode.Create truncates a previous job
                // file.
                XmlSerializer xs = new XmlSerializer(tr_ods.GetType());
                using (FileStream stream = new FileStream(file, FileMode.Create))
                {
                    xs.Serialize(stream, tr_ods);
                }



                Process avitest_process = new Process();
                ProcessStartInfo sinfo = new ProcessStartInfo(
                        AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "AVITest.exe");
                sinfo.CreateNoWindow = true;
                sinfo.RedirectStandardOutput = true;
                sinfo.UseShellExecute = false;
                sinfo.Arguments = file;
                avitest_process.OutputDataReceived += avitest_process_OutputDataReceived;
                avitest_process.StartInfo = sinfo;
                avitest_process.Start();
                avitest_process.BeginOutputReadLine();

                // This converter gets 20 seconds before it is killed, far less than the OSD
                // converter.
                if (!avitest_process.WaitForExit(20000))
                {
                    avitest_process.Kill();
                }
            }
                       
        }

        /// <summary>
        /// Progress callback for CMS downloads: writes bytes done as a percentage onto the backup
        /// item passed as state. The multiplication happens in long before the cast, so large files
        /// do not overflow; example: value 512 of size 2048 gives 51200 / 2048 = 25. Items that are
        /// not CQBackupData are ignored, and the return value is true in every case.
        /// </summary>
        bool cgi_OnDownloadProcess(long value, long size, object data)
        {
            Define.CQBackupData backupdata = data as Define.CQBackupData;
            if (backupdata != null)
            {
                backupdata.Progress = (int)(value * 100 / size);
            }
            return true;
        }

        /// <summary>
        /// Merges one day's ranges into RecordDatas_Playback[0], the single range list of the
        /// playback timeline. MELBETRA ranges come from IsDataForMin for the calendar CGI's
        /// channels; CMS ranges come from the day search, kept only for the current device.
        /// Existing ranges are kept, the new ones appended, and the whole list sorted by Begin
        /// before it replaces the collection's contents on the UI thread. A non-DateTime argument
        /// does nothing.
        /// </summary>
        void m_Thread_GetRecordData_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is DateTime)
            {
                var date = (DateTime)e.Argument;
                // Creates the inner list on the UI thread so index 0 exists for the merge below.
                if (m_EagleEyesPlaybackUI.RecordDatas_Playback.Count == 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        m_EagleEyesPlaybackUI.RecordDatas_Playback.Add(new ObservableCollection<CQTimeRangeData>());
                    }));

                }
                List<CGI.CQRecordRange>  ranges = null;
                switch (PlaybackTarget)
                { 
                    case PlaybackTargets.MELBETRA_Storage:
                        m_CGI_Calendar.IsDataForMin(date.Date, out ranges);
                        break;
                    case PlaybackTargets.CMS_Record:
                        QRecordService.Define.CQSearchRecordResult results;
                        m_RecordCGI.SearchRecordByDay(date.Date, out results);

                        // Only the entry whose ID equals the current device contributes; with no
                        // match, ranges stays null and the timeline is left as it was.
                        for (int cam_i = 0; cam_i < results.Datas.Count; cam_i++)
                        {
                            if ( results.Datas[cam_i].ID == m_CurrentDeviceData.DeviceID)
                            {
                                ranges = new List<CGI.CQRecordRange>();

                                for (int record_i = 0; record_i < results.Datas[cam_i].Records.Count; record_i++)
                                {
                                    var record = new CGI.CQRecordRange();
                                    record.Begin = results.Datas[cam_i].Records[record_i].Begin;
                                    record.End = results.Datas[cam_i].Records[record_i].End;
                                    ranges.Add(record);
                                }
                            }
                        }
                        
                        break;
                }

                // Null when the back end gave nothing for the day, in which case the timeline is
                // untouched.
                if (ranges != null)
                {
                    // Copied to a List first. The sorted query below is lazy and is only
                    // enumerated inside the dispatcher call after Clear, but it reads this copy,
                    // so clearing the collection does not empty it.
                    var datas =  m_EagleEyesPlaybackUI.RecordDatas_Playback[0].ToList();
                    foreach (var range in ranges)
                    {
                        datas.Add(new CQTimeRangeData(range.Begin, range.End));
                    }

                    var times = from x in datas
                                orderby x.Begin
                                select x;


                    this.Dispatcher.Invoke(new Action(() =>
                    {

                        m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Clear();
                        foreach (var time in times)
                        {
                            m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Add(time);
                        }
                    }));

                }

            }
        }

        void m_Thread_NewDevice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        /// <summary>
        /// Full refresh after a device is picked, in order: blockouts for the current month, ranges
        /// for the calendar's selected day, the first event batch, then whether playback is
        /// possible at the cursor. The calendar date is read through the dispatcher because WPF
        /// controls belong to the UI thread.
        /// </summary>
        void m_Thread_NewDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            // The month for blockouts comes from the clock, while the day for ranges comes from
            // the calendar.
            GetRecordDataByMonth(DateTime.Now);
            DateTime now = DateTime.Now;
            this.Dispatcher.Invoke(new Action(() =>
            {
                now = ui_calendar.CurrentDate;
            }));
            GetRecordDataByDate(now.Date);
            GetEventList();

            m_EagleEyesPlaybackUI.IsCanPlayback_Calendar = CheckCanPlayback(m_EagleEyesPlaybackUI.RecordDatas);
        }

        /// <summary>
        /// Sends the snapshot request of each channel of the calendar's channel picker, which shows the JPEG that
        /// answers it. A channel that does not answer keeps no picture.
        /// </summary>
        void m_Thread_GetSnapshot_DoWork(object sender, DoWorkEventArgs e)
        {
            // The argument is a copy of Calendar_SelectChannels made by SelectPlayback, so the
            // bound collection can change while this runs.
            foreach (var channel in (List<Define.CQCHSelectData_Calendar>)e.Argument)
            {
                try
                {
                    // GetResponse blocks, bounded by the 3000 ms timeouts set in SelectPlayback. A
                    // channel whose request could not be created has a null request, and the
                    // exception that follows is caught below like any other failure.
                    using (WebResponse response = channel.HttpRequest_GetSnapshot.GetResponse())
                    {
                        MemoryStream jpeg = new MemoryStream();
                        response.GetResponseStream().CopyTo(jpeg);
                        // Rewound so BitmapImage decodes from the first byte.
                        jpeg.Position = 0;
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.StreamSource = jpeg;
                        image.EndInit();
                        // Frozen so the image created on this worker thread can be used by the UI
                        // thread that displays it.
                        image.Freeze();
                        channel.Snapshot = image;
                    }
                }
                catch (Exception E)
                {
                    Trace.WriteLine(E.Message);
                }
            }
        }

        void m_Thread_GetSnapshot_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        void m_Thread_Calendar_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        /// <summary>
        /// Same refresh as for a new device minus the event list, run after the calendar channel
        /// choice changes and the blockouts were cleared.
        /// </summary>
        void m_Thread_Calendar_DoWork(object sender, DoWorkEventArgs e)
        {

            GetRecordDataByMonth(DateTime.Now);

            DateTime now = DateTime.Now;
            this.Dispatcher.Invoke(new Action(() =>
            {
                now = ui_calendar.CurrentDate;
            }));
            GetRecordDataByDate(now.Date);

            m_EagleEyesPlaybackUI.IsCanPlayback_Calendar = CheckCanPlayback(m_EagleEyesPlaybackUI.RecordDatas);
        }

        /// <summary>
        /// Adds the days that have recordings as calendar blockouts. For MELBETRA, days come per
        /// month for the given date. For CMS, only the first camera's date list is taken, because
        /// the loop breaks after one pass.
        /// </summary>
        void GetRecordDataByMonth(DateTime date)
        {
            
            List<DateTime> days = null;
            switch( PlaybackTarget )
            {
                case PlaybackTargets.MELBETRA_Storage:
                    // Fills days with the recorded days for the channels in
                    // m_CGI_Calendar.Channels.
                    m_CGI_Calendar.IsDataForDay(date, out days);
                    break;
                case PlaybackTargets.CMS_Record:
                    QRecordService.Define.CQSearchOldDateResult results;
                    // SearchOldDate takes neither device nor date, so its result is not narrowed
                    // to the current device.
                    m_RecordCGI.SearchOldDate(out results);

                    for (int cam_i = 0; cam_i < results.Datas.Count; cam_i++)
                    {
                        days = new List<DateTime>();
                        days.AddRange(results.Datas[cam_i].RecordDates);
                        break;
                    }
                    break;
            }

            if (days != null)
            {
                // Blockouts belongs to the calendar control, so the days are added on the UI
                // thread.
                this.Dispatcher.Invoke(new Action(() =>
               {
                   foreach (var day in days)
                   {
                       ui_calendar.Blockouts.Add(day);
                   }
               }));
            }
        }

        void m_ThreadEventList_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        void m_ThreadEventList_DoWork(object sender, DoWorkEventArgs e)
        {
            GetEventList();
        }


        /// <summary>
        /// Fetches the next batch of events older than the ones EventList already holds and appends
        /// it, so repeated calls page backward in time. The search starts one second before the
        /// oldest listed event, or at the current time when the list is empty, which also resets
        /// paging. Example: an oldest event at 10:00:00 gives a search time of 09:59:59, so that
        /// event is not fetched again. After appending on the UI thread it recomputes totalPage and
        /// the Previous and Next flags.
        /// </summary>
        void GetEventList()
        {
            DateTime serachDataTime = DateTime.Now;
            List<Define.CQEventListData> str_events = new List<Define.CQEventListData>();
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:

                    if (m_EagleEyesPlaybackUI.EventList.Count > 0)
                    {
                        // The minimum of Time minus one second equals the oldest event time minus
                        // one second.
                        serachDataTime = m_EagleEyesPlaybackUI.EventList.Min(x => x.Time.AddSeconds(-1));
                    }
                    else
                    {
                        currentPageIndex = 0;
                        totalPage = 0;
                    }


                    string plugin = "";
                    // QueryList_First starts the query; QueryList_Backward continues while each
                    // call returns QUERY_SUCCESS, and the loop stops once more than 50 events are
                    // collected.
                    var result = m_CGI_EventList.QueryList_First(ref str_events, ref plugin, serachDataTime, true);
                    while (result == MELBETRA.CGI.CGI.Enum_QueryResult.QUERY_SUCCESS)
                    {
                        result = m_CGI_EventList.QueryList_Backward(ref str_events, plugin, serachDataTime, true);
                        if (str_events.Count > 50) break;

                    }
                    break;

                case PlaybackTargets.CMS_Record:
                    if (m_EagleEyesPlaybackUI.EventList.Count > 0)
                    {
                        serachDataTime = m_EagleEyesPlaybackUI.EventList.Min(x => x.Time.AddSeconds(-1));
                    }
                    else
                    {
                        currentPageIndex = 0;
                        totalPage = 0;
                    }

                    QRecordService.Define.CQSearchEventResult results;

                    // Results are grouped per camera; the loop keeps only the events of the
                    // current device, each carrying that device's permissions.
                    m_RecordCGI.SearchEvent(serachDataTime,120, out results);

                    for (int cam_i = 0; cam_i < results.Datas.Count; cam_i++)
                    {
                        if (results.Datas[cam_i].ID == m_CurrentDeviceData.DeviceID)
                        {
                            for (int event_i = 0; event_i < results.Datas[cam_i].Events.Count; event_i++)
                            {
                                Define.CQEventListData data = new Define.CQEventListData();
                                data.Time = results.Datas[cam_i].Events[event_i].Time;
                                data.Name = results.Datas[cam_i].Events[event_i].Name;
                                data.CanBackup = m_CurrentDeviceData.CanBackup;
                                data.CanPlayBack = m_CurrentDeviceData.CanPlayBack;
                                // Insert(0) reverses the service's order and the Reverse below
                                // restores it, so the events end in the order the service returned
                                // them.
                                str_events.Insert(0, data);

                            }
                        }
                    }
                    str_events.Reverse();


                    Thread.Sleep(500);
                    break;
            }


            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {

                    // CMS events already carry the device's permissions set above, so only
                    // MELBETRA events are adjusted here before being appended.
                    for (int i = 0; i < str_events.Count; i++)
                    {
                        switch( PlaybackTarget )
                        { 
                            case PlaybackTargets.MELBETRA_Storage:
                                // MELBETRA events with channel 0 or less inherit the device's
                                // permissions. Other events use Subs[channel - 1], so channel
                                // numbers are 1-based here.
                                if (str_events[i].Channel <= 0)
                                {
                                    str_events[i].CanBackup = m_CurrentDeviceData.CanBackup;
                                    str_events[i].CanPlayBack = m_CurrentDeviceData.CanPlayBack;
                                }

                                else
                                {
                                    str_events[i].CanBackup = m_CurrentDeviceData.Subs[str_events[i].Channel - 1].CanBackup;
                                    str_events[i].CanPlayBack = m_CurrentDeviceData.Subs[str_events[i].Channel - 1].CanPlayBack;
                                }
                                break;
                        }

                        m_EagleEyesPlaybackUI.EventList.Add(str_events[i]);
                    }

                }));
            }
            catch (System.Exception E)
            {
                Trace.WriteLine(E.Message);
                Trace.WriteLine(E.StackTrace);
            }
            // Ceiling division: 45 events give 45 / 20 = 2 full pages plus 1 for the remainder of
            // 5, so 3 pages.
            totalPage = m_EagleEyesPlaybackUI.EventList.Count / itemPerPage;
            if (m_EagleEyesPlaybackUI.EventList.Count % itemPerPage != 0)//Calculate the number of pages
            { totalPage++; }

            // Runs on the calling thread, which is the worker thread for the event worker; it only
            // sets view-model flags.
            CheckEventListIsEnable_PreviousNex();


        }

        /// <summary>
        /// Must be set before the control loads: UserControl_Loaded chooses the visible player and
        /// the device source from it only once.
        /// </summary>
        public PlaybackTargets PlaybackTarget
        {
            get;
            set;
        }

        /// <summary>
        /// Runs setup only on the first Loaded, since Loaded can fire again when the control
        /// re-enters a visual tree. It opens the database, creates the view model, shows the player
        /// for the target and fills Devices: for MELBETRA from the database with per-channel
        /// permissions, for CMS from the record service's device list. Finally it installs the
        /// paging filter on the event list view.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_EagleEyesPlaybackUI == null)
            {
                m_DB = new CQDatabase(this.SQLiteDB);
                ui_allinone.SQLiteDB = this.SQLiteDB;

                this.DataContext = m_EagleEyesPlaybackUI = new CQEagleEyesPlaybackUI();

                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        media.Visibility = Visibility.Visible;
                        media_record.Visibility = Visibility.Collapsed;
                        
                        List<QEagleEyesPlayback.Define.CQDeviceData> melbetra_devices;
                        m_DB.GetDevice(out melbetra_devices);

                        // Only recorder-type devices are listed for MELBETRA storage. Standalone
                        // cameras and devices without storage are dropped.
                        melbetra_devices.RemoveAll(x => x.StroageType == Define.CQDeviceData.StroageTypes.Camera || 
                                                        x.StroageType == Define.CQDeviceData.StroageTypes.None);

      
                        for (int i = 0; i < melbetra_devices.Count; i++)
                        {
                            // Permissions are loaded for the device and for each sub-channel with
                            // the same UserID.
                            m_DB.GetPermission(melbetra_devices[i], 0, UserID);

                            for (int k = 0; k < melbetra_devices[i].Subs.Count; k++)
                            {                               
                                m_DB.GetPermission(melbetra_devices[i].Subs[k],0,UserID);
                            }
                            melbetra_devices[i].CanAllinOne = true;
                            // The device's own flags are then replaced by whether any sub-channel
                            // allows the action. Example: sub-channel playback flags false, true,
                            // false give CanPlayBack true; a device with no sub-channels gets
                            // false for both.
                            melbetra_devices[i].CanBackup = melbetra_devices[i].Subs.Any(x => x.CanBackup);
                            melbetra_devices[i].CanPlayBack = melbetra_devices[i].Subs.Any(x => x.CanPlayBack);
                            m_EagleEyesPlaybackUI.Devices.Add(melbetra_devices[i]);
                        }
                        break;
                    case PlaybackTargets.CMS_Record:
                        stackpanel_calendar_resolution.Visibility = System.Windows.Visibility.Collapsed;//hide highres
                        grid_backup_option.Visibility = System.Windows.Visibility.Collapsed;// hide format
                        button_calendar_selectchs.Visibility = System.Windows.Visibility.Hidden;
                        button_eventlist_selectch.Visibility = System.Windows.Visibility.Hidden;
                        media.Visibility = Visibility.Collapsed;
                        media_record.Visibility = Visibility.Visible;
                        media_record.TempFileFloder = "C:\\123\\";
                        {
                            string ip;
                            int port;
                            // The record service's address comes from the database; the same IP
                            // and port feed both the media_record player and m_RecordCGI.
                            m_DB.GetPlaybackAddress(out ip, out port);
                            media_record.IP = ip;
                            media_record.Port = port;
                            m_RecordCGI.Account = m_RecordCGI.Password = "admin";
                            
                            m_RecordCGI.IP = ip;
                            m_RecordCGI.Port = port;
                        }

                        List<QRecordService.Define.CQRecordDevice> record_cameras;
                        m_RecordCGI.GetDeviceList(out record_cameras);

                        // Each record camera becomes a Camera-type device; no sub-channels are
                        // added here, so CheckCanPlayback and SelectPlayback fall back to the
                        // device's own flags for it.
                        for (int i = 0; i < record_cameras.Count; i++)
                        {
                            var device = new Define.CQDeviceData();
                            device.IP = record_cameras[i].IP;
                            device.Port = record_cameras[i].Port;
                            device.Account = record_cameras[i].Account;
                            device.Password = record_cameras[i].Password;
                            device.StroageType = Define.CQDeviceData.StroageTypes.Camera;
                            device.DeviceID = record_cameras[i].ID;
                            // The first stream's ID becomes the device channel, so each listed
                            // camera needs at least one stream.
                            device.Channel = record_cameras[i].Streams[0].ID; 
                            device.Name = record_cameras[i].Name;
                            m_DB.GetPermission(device,0,UserID);
                            m_EagleEyesPlaybackUI.Devices.Add(device);
                        }


                        break;
                }                
                // The predicate is evaluated per item whenever the view refreshes, which is how
                // page changes take effect.
                m_EagleEyesPlaybackUI.EventList_View.Filter = new Predicate<object>(CustomerFilter);
            }
        }

        /// <summary>
        /// Page filter implementation
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CustomerFilter(object item)
        {
            bool ret = true;
            // The item's position in EventList decides its page. Example: on the second page,
            // currentPageIndex 1, indexes 20 to 39 pass. IndexOf gives -1 for an item not in the
            // list, which is never inside a page.
            int index = m_EagleEyesPlaybackUI.EventList.IndexOf((Define.CQEventListData)item);
            if (index >= itemPerPage * currentPageIndex && index < itemPerPage * (currentPageIndex + 1))
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        private void radiobutton_list_Click(object sender, RoutedEventArgs e)
        {
            ui_eagleeyes.ShowDuration = TimeSpan.FromMinutes(1);
            ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.List;
        }

        /// <summary>
        /// Runs on the UI thread, so the back-end calls it makes here block the UI. It loads
        /// blockouts when none fall in the new month, reloads the day's ranges and rechecks whether
        /// playback is possible at the new cursor.
        /// </summary>
        private void ui_calendar_OnCurrentDateChange(object sender, RoutedEventArgs e)
        {
            bool bolRefreshCalendarBlockDates = !ui_calendar.Blockouts.Any(x => x.Month == ui_calendar.CurrentDate.Month);
            if (bolRefreshCalendarBlockDates)
            {
                GetRecordDataByMonth(ui_calendar.CurrentDate);
            }
            // Cleared first because GetRecordDataByDate skips the query when any range in the list
            // already begins on that date.
            m_EagleEyesPlaybackUI.RecordDatas[0].Clear();
            GetRecordDataByDate(ui_calendar.CurrentDate);


            m_EagleEyesPlaybackUI.IsCanPlayback_Calendar = CheckCanPlayback(m_EagleEyesPlaybackUI.RecordDatas);
        }


        /// <summary>
        /// Loads the day's ranges into RecordDatas[0] unless a range there already begins on that
        /// date, then sets the time window: with ranges, from the earliest begin to the latest end;
        /// with none, both ends at midnight of the date. Example: ranges 08:00 to 09:00 and 13:30
        /// to 14:00 give a window of 08:00 to 14:00. In every case CurrentDateTime moves to
        /// MinDateTime, so the cursor starts at the first recording. It is called from workers and
        /// from the UI thread, so collection changes go through the dispatcher.
        /// </summary>
        void GetRecordDataByDate(DateTime date)
        {

            // Makes sure index 0 exists before the lookup below.
            if (m_EagleEyesPlaybackUI.RecordDatas.Count == 0)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    m_EagleEyesPlaybackUI.RecordDatas.Add(new ObservableCollection<CQTimeRangeData>());
                }));
            }
            // Compared against Begin.Date, so a date with a time-of-day part never matches and the
            // query always runs.
            if (!m_EagleEyesPlaybackUI.RecordDatas[0].Any(x => x.Begin.Date == date))
            {
                List<MELBETRA.CGI.CGI.CQRecordRange> ranges = new List<CGI.CQRecordRange>() ;

                switch (PlaybackTarget)
                { 
                    case PlaybackTargets.MELBETRA_Storage:
                        m_CGI_Calendar.IsDataForMin(date, out ranges);
                        break;
                    case PlaybackTargets.CMS_Record:
                        QRecordService.Define.CQSearchRecordResult results;
                        m_RecordCGI.SearchRecordByDay(date, out results); 
    
                        for (int cam_i = 0; cam_i < results.Datas.Count; cam_i++)
                        {
                            if ( results.Datas[cam_i].ID == m_CurrentDeviceData.DeviceID)
                            {
                                for (int record_i = 0; record_i < results.Datas[cam_i].Records.Count; record_i++)
                                {
                                    var record = new CGI.CQRecordRange();
                                    record.Begin = results.Datas[cam_i].Records[record_i].Begin;
                                    record.End = results.Datas[cam_i].Records[record_i].End;
                                    ranges.Add(record);
                                }
                            }
                        }
                        
                        break;
                }

                // The ranges are appended to whatever the list already holds.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var range in ranges)
                    {
                        m_EagleEyesPlaybackUI.RecordDatas[0].Add(new CQTimeRangeData(range.Begin, range.End));

                    }
                }));


                // Uses the fetched ranges only, not ranges that were already in the list.
                if (ranges.Count > 0)
                {
                    m_EagleEyesPlaybackUI.MinDateTime = ranges.Min(x => x.Begin);
                    m_EagleEyesPlaybackUI.MaxDateTime = ranges.Max(x => x.End);

                }
                else
                {
                    m_EagleEyesPlaybackUI.MinDateTime = date.Date;
                    m_EagleEyesPlaybackUI.MaxDateTime = date.Date;
                }
            }


            // Runs even when the query was skipped, moving the cursor back to the existing window
            // start.
            m_EagleEyesPlaybackUI.CurrentDateTime = m_EagleEyesPlaybackUI.MinDateTime;
        }

        private void radiobutton_timescalemode_hour_Click(object sender, RoutedEventArgs e)
        {
            ui_eagleeyes.ShowDuration = TimeSpan.FromHours(10);
            ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Hours;
        }


        private void radiobutton_timescalemode_min_Click(object sender, RoutedEventArgs e)
        {
            ui_eagleeyes.ShowDuration = TimeSpan.FromMinutes(37);
            ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Min;
        }

        /// <summary>
        /// Moves forward one page if one exists. Once on the last page it starts another event
        /// query that appends older events. Example: 45 events make 3 pages; Next from page index 1
        /// goes to index 2, the last, and fetches more.
        /// </summary>
        private void button_eventlist_next_Click(object sender, RoutedEventArgs e)
        {
            if (currentPageIndex < totalPage - 1)
            {
                currentPageIndex++;
                m_EagleEyesPlaybackUI.EventList_View.Refresh();
            }

            CheckEventListIsEnable_PreviousNex();


            //Add new data
            if (currentPageIndex >= totalPage - 1 && !m_ThreadEventList.IsBusy)
            {
                // The new batch recomputes totalPage, so Next becomes available again when more
                // events arrive.
                m_ThreadEventList.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }

        }

        /// <summary>
        /// Next is enabled only below the last page and Previous only above the first. With
        /// totalPage 0, 0 &lt; -1 is false, so both are off.
        /// </summary>
        void CheckEventListIsEnable_PreviousNex()
        {

            if (currentPageIndex < totalPage - 1)
            {
                m_EagleEyesPlaybackUI.IsEventListNext = true;

            }
            else
            {
                m_EagleEyesPlaybackUI.IsEventListNext = false;
            }

            if (currentPageIndex > 0)
            {
                m_EagleEyesPlaybackUI.IsEventListPrevious = true;
            }
            else
            {
                m_EagleEyesPlaybackUI.IsEventListPrevious = false;
            }
        }


        /// <summary>
        /// Earlier pages are already in EventList, so going back refreshes the view without any
        /// query.
        /// </summary>
        private void button_eventlist_pre_Click(object sender, RoutedEventArgs e)
        {
            if (currentPageIndex > 0)
            {
                currentPageIndex--;
                m_EagleEyesPlaybackUI.EventList_View.Refresh();
            }

            CheckEventListIsEnable_PreviousNex();
        }


        /// <summary>
        /// Ticks each picker entry whose channel number is in the event CGI's channel set; entry i
        /// stands for channel i + 1.
        /// </summary>
        private void button_eventlist_selectch_Click(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < m_EagleEyesPlaybackUI.EventList_SelectChannels.Count; i++)
            {
                m_EagleEyesPlaybackUI.EventList_SelectChannels[i].IsSelected = m_CGI_EventList.Channels.Contains(i + 1);
            }
            childwindow_eventlist_chs.Show();
        }

        private void button_selectchs_cancel_Click(object sender, RoutedEventArgs e)
        {
            childwindow_eventlist_chs.Close();
        }

        /// <summary>
        /// Rebuilds the event channel set from the ticked entries, entry i becoming channel i + 1,
        /// then clears the list so GetEventList starts again from the current time. With nothing
        /// ticked the set is kept and a message is shown.
        /// </summary>
        private void button_selectchs_ok_Click(object sender, RoutedEventArgs e)
        {
            if (m_EagleEyesPlaybackUI.EventList_SelectChannels.Any(x => x.IsSelected))
            {
                m_CGI_EventList.Channels.Clear();
                childwindow_eventlist_chs.Close();
                for (int i = 0; i < m_EagleEyesPlaybackUI.EventList_SelectChannels.Count; i++)
                {
                    if (m_EagleEyesPlaybackUI.EventList_SelectChannels[i].IsSelected)
                    {
                        m_CGI_EventList.Channels.Add(i + 1);
                    }
                }

                m_EagleEyesPlaybackUI.EventList.Clear();
                if (!m_ThreadEventList.IsBusy)
                {
                    m_ThreadEventList.RunWorkerAsync();
                    m_EagleEyesPlaybackUI.IsBusy = true;
                }

            }
            else
            {
                System.Windows.MessageBox.Show("You need to select 1 CH at least");
            }
        }

        /// <summary>
        /// Takes the device from the clicked row, resets channel state through SelectPlayback, runs
        /// the full refresh worker and opens the event list panel.
        /// </summary>
        private void button_playback_list_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            m_CurrentDeviceData = btn.DataContext as Define.CQDeviceData;
            SelectPlayback(m_CurrentDeviceData);
            if (!m_Thread_NewDevice.IsBusy)
            {
                m_Thread_NewDevice.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }

            grid_eventlist_search.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Like the list button, but first makes sure RecordDatas holds one empty inner list so the
        /// refresh starts with no ranges, and it opens the calendar panel.
        /// </summary>
        private void button_playback_calendar_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (m_EagleEyesPlaybackUI.RecordDatas.Count == 0)
            {
                m_EagleEyesPlaybackUI.RecordDatas.Add(new ObservableCollection<CQTimeRangeData>());
            }
            else
            {
                m_EagleEyesPlaybackUI.RecordDatas[0].Clear();
            }

            m_CurrentDeviceData = btn.DataContext as Define.CQDeviceData;
            SelectPlayback(m_CurrentDeviceData);
            if (!m_Thread_NewDevice.IsBusy)
            {
                m_Thread_NewDevice.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }



            grid_calendar_search.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Resets all per-device state and points the CGI clients at the given device. Callers
        /// assign m_CurrentDeviceData to data first, and the body reads both. It builds one
        /// event-list entry per sub-channel, all ticked, and one calendar entry with a snapshot
        /// request per playable sub-channel, starts the snapshot worker, and preselects the first
        /// playable channel for the calendar.
        /// </summary>
        void SelectPlayback(Define.CQDeviceData data)
        {
            var playback_devices = data.Subs.Where(x => x.CanPlayBack).ToList() ;

            var backup_develops = data.Subs.Where(x => x.CanBackup).ToList() ;


            // Clears channel sets, the event list, both pickers and the blockouts left from the
            // previous device.
            m_EagleEyesPlaybackUI.IsEventListPrevious = m_EagleEyesPlaybackUI.IsEventListNext = false;
            m_CGI_EventList.Channels.Clear();
            m_CGI_Calendar.Channels.Clear();
            m_EagleEyesPlaybackUI.EventList.Clear();
            m_EagleEyesPlaybackUI.EventList_SelectChannels.Clear();

            m_EagleEyesPlaybackUI.Calendar_SelectChannels.Clear();
            ui_calendar.Blockouts.Clear();
            m_EagleEyesPlaybackUI.IsCanBackup_Calendar = false;




            for (int i = 0; i < m_CurrentDeviceData.Subs.Count; i++)
            {
                // Named by position: the second sub-channel is CH2 whatever its Channel value,
                // matching the i + 1 numbering the event CGI uses.
                m_EagleEyesPlaybackUI.EventList_SelectChannels.Add(new Define.CQCHSelectData_Event()
                {
                    Name = String.Format("CH{0}", i + 1),
                    IsSelected = true
                });
            }

            // Calendar entries are named by the sub-channel's own Channel value, unlike the event
            // entries.
            for (int i = 0; i < m_CurrentDeviceData.Subs.Count; i++)
            {
                var channel = new Define.CQCHSelectData_Calendar();
                channel.Channel = m_CurrentDeviceData.Subs[i].Channel;
                channel.Name = String.Format("CH{0}", m_CurrentDeviceData.Subs[i].Channel);
                channel.IsSelected1 = false;

                // The snapshot address uses the sub-channel's own IP, port and channel; the
                // credentials below come from the parent device.
                String snapshotUrl = String.Format("http://{0}:{1}/cgi-bin/guest/Video.cgi?media=JPEG&operate=redirect&nvr_channel={2}",
                                                            m_CurrentDeviceData.Subs[i].IP, m_CurrentDeviceData.Subs[i].Port, m_CurrentDeviceData.Subs[i].Channel);

                try
                {
                    channel.HttpRequest_GetSnapshot = (HttpWebRequest)WebRequest.Create(snapshotUrl);
                    // The 3000 ms request and read timeouts bound how long one unresponsive
                    // channel holds up the snapshot worker.
                    channel.HttpRequest_GetSnapshot.Timeout = channel.HttpRequest_GetSnapshot.ReadWriteTimeout = 3000;
                    channel.HttpRequest_GetSnapshot.Credentials = new NetworkCredential(m_CurrentDeviceData.Account, m_CurrentDeviceData.Password);

                }
                catch (Exception E)
                {
                    Trace.WriteLine(E.Message);
                    Trace.WriteLine(E.StackTrace);
                }


                // An entry and request are built for every sub-channel, but only playable ones
                // join the calendar picker.
                if (m_CurrentDeviceData.Subs[i].CanPlayBack)
                {
                    m_EagleEyesPlaybackUI.Calendar_SelectChannels.Add(channel);
                }
            }
            // If the worker is still busy with the previous device, snapshots for this device are
            // not requested.
            if (!m_Thread_GetSnapshot.IsBusy)
            {
                m_Thread_GetSnapshot.RunWorkerAsync(m_EagleEyesPlaybackUI.Calendar_SelectChannels.ToList());
                m_EagleEyesPlaybackUI.IsBusy = true;
            }
            // Only the first playable channel starts ticked for the calendar.
            if (m_EagleEyesPlaybackUI.Calendar_SelectChannels.Count > 0)
            {
                m_CGI_Calendar.Channels.Add(m_EagleEyesPlaybackUI.Calendar_SelectChannels.First().Channel);
                for (int i = 0; i < m_EagleEyesPlaybackUI.Calendar_SelectChannels.Count; i++)
                {
                    m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].IsSelected1 = m_CGI_Calendar.Channels.Contains(m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].Channel);

                }

                // The backup permission and name come from that first playable channel.
                var first = m_CurrentDeviceData.Subs.Find(x => x.Channel == m_CGI_Calendar.Channels[0]);
                // With no playable sub-channel, the backup flag stays false from the reset above.
                m_EagleEyesPlaybackUI.IsCanBackup_Calendar = first.CanBackup;
                m_EagleEyesPlaybackUI.PlaybackDeviceName = first.Name;
            }
            else
            {
                // MELBETRA leaves backup disabled here; CMS cameras take the device's own backup
                // flag.
                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        break;

                    case PlaybackTargets.CMS_Record:
                        m_EagleEyesPlaybackUI.IsCanBackup_Calendar = m_CurrentDeviceData.CanBackup;
                        
                        break;
                }
            }

            listview_devicelist.SelectedItem = data;
            ui_calendar.Blockouts.Clear();


            // Both CGI clients address the device itself, not its sub-channels.
            m_CGI_Calendar.Account = data.Account;
            m_CGI_Calendar.Password = data.Password;
            m_CGI_Calendar.IP = data.IP;
            m_CGI_Calendar.Port = data.Port;

            m_CGI_EventList.Account = data.Account;
            m_CGI_EventList.Password = data.Password;
            m_CGI_EventList.IP = data.IP;
            m_CGI_EventList.Port = data.Port;

            // The record client's Key becomes the device ID; CMS backups copy it as their Channel.
            m_RecordCGI.Key = m_CurrentDeviceData.DeviceID;

            // Every entry was ticked above and the set was cleared at the start, so the event
            // channel set becomes 1 to n.
            for (int j = 0; j < m_EagleEyesPlaybackUI.EventList_SelectChannels.Count; j++)
            {
                if (m_EagleEyesPlaybackUI.EventList_SelectChannels[j].IsSelected)
                {
                    m_CGI_EventList.Channels.Add(j + 1);
                }
            }

          
           // Snapshot folder for this device, looked up by its ID and name.
           m_DB.GetSanpshotFolder(m_CurrentDeviceData.DeviceID, m_CurrentDeviceData.Name, out m_SnapshotFolder);
        }

        /// <summary>
        /// Only unticks the entries; the channel set changes when OK is pressed.
        /// </summary>
        private void button_selectchs_allclear_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < m_EagleEyesPlaybackUI.EventList_SelectChannels.Count; i++)
            {
                m_EagleEyesPlaybackUI.EventList_SelectChannels[i].IsSelected = false;
            }
        }

        private void radiobutton_calendar_selectchs_singal_Click(object sender, RoutedEventArgs e)
        {
            listbox_calendar_selectchs.SelectionMode = SelectionMode.Single;
        }

        private void radiobutton_calendar_selectchs_multi_Click(object sender, RoutedEventArgs e)
        {
            listbox_calendar_selectchs.SelectionMode = SelectionMode.Multiple;
        }

        /// <summary>
        /// Syncs the ticks from the calendar CGI's current channel set before showing the picker,
        /// so edits not confirmed with OK are discarded.
        /// </summary>
        private void button_calendar_selectchs_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < m_EagleEyesPlaybackUI.Calendar_SelectChannels.Count; i++)
            {
                m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].IsSelected1 = m_CGI_Calendar.Channels.Contains(m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].Channel);
            }


            childwindow_calendar_selectchs.Show();
        }

        /// <summary>
        /// Marks header mouse-downs as handled, so the calendar gets no further routing of them.
        /// </summary>
        private void ui_calendar_OnHeaderMouseDown(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Checked shows minutes over a 37-minute window, unchecked shows hours over 10 hours; a
        /// null IsChecked counts as unchecked.
        /// </summary>
        private void togglebutton_timescalemode_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = sender as ToggleButton;
            if (btn.IsChecked != null && (bool)btn.IsChecked)
            {
                ui_eagleeyes.ShowDuration = TimeSpan.FromMinutes(37);
                ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Min;
            }
            else
            {
                ui_eagleeyes.ShowDuration = TimeSpan.FromHours(10);
                ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Hours;
            }
        }

        /// <summary>
        /// Requests one day's ranges for the playback timeline at most once per session. The day is
        /// recorded only when the worker is free, so a request made while it is busy is retried on
        /// a later call, such as the next position update from a player.
        /// </summary>
        void RefreshPlaybackTimeline(DateTime time)
        {
            if (!m_SearchDates.Contains(time.Date))
            {
                if (!m_Thread_GetRecordData.IsBusy)
                {
                    m_SearchDates.Add(time.Date);
                    m_Thread_GetRecordData.RunWorkerAsync(time);
                }
            }
        }

        /// <summary>
        /// Starts playback at the timeline cursor: clears the searched days and playback ranges,
        /// defaults to low resolution, requests the day's ranges, then opens the player for the
        /// target and hides the calendar panel. IsBusy stays set until a player event clears it.
        /// </summary>
        private void button_calendar_play_Click(object sender, RoutedEventArgs e)
        {
            m_SearchDates.Clear();

            if (m_EagleEyesPlaybackUI.RecordDatas_Playback.Count > 0)
            {
                m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Clear();
            }
            

            // The low-resolution choice made here decides the size applied below for MELBETRA.
            radiobutton_playback_highres.IsChecked = false;
            radiobutton_playback_lowres.IsChecked = true;


            RefreshPlaybackTimeline(ui_eagleeyes.CurrentDateTime);

            switch (PlaybackTarget)
            { 
                case PlaybackTargets.MELBETRA_Storage:
                    
                    // When several calendar channels are ticked, the first ticked one in picker
                    // order plays.
                    var select_channel = m_EagleEyesPlaybackUI.Calendar_SelectChannels.First(x => x.IsSelected1);
                    var device = m_CurrentDeviceData;
                    if (device != null && select_channel != null)
                    {
                        grid_playback.Visibility = Visibility.Visible;
                        media.Account = device.Account;
                        media.Password = device.Password;
                        media.IP = device.IP;
                        media.Port = device.Port;
                        media.Channel = select_channel.Channel;
                        media.BeginTime = ui_eagleeyes.CurrentDateTime;
                        // DateTime.MaxValue gives the player no end time.
                        media.EndTime = DateTime.MaxValue;

                        // Both sizes are kept for the resolution radio buttons, which reopen the
                        // stream at the other size.
                        m_CGI_EventList.GetVideoSize(out m_PlaybackSize_High, out m_Playback_Low, select_channel.Channel);

                        if (radiobutton_playback_highres.IsChecked == true)
                        {
                            media.VideoWidth = (int)m_PlaybackSize_High.Width;
                            media.VideoHeight = (int)m_PlaybackSize_High.Height;
                        }
                        else if (radiobutton_playback_lowres.IsChecked == true)
                        {
                            media.VideoWidth = (int)m_Playback_Low.Width;
                            media.VideoHeight = (int)m_Playback_Low.Height;

                        }
                        media.OpenCGI();

                    }
                    break;
                case PlaybackTargets.CMS_Record:

                    // CMS playback plays the device's own channel from the calendar cursor.
                    var device2 = m_CurrentDeviceData;
                        grid_playback.Visibility = Visibility.Visible;
                        media_record.Resolution = int.MaxValue;
                        media_record.SubKey = device2.Channel;
                        media_record.Key = device2.DeviceID;
                        media_record.BeginTime = ui_eagleeyes.CurrentDateTime;
                        media_record.Open(0);
                    break;


            }

            m_EagleEyesPlaybackUI.IsBusy = true;
            grid_calendar_search.Visibility = System.Windows.Visibility.Hidden;

        } 

        /// <summary>
        /// Position updates from the MELBETRA player: moves the playback bar unless the user is
        /// dragging it, requests ranges for the new day when needed, and redraws the play-state
        /// mark.
        /// </summary>
        private void media_OnPlaybackChange(object sender, EagleEyesPlayback_Interop.CQPlaybackChangeEventArgs e)
        {
            if (!m_EagleEyesPlaybackUI.PlaybackBarIsDrag)
            {
                m_EagleEyesPlaybackUI.PlaybackDateTime = e.CurrentTime;
            }

            RefreshPlaybackTimeline(e.CurrentTime);
            ChangePlaybackMark(e.PlayMode, e.Speed, e.Orientation);


        }

        /// <summary>
        /// Hides every mark, then shows one: stop, pause, plain play at speed 1, or the speed text
        /// with a forward or reverse mark. The text is 2 to the power of speed, so speed 3 shows 8.
        /// Runs through Dispatcher.Invoke so player events raised off the UI thread can touch the
        /// controls.
        /// </summary>
        void ChangePlaybackMark(EagleEyesPlayback_Interop.PlayModes playmode, int speed, EagleEyesPlayback_Interop.Orientations orientation)
        {

            this.Dispatcher.Invoke(new Action(() =>
            {

                grid_playbackmark_stop.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_pause.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_play.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_ff.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_rr.Visibility = System.Windows.Visibility.Collapsed;
                textblock_playbackspeed.Visibility = System.Windows.Visibility.Collapsed;

                if (playmode == EagleEyesPlayback_Interop.PlayModes.Stop)
                {
                    grid_playbackmark_stop.Visibility = System.Windows.Visibility.Visible;

                }
                else if (playmode == EagleEyesPlayback_Interop.PlayModes.Pause)
                {
                    grid_playbackmark_pause.Visibility = System.Windows.Visibility.Visible;

                }
                else if (playmode == EagleEyesPlayback_Interop.PlayModes.Play)
                {
                    // For this player speed 1 is normal play; the record player's overload treats
                    // 0 as normal.
                    if (speed == 1)
                    {
                        grid_playbackmark_play.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        textblock_playbackspeed.Visibility = System.Windows.Visibility.Visible;
                        textblock_playbackspeed.Text = Math.Pow(2, speed).ToString();
                        if (orientation == EagleEyesPlayback_Interop.Orientations.Forward)
                        {
                            grid_playbackmark_ff.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grid_playbackmark_rr.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }

            }));
        }

        /// <summary>
        /// Closes the backup range window and hides the calendar panel.
        /// </summary>
        private void button_calendar_cancel_Click(object sender, RoutedEventArgs e)
        {
            childwindow_calendar_backupselect.Close();
            grid_calendar_search.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void button_eventlist_cancel_Click(object sender, RoutedEventArgs e)
        {
            grid_eventlist_search.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void button_playback_calendar_Click_1(object sender, RoutedEventArgs e)
        {

            grid_calendar_search.Visibility = System.Windows.Visibility.Visible;

        }
        private void togglebutton_eventlist_Click(object sender, RoutedEventArgs e)
        {
            grid_eventlist_search.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Restarts playback at the position dragged to on the playback bar. MELBETRA reopens at
        /// PlaybackDateTime. For CMS, a stopped player reopens at the calendar cursor
        /// CurrentDateTime, while a running one is stopped and reopened at PlaybackDateTime.
        /// </summary>
        private void eagleeyesbar_playback_OnDragEnd(object sender, RoutedEventArgs e)
        {

            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.BeginTime = m_EagleEyesPlaybackUI.PlaybackDateTime;
                    media.OpenCGI();
                    break;
                case PlaybackTargets.CMS_Record:
                    if (media_record.PlayState == QRecordPlayback.PlayStates.Stop)
                    {
                        var device = m_CurrentDeviceData;
                        grid_playback.Visibility = Visibility.Visible;
                        media_record.Resolution = int.MaxValue;
                        media_record.SubKey = device.Channel;
                        media_record.Key = device.DeviceID;
                        media_record.BeginTime = m_EagleEyesPlaybackUI.CurrentDateTime;
                        media_record.Open(0);
                    }
                    else
                    {
                        media_record.Stop();
                        var device = m_CurrentDeviceData;
                        grid_playback.Visibility = Visibility.Visible;
                        media_record.Resolution = int.MaxValue;
                        media_record.SubKey = device.Channel;
                        media_record.Key = device.DeviceID;
                        media_record.BeginTime = m_EagleEyesPlaybackUI.PlaybackDateTime;
                        media_record.Open(0);
                    }
                    break;
            }

            m_EagleEyesPlaybackUI.IsBusy = true;

        }

        private void button_playback_closeui_Click(object sender, RoutedEventArgs e)
        {
            // MELBETRA close is asynchronous: busy is cleared and the panel hidden in
            // media_OnPlaybackClosed. CMS stop is immediate, so it is handled inline.
            m_EagleEyesPlaybackUI.IsBusy = true;
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.Close(false);
                    break;
                case PlaybackTargets.CMS_Record:
                    media_record.Stop();
                    m_EagleEyesPlaybackUI.IsBusy = false;
                    grid_playback.Visibility = Visibility.Hidden;
                    break;
            }


        }

        /// <summary>
        /// Rebuilds the calendar channel set from the ticked entries, clears the blockouts and the
        /// bar's ranges, and reruns the calendar worker. With nothing ticked a message is shown and
        /// the set is kept.
        /// </summary>
        private void button_calendar_selectchs_ok_Click(object sender, RoutedEventArgs e)
        {

            if (m_EagleEyesPlaybackUI.Calendar_SelectChannels.Any(x => x.IsSelected1))
            {
                m_CGI_Calendar.Channels.Clear();

                for (int i = 0; i < m_EagleEyesPlaybackUI.Calendar_SelectChannels.Count; i++)
                {
                    if (m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].IsSelected1)
                    {
                        m_CGI_Calendar.Channels.Add(m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].Channel);
                        // With several channels ticked, the permission and name from the last
                        // ticked one win. The picker lists only the playable sub-channels, so the
                        // sub-channel is found by its channel.
                        var sub = m_CurrentDeviceData.Subs.Find(x => x.Channel == m_EagleEyesPlaybackUI.Calendar_SelectChannels[i].Channel);
                        m_EagleEyesPlaybackUI.IsCanBackup_Calendar = sub.CanBackup;
                        m_EagleEyesPlaybackUI.PlaybackDeviceName = sub.Name;
                    }
                }

                ui_calendar.Blockouts.Clear();
                // Cleared so the worker's GetRecordDataByDate does not skip the day because old
                // ranges still begin on it.
                ui_eagleeyes.RecordDatas[0].Clear();
                if (!m_Thread_Calendar.IsBusy)
                {
                    m_EagleEyesPlaybackUI.IsBusy = true;
                    m_Thread_Calendar.RunWorkerAsync();
                }



                childwindow_calendar_selectchs.Close();
            }
            else
            {
                System.Windows.MessageBox.Show("You need to select 1 CH at least");
            }
        }

        private void button_calendar_selectchs_cancel_Click(object sender, RoutedEventArgs e)
        {
            childwindow_calendar_selectchs.Close();
        }

        /// <summary>
        /// Checked means paused; this toggle drives only the MELBETRA player.
        /// </summary>
        private void togglebutton_play_Click(object sender, RoutedEventArgs e)
        {
            var togglebtn = sender as ToggleButton;
            if (togglebtn != null)
            {
                if (togglebtn.IsChecked == true)
                {
                    media.Pause();
                }
                else
                {
                    media.Play();
                }
            }
        }

        /// <summary>
        /// Plays from an event's time. The playback resolution buttons copy the event list's
        /// resolution choice, and the device comes from the device list's selection rather than
        /// m_CurrentDeviceData. The event panel is hidden afterwards, even when the button carried
        /// no event.
        /// </summary>
        private void button_event_play_Click(object sender, RoutedEventArgs e)
        {
            m_SearchDates.Clear();

            if (m_EagleEyesPlaybackUI.RecordDatas_Playback.Count > 0)
            {
                m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Clear();
            }

            Button btn = sender as Button;
            Define.CQEventListData data = btn.DataContext as Define.CQEventListData;

            radiobutton_playback_highres.IsChecked = radiobutton_eventlist_backupresolution_highres.IsChecked;
            radiobutton_playback_lowres.IsChecked = radiobutton_eventlist_backupresolution_lowres.IsChecked;


            var device = listview_devicelist.SelectedItem as Define.CQDeviceData;

            if (data != null )
            {
                grid_playback.Visibility = Visibility.Visible;
                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        m_CGI_Calendar.Channels.Clear();
                        // MELBETRA events with channel 0 or less play channel 1, and that channel
                        // replaces the calendar channel set so the playback ranges are fetched for
                        // it.
                        if (data.Channel <= 0)
                        {
                            data.Channel = 1;
                        }
                        m_CGI_Calendar.Channels.Add(data.Channel);


                        media.Account = device.Account;
                        media.Password = device.Password;
                        media.IP = device.IP;
                        media.Port = device.Port;
                        media.Channel = data.Channel;
                        media.BeginTime = data.Time;
                        media.EndTime = DateTime.MaxValue;

                        // The worker takes date.Date, so passing midnight or the event time
                        // requests the same day.
                        RefreshPlaybackTimeline(data.Time.Date);

                        m_CGI_EventList.GetVideoSize(out m_PlaybackSize_High, out m_Playback_Low, data.Channel);


                        if (radiobutton_eventlist_backupresolution_lowres.IsChecked == true)
                        {
                            media.VideoWidth = (int)m_Playback_Low.Width;
                            media.VideoHeight = (int)m_Playback_Low.Height;
                        }
                        else if (radiobutton_eventlist_backupresolution_highres.IsChecked == true)
                        {
                            media.VideoWidth = (int)m_PlaybackSize_High.Width;
                            media.VideoHeight = (int)m_PlaybackSize_High.Height;
                        }

                        media.OpenCGI();
                        break;
                    case PlaybackTargets.CMS_Record:
                        RefreshPlaybackTimeline(data.Time.Date);
                            grid_playback.Visibility = Visibility.Visible;
                            media_record.Resolution = int.MaxValue;
                            media_record.SubKey = device.Channel;
                            media_record.Key = device.DeviceID;
                            media_record.BeginTime = data.Time;
                            media_record.Open(0);
                        break;

                }
                m_EagleEyesPlaybackUI.IsBusy = true;
            }
            grid_eventlist_search.Visibility = System.Windows.Visibility.Hidden;
        }

        private void radiobutton_timescalemode_hour_Click_1(object sender, RoutedEventArgs e)
        {
            ui_eagleeyes.ShowDuration = TimeSpan.FromHours(10);
            ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Hours;
        }

        private void radiobutton_timescalemode_min_Click_1(object sender, RoutedEventArgs e)
        {
            ui_eagleeyes.ShowDuration = TimeSpan.FromMinutes(37);
            ui_eagleeyes.TimeScaleMode = CQEagleEyesBar.TimeScaleModes.Min;
        }

        /// <summary>
        /// MELBETRA calls StepB, while CMS switches the playback direction to backward.
        /// </summary>
        private void button_rewind_Click(object sender, RoutedEventArgs e)
        {
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.StepB();
                    break;
                case PlaybackTargets.CMS_Record:
                    media_record.SetDirection(RenreLixElement_Interop.Orientations.Backward);
                    break;
            }
        }

        private void button_forward_Click(object sender, RoutedEventArgs e)
        {
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.StepF();
                    break;
                case PlaybackTargets.CMS_Record:
                    media_record.SetDirection(RenreLixElement_Interop.Orientations.Forward);
                    break;
            }

        }

        private void button_pause_Click(object sender, RoutedEventArgs e)
        {
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.Pause();
                    break;
                case PlaybackTargets.CMS_Record:
                    media_record.Pause();
                    break;
            }
        }

        private void button_play_Click(object sender, RoutedEventArgs e)
        {

            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.Play();
                    break;
                case PlaybackTargets.CMS_Record:
                    media_record.Play();
                    break;
            }

        }

        /// <summary>
        /// Clears the message and the busy flag set when playback was requested.
        /// </summary>
        private void media_OnPlaybackOpened(object sender, RoutedEventArgs e)
        {

            m_EagleEyesPlaybackUI.PlaybackMessage = "";
            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        /// <summary>
        /// Shows the numeric error code, so code 5 reads Play back fail(5), please try later, and
        /// draws the stop mark.
        /// </summary>
        private void media_OnPlaybackError(object sender, EagleEyesPlayback_Interop.CQPlaybackErrorArgs e)
        {
            m_EagleEyesPlaybackUI.IsBusy = false;

            m_EagleEyesPlaybackUI.PlaybackMessage = String.Format("Play back fail({0}), please try later", (int)e.ErrorCode);

            ChangePlaybackMark(EagleEyesPlayback_Interop.PlayModes.Stop, 0, EagleEyesPlayback_Interop.Orientations.Forward);

        }

        /// <summary>
        /// Completes the asynchronous close begun by the close button.
        /// </summary>
        private void media_OnPlaybackClosed(object sender, RoutedEventArgs e)
        {

            this.Dispatcher.Invoke(new Action(() =>
            {
                grid_playback.Visibility = Visibility.Hidden;
            }));

            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        /// <summary>
        /// True when the sub-channel at index channel, default 0, may play back and, if range lists
        /// exist, one range in the list at the same index covers CurrentDateTime, both ends
        /// inclusive. A device without sub-channels uses its own flag; with no range lists only the
        /// permission counts. Example: range 08:00 to 09:00 and cursor 09:00 gives true.
        /// </summary>
        bool CheckCanPlayback(ObservableCollection<ObservableCollection<CQTimeRangeData>> datas, int channel = 0)
        {
            bool ret = false;
            if ( m_CurrentDeviceData.Subs.Count > 0 )
            {
                ret = m_CurrentDeviceData.Subs[channel].CanPlayBack ;

            }
            else
            {
                ret = m_CurrentDeviceData.CanPlayBack ;
            }

            // The callers here pass channel 0, the list that GetRecordDataByDate fills.
            if (ret && datas.Count > 0 )
            {
                ret = datas[channel].Any(x => x.Begin <= m_EagleEyesPlaybackUI.CurrentDateTime && x.End >= m_EagleEyesPlaybackUI.CurrentDateTime);
            }

            return ret;
        }

        /// <summary>
        /// Rechecks playback after the calendar bar's cursor is dragged.
        /// </summary>
        private void ui_eagleeyes_OnDragEnd(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.IsCanPlayback_Calendar = CheckCanPlayback(m_EagleEyesPlaybackUI.RecordDatas);
        }

        /// <summary>
        /// Leaves the player in place and only shows the end message with the stop mark.
        /// </summary>
        private void media_OnPlaybackEnd(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.PlaybackMessage = "Video End";

            ChangePlaybackMark(EagleEyesPlayback_Interop.PlayModes.Stop, 0, EagleEyesPlayback_Interop.Orientations.Forward);
        }
        #endregion

        /// <summary>
        /// Base path, without extension, for the downloaded .avc, .idx and .grp files. Without AVI
        /// conversion it is the same name as the AVI in the chosen folder. With conversion it sits
        /// in a QEagleEyesPlayback folder under the application base, created if missing, so the
        /// intermediate files stay there while the AVI goes to the chosen folder.
        /// </summary>
        string BuildDownloadName(Define.CQBackupData data)
        {
            string ret = BuildDownloadNameAVI(data);
            // The format matches BuildDownloadNameAVI, only the folder differs.
            if (data.IsToAVI)
            {

                string folder = String.Format("{0}{1}\\", System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "QEagleEyesPlayback");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                ret = String.Format("{0}\\{1}({2}-{3})-{4}-{5}", folder, m_CurrentDeviceData.Name, m_CurrentDeviceData.IP, m_CurrentDeviceData.Port,
                                    data.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                                    data.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            }

            return ret;



        }

        /// <summary>
        /// Name inside the folder picked in m_FolderSelect: device name, IP and port in
        /// parentheses, then begin and end as yyyyMMddHHmmss with the invariant culture, so the
        /// file name does not vary with the user's locale.
        /// </summary>
        string BuildDownloadNameAVI(Define.CQBackupData data)
        {
            string ret = null;
            ret = String.Format("{0}\\{1}({2}-{3})-{4}-{5}", m_FolderSelect.SelectedPath, m_CurrentDeviceData.Name, m_CurrentDeviceData.IP, m_CurrentDeviceData.Port,
                                    data.Begin.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo),
                                    data.End.ToString("yyyyMMddHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            return ret;
            
        }


        /// <summary>
        /// Queues a backup of the window around an event after the user picks a folder, then starts
        /// the worker if it is idle; a running worker picks up the new item on its next pass.
        /// </summary>
        private void button_event_backup_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Define.CQEventListData data = btn.DataContext as Define.CQEventListData;

            if (m_CurrentDeviceData != null && m_FolderSelect.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                QEagleEyesPlayback.Define.CQBackupData backupdata = new QEagleEyesPlayback.Define.CQBackupData();

                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        backupdata.IP = m_CurrentDeviceData.IP;
                        backupdata.Port = m_CurrentDeviceData.Port;
                        backupdata.Channel = data.Channel;
                        backupdata.Account = m_CurrentDeviceData.Account;
                        backupdata.Password = m_CurrentDeviceData.Password;
                        break;
                    case PlaybackTargets.CMS_Record:
                        // CMS backups reuse the record client's address, credentials and device
                        // key.
                        backupdata.IP = m_RecordCGI.IP;
                        backupdata.Port = m_RecordCGI.Port;
                        backupdata.Channel = m_RecordCGI.Key;
                        backupdata.Account = m_RecordCGI.Account;
                        backupdata.Password = m_RecordCGI.Password;
                        break;
                }
                // Example: an event at 12:00:00 with PreAlarm 10 and PostAlram 20 gives 11:59:50
                // to 12:00:20.
                backupdata.Begin = data.Time.AddSeconds(-m_EagleEyesPlaybackUI.PreAlarm);
                backupdata.End = data.Time.AddSeconds(m_EagleEyesPlaybackUI.PostAlram);

                // IsToAVI is not set here, so the name follows the item's default and usually
                // matches the AVI name.
                String file_name = BuildDownloadName(backupdata);

                backupdata.SaveFile_AVC = file_name + ".avc";
                backupdata.SaveFile_IDX = file_name + ".idx";
                backupdata.SaveFile_GRP = file_name + ".grp";
                backupdata.SaveFile_AVI = BuildDownloadNameAVI(backupdata) + ".avi";
                backupdata.Name = m_CurrentDeviceData.Name;

                System.Windows.Size normalSize;
                System.Windows.Size lowSize;
                // Sizes are read for the event's channel; with neither resolution ticked,
                // BackupSize keeps its default.
                m_CGI_EventList.GetVideoSize(out normalSize, out lowSize, data.Channel);

                if (radiobutton_eventlist_backupresolution_lowres.IsChecked == true)
                {
                    backupdata.BackupSize = lowSize;
                }
                else if (radiobutton_eventlist_backupresolution_highres.IsChecked == true)
                {

                    backupdata.BackupSize = normalSize;
                }


                m_EagleEyesPlaybackUI.BackupDatas.Add(backupdata);

                if (!m_Thread_Backup.IsBusy)
                {
                    m_Thread_Backup.RunWorkerAsync();
                }


            }
        }

        private void button_backupui_Click(object sender, RoutedEventArgs e)
        {
            childwindow_backuplist.Show();
        }

        /// <summary>
        /// Only marks the item cancelled. The backup worker sees the new state in its polling loop,
        /// stops, deletes the partial files and removes the item; a queued item not yet reached is
        /// removed without a download.
        /// </summary>
        private void button_backuplist_cancel_Click(object sender, RoutedEventArgs e)
        {

            Button btn = sender as Button;
            Define.CQBackupData data = btn.DataContext as Define.CQBackupData;

            // Disabled so the same item cannot be cancelled twice.
            btn.IsEnabled = false;
            data.State = QEagleEyesPlayback.Define.CQBackupData.States.Cancel;
        }

        /// <summary>
        /// Clears the busy flag set by the play buttons, drag and direction changes.
        /// </summary>
        private void media_record_OnSeekCompelete(object obj, QRecordPlayback.PlayStates status, DateTime playtime)
        {
            m_EagleEyesPlaybackUI.IsBusy = false;
        }

        /// <summary>
        /// Position updates from the CMS player: stops playback once the position reaches the
        /// latest end among the loaded playback ranges, then moves the bar, requests ranges and
        /// redraws the mark like the other player.
        /// </summary>
        private void media_record_OnPlaybackChange(object sender, RenreLixElement_Interop.CQPlaybackChangeEventArgs e)
        {
           

            // The ranges are cleared when a new playback starts, and reloaded after it.
            if (m_EagleEyesPlaybackUI.RecordDatas_Playback.Count > 0 && m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Count > 0)
            {
                // The latest end over all ranges, not the end of the range being played.
                var endtime = m_EagleEyesPlaybackUI.RecordDatas_Playback[0].Max(x => x.End);
                if (e.CurrentTime >= endtime)
                {
                    media_record.Stop();
                }
            }

            if (!m_EagleEyesPlaybackUI.PlaybackBarIsDrag)
            {
                m_EagleEyesPlaybackUI.PlaybackDateTime = e.CurrentTime;
            }


            RefreshPlaybackTimeline(e.CurrentTime);

            ChangePlaybackMark(e.PlayMode, e.Speed, e.Orientation);
        }


        /// <summary>
        /// Same marks for the CMS player, whose states come from QRecordPlayback. Normal play here
        /// is speed 0, and any other speed shows 2 to that power, so speed 2 shows 4.
        /// </summary>
        void ChangePlaybackMark(QRecordPlayback.PlayStates playmode, int speed, RenreLixElement_Interop.Orientations orientation)
        {

            this.Dispatcher.Invoke(new Action(() =>
            {

                grid_playbackmark_stop.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_pause.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_play.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_ff.Visibility = System.Windows.Visibility.Collapsed;
                grid_playbackmark_rr.Visibility = System.Windows.Visibility.Collapsed;
                textblock_playbackspeed.Visibility = System.Windows.Visibility.Collapsed;

                if (playmode == QRecordPlayback.PlayStates.Stop)
                {
                    grid_playbackmark_stop.Visibility = System.Windows.Visibility.Visible;

                }
                else if (playmode == QRecordPlayback.PlayStates.Pause)
                {
                    grid_playbackmark_pause.Visibility = System.Windows.Visibility.Visible;

                }
                else if (playmode == QRecordPlayback.PlayStates.Play)
                {
                    if (speed == 0)
                    {
                        grid_playbackmark_play.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        textblock_playbackspeed.Visibility = System.Windows.Visibility.Visible;
                        textblock_playbackspeed.Text = Math.Pow(2, speed).ToString();
                        if (orientation == RenreLixElement_Interop.Orientations.Forward)
                        {
                            grid_playbackmark_ff.Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            grid_playbackmark_rr.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Sets busy on a direction change; media_record_OnSeekCompelete clears it.
        /// </summary>
        private void media_record_OnOretetionChange()
        {
            m_EagleEyesPlaybackUI.IsBusy = true;
        }


        /// <summary>
        /// Calendar Backup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_calendar_backup_Click(object sender, RoutedEventArgs e)
        {


            // Queues the begin and end chosen in the backup window once a folder is picked; the
            // window closes and the queue opens afterwards.
            if (m_CurrentDeviceData != null && m_FolderSelect.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                QEagleEyesPlayback.Define.CQBackupData backupdata = new QEagleEyesPlayback.Define.CQBackupData();
                backupdata.Begin = m_EagleEyesPlaybackUI.CalendarBackup_Begin;
                backupdata.End = m_EagleEyesPlaybackUI.CalendarBackup_End;

                switch (PlaybackTarget)
                {
                    case PlaybackTargets.MELBETRA_Storage:
                        backupdata.IP = m_CurrentDeviceData.IP;
                        backupdata.Port = m_CurrentDeviceData.Port;
                        // Backs up only the first calendar channel, even when several are ticked.
                        backupdata.Channel = m_CGI_Calendar.Channels[0];
                        backupdata.Account = m_CurrentDeviceData.Account;
                        backupdata.Password = m_CurrentDeviceData.Password;
                        // With AVI chosen, BuildDownloadName puts the .avc, .idx and .grp files
                        // under the application folder and the AVI goes to the chosen folder.
                        backupdata.IsToAVI = radiobutton_calendar_backupavi.IsChecked == true;

                        System.Windows.Size normalSize;
                        System.Windows.Size lowSize;
                        m_CGI_EventList.GetVideoSize(out normalSize, out lowSize, m_CGI_Calendar.Channels[0]);

                        // The resolution comes from the event list's resolution buttons, also for
                        // calendar backups.
                        if (radiobutton_eventlist_backupresolution_lowres.IsChecked == true)
                        {
                            backupdata.BackupSize = lowSize;

                        }
                        else if (radiobutton_eventlist_backupresolution_highres.IsChecked == true)
                        {
                            backupdata.BackupSize = normalSize;
                        }

                        string filename = BuildDownloadName(backupdata);
                        backupdata.SaveFile_AVC = filename + ".avc";
                        backupdata.SaveFile_IDX = filename + ".idx";
                        backupdata.SaveFile_GRP = filename + ".grp";
                        // Intermediate AVI for the OSD converter; only calendar MELBETRA backups
                        // set it.
                        backupdata.SaveFile_AVI_OSDTemp = filename + ".avi";
                        backupdata.SaveFile_AVI = BuildDownloadNameAVI(backupdata) + ".avi";

                        // OSD text is added only when its option is on; any non-empty OSD string
                        // makes TransformAVI use the OSD converter.
                        if (m_EagleEyesPlaybackUI.IsShowBackupDeviceName)
                        {
                            backupdata.OSD_DeivceName = m_EagleEyesPlaybackUI.PlaybackDeviceName;
                        }

                        if (m_EagleEyesPlaybackUI.IsShowBackupCustomOSD && !String.IsNullOrEmpty(m_EagleEyesPlaybackUI.BackupOSD))
                        {
                            backupdata.OSD_Custom = m_EagleEyesPlaybackUI.BackupOSD;
                        }
                        break;
                    // CMS calendar backups write one AVI in the chosen folder and are never
                    // converted.
                    case PlaybackTargets.CMS_Record:
                        backupdata.IP = m_RecordCGI.IP;
                        backupdata.Port = m_RecordCGI.Port;
                        backupdata.Channel = m_RecordCGI.Key;
                        backupdata.Account = m_RecordCGI.Account;
                        backupdata.Password = m_RecordCGI.Password;
                        // IsToAVI is still false at this point, so the base name is the one in the
                        // chosen folder.
                        String file_name = BuildDownloadName(backupdata);
                        backupdata.SaveFile_AVC = file_name + ".avc";
                        backupdata.SaveFile_IDX = file_name + ".idx";
                        backupdata.SaveFile_GRP = file_name + ".grp";
                        backupdata.SaveFile_AVI = file_name + ".avi";
                        backupdata.IsToAVI = false;
                        break;

                }
                backupdata.Name = m_CurrentDeviceData.Name;

                m_EagleEyesPlaybackUI.BackupDatas.Add(backupdata);

                if (!m_Thread_Backup.IsBusy)
                {
                    m_Thread_Backup.RunWorkerAsync();
                }

                // Shows the backup queue so its progress can be watched.
                childwindow_calendar_backupselect.Close();

                childwindow_backuplist.Show();

            }
        }


        /// <summary>
        /// Defaults the backup window to five minutes. Example: a first loaded range beginning at
        /// 08:12 gives 08:12 to 08:17; with no ranges it runs from midnight of the cursor's day to
        /// 00:05.
        /// </summary>
        private void button_calendar_backupselect_Click(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.CalendarBackup_Begin = m_EagleEyesPlaybackUI.CurrentDateTime.Date;
            // RecordDatas[0][0] is the first range in list order, which follows the order the back
            // end returned.
            if (m_EagleEyesPlaybackUI.RecordDatas.Count > 0 && m_EagleEyesPlaybackUI.RecordDatas[0].Count > 0)
            {
                m_EagleEyesPlaybackUI.CalendarBackup_Begin = m_EagleEyesPlaybackUI.RecordDatas[0][0].Begin;
            }


            m_EagleEyesPlaybackUI.CalendarBackup_End = m_EagleEyesPlaybackUI.CalendarBackup_Begin.AddMinutes(5);
            childwindow_calendar_backupselect.Show();
        }

        /// <summary>
        /// Opens the multi-channel view for the clicked device with its sub-channel count.
        /// </summary>
        private void button_playback_allinone_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            Define.CQDeviceData data = btn.DataContext as Define.CQDeviceData;

            
            int DeviceId = data.DeviceID;
            int Total = data.Subs.Count;

            ui_allinone.SetMultiPlayback(DeviceId, Total);
            ui_allinone.Visibility = System.Windows.Visibility.Visible;

        }



        private void ui_allinone_OnClose()
        {
            ui_allinone.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Searches motion, PIR and alarm events. The list is cleared first so GetEventList starts
        /// again from the current time and resets paging.
        /// </summary>
        private void radiobutton_ers_Click(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.EventList.Clear();
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    m_CGI_EventList.SearchEventType.Clear();
                    m_CGI_EventList.SearchEventType.Add(CGI.SearchEventTypes.Motion);
                    m_CGI_EventList.SearchEventType.Add(CGI.SearchEventTypes.PIR);
                    m_CGI_EventList.SearchEventType.Add(CGI.SearchEventTypes.Alarm);
                    break;
                case PlaybackTargets.CMS_Record:
                    m_RecordCGI.SearchEventType.Clear();
                    m_RecordCGI.SearchEventType.Add(PlayBack.QRecordCGI.SearchEventTypes.Motion);
                    m_RecordCGI.SearchEventType.Add(PlayBack.QRecordCGI.SearchEventTypes.PIR);
                    m_RecordCGI.SearchEventType.Add(PlayBack.QRecordCGI.SearchEventTypes.Alarm);
                    break;
            }

            if (!m_ThreadEventList.IsBusy)
            {
                m_ThreadEventList.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }
        }

        /// <summary>
        /// Searches manual recording events only, restarting the list from the current time.
        /// </summary>
        private void radiobutton_mrs_Click(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.EventList.Clear();
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    m_CGI_EventList.SearchEventType.Clear();
                    m_CGI_EventList.SearchEventType.Add(CGI.SearchEventTypes.Manual);
                    break;
                case PlaybackTargets.CMS_Record:
                    m_RecordCGI.SearchEventType.Clear();
                    m_RecordCGI.SearchEventType.Add(PlayBack.QRecordCGI.SearchEventTypes.Manual);
                    break;
            }

            if (!m_ThreadEventList.IsBusy)
            {
                m_ThreadEventList.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }
        }

        /// <summary>
        /// Searches motion events only, restarting the list from the current time.
        /// </summary>
        private void radiobutton_mts_Click(object sender, RoutedEventArgs e)
        {
            m_EagleEyesPlaybackUI.EventList.Clear();
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    m_CGI_EventList.SearchEventType.Clear();
                    m_CGI_EventList.SearchEventType.Add(CGI.SearchEventTypes.Motion);
                    break;
                case PlaybackTargets.CMS_Record:
                    m_RecordCGI.SearchEventType.Clear();
                    m_RecordCGI.SearchEventType.Add(PlayBack.QRecordCGI.SearchEventTypes.Motion);
                    break;
            }
            if (!m_ThreadEventList.IsBusy)
            {
                m_ThreadEventList.RunWorkerAsync();
                m_EagleEyesPlaybackUI.IsBusy = true;
            }
        }


        /// <summary>
        /// MELBETRA's player saves into the device's snapshot folder; the CMS player gets a full
        /// file name.
        /// </summary>
        private void button_snapshot_Click(object sender, RoutedEventArgs e)
        {
            switch (PlaybackTarget)
            {
                case PlaybackTargets.MELBETRA_Storage:
                    media.Snaphot(m_SnapshotFolder);
                    break;
                case PlaybackTargets.CMS_Record:
                    // The recorder's player saves one file: named by the second, as the other player names its own.
                    Directory.CreateDirectory(m_SnapshotFolder);
                    media_record.Snapshot(m_SnapshotFolder + DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".jpg");
                    break;
            }
        }


        private void button_playback_setting_Click(object sender, RoutedEventArgs e)
        {
            childwindow_playback_setting.Show();
        }


        /// <summary>
        /// Handles converter output on the thread Process uses for redirected output. A line
        /// holding progress= followed by a value and a semicolon maps that value onto the second
        /// half of the bar; lines without the marker are only traced.
        /// </summary>
        void avitest_process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                Trace.WriteLine(e.Data);
                /*Progress Bar*/
                string progress_word = "progress=";
                int progress_indexb = e.Data.IndexOf(progress_word);
                if (progress_indexb >= 0)
                {
                    progress_indexb += progress_word.Length;
                    int progress_indexe = e.Data.IndexOf(";", progress_indexb);
                    string progress_value = e.Data.Substring(progress_indexb, progress_indexe - progress_indexb);
                    double progress;
                    if (double.TryParse(progress_value, out progress))
                    {
                        // The value is truncated to int before halving: progress=41.7; gives 50 +
                        // 41 / 2 = 70.
                        m_CurrentBackupData.Progress = 50 + (int)progress / 2;
                    }
                    else
                    {
                        Trace.WriteLine("");
                    }
                }

            }


        }

        /// <summary>
        /// Reopens the MELBETRA stream at high resolution from the calendar cursor,
        /// CurrentDateTime, only when the current size differs in width or height; the single |
        /// evaluates both comparisons.
        /// </summary>
        private void radiobutton_playback_highres_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn != null && btn.IsChecked == true && (media.VideoWidth != (int)m_PlaybackSize_High.Width | media.VideoHeight != (int)m_PlaybackSize_High.Height)  )
            {
                m_EagleEyesPlaybackUI.IsBusy = true;
                media.VideoWidth = (int)m_PlaybackSize_High.Width;
                media.VideoHeight = (int)m_PlaybackSize_High.Height;
                media.BeginTime = m_EagleEyesPlaybackUI.CurrentDateTime;
                media.OpenCGI();
            }
        }

        /// <summary>
        /// Same as the high-resolution handler, reopening at the low-resolution size from the
        /// calendar cursor.
        /// </summary>
        private void radiobutton_playback_backupresolution_lowres_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn != null && btn.IsChecked == true &&  (media.VideoWidth != (int)m_Playback_Low.Width | media.VideoHeight != (int)m_Playback_Low.Height) ) 
            {
                m_EagleEyesPlaybackUI.IsBusy = true;
                media.VideoWidth = (int)m_Playback_Low.Width;
                media.VideoHeight = (int)m_Playback_Low.Height;
                media.BeginTime = m_EagleEyesPlaybackUI.CurrentDateTime;
                media.OpenCGI();
            }
        }
    }
}
