/*
 * Downloads and plays a recorded clip from a device inside a WPF user control. The public Start
 * stores the device address, credentials and time range, and a one-shot one-second timer then
 * passes that range to RecordCGI.Download and opens the returned path in ui_player. When ui_player
 * reports 100 percent, the temporary MP4 moves to ui_zoomplayer and a background worker converts
 * the clip to AVI. When the conversion finishes, ui_zoomplayer reopens on the AVI, the mode
 * becomes Playback and backup is enabled. Quickplayui.Mode, read by nearly every handler, decides
 * which buttons act, and UserControl_Loaded must run first because it opens the database and
 * creates the conversion worker.
 */
using PlayBack;
using PlaybackSkin;
using PlaybackSkin.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using QuickPlay.DB;
using QuickPlay.UIData;
using System.Globalization;
using System.Windows.Media.Imaging;
using QuickPlay.Define;
using PlaybackSkin.CGI;
using RenreLixElement_Interop;
using ZoomPlayer;
using System.Net.NetworkInformation;
using AVC2AVI_Interop;
using System.Windows.Threading;

namespace QuickPlay
{
    public partial class Play : UserControl
    {

        public delegate void CloseTimelineEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by Close after the mode, flags and percentages have been reset, and before the
        /// temporary files are deleted.
        /// </summary>
        public event CloseTimelineEventHandler OnCloseTimeline;

        /// <summary>
        /// Raised from Grid_MouseDown and TitleBar_MouseDown with the original mouse arguments, and
        /// only while CanDrag is true.
        /// </summary>
        public event EventHandler OnQuickPlayMosueDown;

        const int DownloadPlackID = 0;

        /// <summary>
        /// Created on the first Loaded: SQLite when SQLiteFile names an existing file, MySQL
        /// otherwise. The channel lookups, snapshot path and backup path all read from it, so they
        /// depend on Loaded having run.
        /// </summary>
        DataBase m_DB = null;


        /// <summary>
        /// Used as a one-shot delay: every tick stops it first. Start, the zoom button, a channel
        /// pick and the play buttons in wait-replay mode restart it, and each restart leads to one
        /// download attempt.
        /// </summary>
        DispatcherTimer m_TimerPlay;
        /// <summary>
        /// True while the user holds or drags the seek bar. ui_zoomplayer_OnPlaypos skips its
        /// updates then, so position reports do not overwrite PlayPercent and PlayTime during the
        /// drag.
        /// </summary>
        private bool m_IsSeek;
        /// <summary>
        /// Runs the AVC-to-AVI conversion off the UI thread. It is created in UserControl_Loaded,
        /// and a second Loaded replaces it together with its handlers.
        /// </summary>
        BackgroundWorker m_ThreadAVC2AVI;
        PlaybackSkin.CGI.RENBEVIK m_CGI;
        DispatcherTimer m_TimerSeek;
        DateTime m_LastSeekTime = DateTime.Now;


        List<QRecordService.Define.RecordData> m_BackupList = new List<QRecordService.Define.RecordData>();

        public QuickPlay.UIData.QuickPlayUI Quickplayui { get; set; }

        /// <summary>
        /// Holds the device key, address and credentials set by the public Start. m_TimerPlay_Tick
        /// passes m_BackupList to its Download, and the returned path goes to ui_player.Open.
        /// </summary>
        PlayBack.QRecordCGI RecordCGI = new PlayBack.QRecordCGI();

        /// <summary>
        /// Defaults to true and is copied to ui_zoomplayer only in UserControl_Loaded, so a change
        /// made after the control has loaded has no effect there.
        /// </summary>
        public bool IsAutoReplay { get; set; }

        /// <summary>
        /// When true, each successful AVI conversion is copied to the database backup path straight
        /// away, the same copy the backup button makes.
        /// </summary>
        public bool IsAutoBackupToFolder { get; set; }

        /// <summary>
        /// These decide whether the fast and rewind buttons show once ui_zoomplayer opens a file.
        /// The constructor sets both true and Start sets both false.
        /// </summary>
        bool m_IsShowRewindInZommPlayer;
        bool m_IsShowForwardInZommPlayer;


        /// <summary>
        /// Gates OnQuickPlayMosueDown; the constructor sets it to false.
        /// </summary>
        public bool CanDrag { get; set; }

        /// <summary>
        /// SQLite檔案路徑
        /// </summary>
        public string SQLiteFile { get; set; }

        /// <summary>
        /// A relative name, so it resolves against the process's current directory. It is passed to
        /// ui_player.Open with the download path, given to ui_zoomplayer when the download reaches
        /// 100, and deleted by the public Start and DeleteFile.
        /// </summary>
        string m_TempRecordMP4 = "QQRRR.mp4";

        /// <summary>
        /// 建構
        /// </summary>
        public Play()
        {
            IsAutoReplay = true;


            Trace.WriteLine(Environment.GetFolderPath(Environment.SpecialFolder.Templates));

            InitializeComponent();

            // Quickplayui is built here and becomes the DataContext in UserControl_Loaded, which
            // rebuilds it only if it has been set to null.
            Quickplayui = new UIData.QuickPlayUI();
            Quickplayui.Localization = LocaLization.Create();
            Quickplayui.QuickPlaycontent = new Define.QuickPlayContent();
            m_CGI = new PlaybackSkin.CGI.RENBEVIK();
            m_IsSeek = false;
            // m_TimerPlay fires after one second and stops itself in its tick. m_TimerSeek has a
            // 500 ms interval and is stopped by Close, the zoom button and the change-time button.
            m_TimerPlay = new DispatcherTimer();
            m_TimerPlay.Interval = TimeSpan.FromSeconds(1);
            m_TimerPlay.Tick += new EventHandler(m_TimerPlay_Tick);

            m_TimerSeek = new DispatcherTimer();
            m_TimerSeek.Tick += new EventHandler(m_TimerSeek_Tick);
            m_TimerSeek.Interval = TimeSpan.FromMilliseconds(500);
            m_LastSeekTime = DateTime.Now;


            CanDrag = false;

            m_IsShowForwardInZommPlayer = m_IsShowRewindInZommPlayer = true;

        }


        void m_TimerSeek_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 逾時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void m_TimerPlay_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each start of the timer give exactly one pass through the
            // switch below. Everything in the tick runs on the UI thread.
            m_TimerPlay.Stop();

            switch (Quickplayui.Mode)
            {

                case UIData.QuickPlayUI.EnumMode.Preview:
                    try
                    {
                        int newChannel = 0;

                        // Channel 0 is replaced by the number of database rows sharing this IP and
                        // port, minus one. Four rows give 3, one row gives 0, and no rows give -1.
                        if (Quickplayui.QuickPlaycontent.Channel == 0)
                        {
                            #region 除以0通道問題
                            //通道先加一個，取清單最後一個通道，沒有就0通道
                            var matches = from qq in m_DB.m_List where (qq.IP == Quickplayui.QuickPlaycontent.IP && qq.Port == Quickplayui.QuickPlaycontent.Port) select qq;
                            var matchList = matches.ToList();
                            //--一個通道的設備 這樣會+1造成播錯，所以改成這樣
                            newChannel = matchList.Count - 1;
                            #endregion
                        }
                        else
                        {
                            //替換掉的通道
                            newChannel = Quickplayui.QuickPlaycontent.Channel;
                        }

                        var currentChannel = Quickplayui.QuickPlaycontent.Channel;
                        Quickplayui.QuickPlaycontent.Channel = newChannel;
                        Trace.WriteLine("begin " + Quickplayui.QuickPlaycontent.StartTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                        Trace.WriteLine("end " + Quickplayui.QuickPlaycontent.EndTime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                        // Synchronous call on the UI thread. The returned path is opened in
                        // ui_player together with the temporary MP4 name, and any exception is
                        // only logged.
                        var path = RecordCGI.Download(m_BackupList);
                        Trace.WriteLine(path);
                        this.ui_player.Open(m_TempRecordMP4, path);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                    // Cleared even when the download fails, which removes the "Get Recording
                    // Data.." text that Start set.
                    this.Quickplayui.Message = "";
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback:
                case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlaybackWaitReplay:
                    try
                    {
                        // Wait-replay becomes plain OnlyDownloadPlayback here. The play buttons
                        // ignore that mode, so another press cannot start a second download until
                        // the mode is set back to wait-replay.
                        if (Quickplayui.Mode == UIData.QuickPlayUI.EnumMode.OnlyDownloadPlaybackWaitReplay)
                        {
                            Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback;
                        }

                        // Stops whatever ui_player holds before it opens the newly downloaded
                        // range.
                        ui_player.Stop();
                        var path = RecordCGI.Download(m_BackupList);
                        Trace.WriteLine(path);
                        this.ui_player.Open(m_TempRecordMP4, path);

                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                        Trace.WriteLine(ex.StackTrace);
                    }
                    break;
                // Playback already has its file, so the tick does nothing in this mode.
                case UIData.QuickPlayUI.EnumMode.Playback:

                    break;
                default:
                    break;
            }


        }

        /// <summary>
        /// 關閉只下載模式
        /// </summary>
        private void CloseOnlyDownload(bool isreapt = false)
        {
            // Wait-replay is the only mode in which button_play_Click and
            // togglebutton_playpause_Click restart m_TimerPlay. BeginInvoke queues the button
            // changes onto the UI thread, so this can be called from another thread.
            Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.OnlyDownloadPlaybackWaitReplay;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                button_close.IsEnabled = false;
                button_changeplaytime.IsEnabled = false;
            }));

            Quickplayui.QuickPlaycontent.OnlyDownloadProgress = 0;



        }

        /// <summary>
        /// 開始
        /// </summary>
        public void Start(string devicename, string ip, int port, int deviceid, string account, string password, int channel, DateTime begin, DateTime end)
        {
            Trace.WriteLine("QuickPlay Start(string devicename, string ip, int port, string account, string password, int channel, DateTime begin, DateTime end)");

            this.Quickplayui.Message = "Get Recording Data..";
            this.button_close.IsEnabled = false;
            this.button_changeplaytime.IsEnabled = false;
            // This list is what RecordCGI.Download receives. Each call to Start puts its own
            // range in it, in place of an earlier one.
            m_BackupList.Clear();
            m_BackupList.Add(new QRecordService.Define.RecordData(begin, end, ""));

            // Key receives the device id. The channel is stored only in the content object below.
            RecordCGI.Key = deviceid;
            RecordCGI.IP = ip;
            RecordCGI.Port = port;
            RecordCGI.Account = account;
            RecordCGI.Password = password;

            try
            {
                // Removes the MP4 left by a previous run before a new download reuses the name. If
                // the file is locked, the error is logged and the run continues.
                if (File.Exists(m_TempRecordMP4))
                {
                    File.Delete(m_TempRecordMP4);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }


            Quickplayui.QuickPlaycontent.IP = ip;
            Quickplayui.QuickPlaycontent.Port = port;
            Quickplayui.QuickPlaycontent.UserName = account;
            Quickplayui.QuickPlaycontent.Password = password;
            Quickplayui.QuickPlaycontent.StartTime = begin;
            Quickplayui.QuickPlaycontent.EndTime = end;
            Quickplayui.QuickPlaycontent.DeviceName = devicename;
            Quickplayui.QuickPlaycontent.Channel = channel;
            // Downlaod mode is what makes m_TimerPlay_Tick download. The private Start then resets
            // the view and arms the timer.
            Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.Downlaod;

            Start();
        }

        /// <summary>
        /// 開始
        /// </summary>
        void Start()
        {
            Quickplayui.QuickPlaycontent.DownloadPercent = 0;
            Quickplayui.QuickPlaycontent.PlayPercent = 0;
            Quickplayui.IsBusy = true;

            // The seek bar spans the requested range, and the play time begins at its start.
            this.slider_seek1.EndTime = Quickplayui.QuickPlaycontent.EndTime;
            Quickplayui.QuickPlaycontent.PlayTime = this.slider_seek1.StartTime = Quickplayui.QuickPlaycontent.StartTime;

            this.button_clientfast.Visibility = this.button_clientrewind.Visibility = Visibility.Collapsed;
            m_IsShowForwardInZommPlayer = m_IsShowRewindInZommPlayer = false;

            // The backup and snapshot buttons follow IsCanBackup and IsMediaControl (bound).
            Quickplayui.IsCanBackup = false;

            // ui_player is stopped only when the content mode is something other than None; Close
            // sets it back to None.
            if (Quickplayui.QuickPlaycontent.Mode != Define.QuickPlayContent.ContentMode.None)
            {
                ui_player.Stop();
            }
            Quickplayui.QuickPlaycontent.PlayPercent = 0;
            Quickplayui.IsMediaControl = false;
            this.button_close.IsEnabled = false;
            this.button_changeplaytime.IsEnabled = false;
            // The download begins about one second later, in m_TimerPlay_Tick.
            m_TimerPlay.Start();
        }

        /// <summary>
        /// user control load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = Quickplayui;

            if (Quickplayui == null)
            {
                Quickplayui = new UIData.QuickPlayUI();
                Quickplayui.Localization = LocaLization.Create();
                Quickplayui.QuickPlaycontent = new Define.QuickPlayContent();
            }

            // Only the first load builds the database; later Loaded events reuse it.
            if (m_DB == null)
            {
                if (!string.IsNullOrEmpty(SQLiteFile))
                {
                    if (File.Exists(SQLiteFile))
                    {
                        m_DB = new DataBase();
                        m_DB.InitSQLite(SQLiteFile);
                    }
                }

                if (m_DB == null)
                {
                    m_DB = new DataBase();
                    m_DB.InitMySQL();
                }
            }


            // DBSavePath is refreshed from the database snapshot setting on every load.
            string snappath = "";
            m_DB.GetSnapshotPath(out snappath);
            Quickplayui.QuickPlaycontent.DBSavePath = snappath;


            try
            {
                // Recursive delete of a folder relative to the current directory. A missing folder
                // throws, and the exception is only logged.
                Directory.Delete("QuickPlayFolder", true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            this.ui_zoomplayer.IsAutoReplay = IsAutoReplay;
            this.ui_zoomplayer.SetScale(new Size(0, 0));

            m_ThreadAVC2AVI = new BackgroundWorker();
            m_ThreadAVC2AVI.DoWork += new DoWorkEventHandler(m_ThreadAVC2AVI_DoWork);
            m_ThreadAVC2AVI.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadAVC2AVI_RunWorkerCompleted);
        }

        void m_ThreadAVC2AVI_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An empty or null result counts as success. m_ThreadAVC2AVI_DoWork in this class
            // never sets e.Result.
            var msg = (string)e.Result;
            if (string.IsNullOrEmpty(msg))
            {
                // Invoke runs the switch on the UI thread. OpenClientPlay reopens ui_zoomplayer on
                // the AVI at the current PlayPercent and sets Playback mode, and only then are
                // backup and change-time enabled.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    OpenClientPlay(Quickplayui.QuickPlaycontent.PlayPercent);
                    Quickplayui.IsCanBackup = true;
                    button_changeplaytime.IsEnabled = true;
                    this.ui_zoomplayer.Visibility = Visibility.Visible;
                }));

                // The automatic backup runs after the switch to the AVI. A failed copy is logged
                // and playback is left as it is.
                if (IsAutoBackupToFolder == true)
                {
                    try
                    {
                        this.CopyToBackup();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
            else
            {
                Trace.WriteLine(msg);
            }
        }

        void m_ThreadAVC2AVI_DoWork(object sender, DoWorkEventArgs e)
        {
            // The AVI name is Savepath followed by the start and end times in yyyyMMdd_HHmmss
            // form, joined by a hyphen. Nothing is added after Savepath, so it must end with its
            // own separator.
            try
            {
                //---取得AVC2AVI元件
                Quickplayui.QuickPlaycontent.FileName_AVI = string.Format("{0}{1}-{2}.avi", Quickplayui.QuickPlaycontent.Savepath, Quickplayui.QuickPlaycontent.StartTime.ToString("yyyyMMdd_HHmmss", DateTimeFormatInfo.InvariantInfo), Quickplayui.QuickPlaycontent.EndTime.ToString("yyyyMMdd_HHmmss", DateTimeFormatInfo.InvariantInfo));
                Thread.Sleep(1000);
                CQAVITestODS conversion = new CQAVITestODS();
                // SaveAVC runs before FileName1 is read, and FileName1 is the only input the
                // conversion is given.
                Quickplayui.QuickPlaycontent.SaveAVC();
                conversion.AVCs.Add(Quickplayui.QuickPlaycontent.FileName1);
                conversion.OutputAVI = Quickplayui.QuickPlaycontent.FileName_AVI;

                AVC2AVI_Interop.AVC2AVI converter = new AVC2AVI_Interop.AVC2AVI();
                converter.OnProgress += new AVC2AVI_Interop.AVC2AVI.ProgressDelegate(av_OnProgress);
                // Passes a text file name and a five-minute TimeSpan to the converter. Progress
                // reports arrive in av_OnProgress.
                converter.TransfomeAVI_NoOSD(conversion, "Play30Tr.txt", TimeSpan.FromMinutes(5));



            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            finally
            {
                // Is2AVI is cleared whether the conversion succeeds or throws. Exceptions are
                // caught here, so they never reach RunWorkerCompleted as e.Error.
                Quickplayui.QuickPlaycontent.Is2AVI = false;
            }
        }

        bool av_OnProgress(double data)
        {
            // Logs each progress value and returns true every time.
            Trace.WriteLine("av_OnProgress:" + data);
            return true;
        }

        private void slider_seek_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Ending a mouse capture in Playback mode moves ui_zoomplayer to the slider value; in
            // other modes the seek is dropped. Clearing m_IsSeek afterwards lets position reports
            // update PlayPercent again.
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.SetPos(slider_seek1.Value);
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
            }
            m_IsSeek = false;
        }

        private void slider_seek_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks a seek as started, so ui_zoomplayer_OnPlaypos stops writing the position.
            m_IsSeek = true;
        }

        private void button_clientrewind_Click(object sender, RoutedEventArgs e)
        {
            // Like the pause, fast and snapshot buttons, this acts only in Playback mode.
            // OpenClientPlay is the only place that sets Playback, once the AVI is open.
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.Rewind();
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
                default:
                    break;
            }

        }

        private void button_clientpause_Click(object sender, RoutedEventArgs e)
        {
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.Pause();
                    break;
                case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback:
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
                default:
                    break;
            }
        }

        private void button_clientfast_Click(object sender, RoutedEventArgs e)
        {
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.FastForword();
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
                default:
                    break;
            }

        }

        private void button_clientsnap_Click(object sender, RoutedEventArgs e)
        {
            // Only Playback mode takes a snapshot, and it goes to QuickPlaycontent.SnapPath.
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Playback:
                    
                    this.ui_zoomplayer.SnapShot(this.Quickplayui.QuickPlaycontent.SnapPath);
                    break;
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
                default:
                    break;
            }

            MessageBox.Show("Snapshot Success");

        }

        ///// <summary>
        ///// 開啟用戶端撥放
        ///// </summary>
        ///// <param name="pos"></param>
        private void OpenClientPlay(int pos = 0)
        {

            try
            {


                // pos is a PlayPercent value, so the AVI resumes near where the MP4 had reached.
                // Switching to Playback mode is what enables the transport, seek and snapshot
                // handlers.
                this.ui_zoomplayer.Visibility = Visibility.Visible;
                ui_zoomplayer.SetFile(Quickplayui.QuickPlaycontent.FileName_AVI, pos, true);
                Quickplayui.QuickPlaycontent.IsDownload = false;

                Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.Playback;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }

        }

        /// <summary>
        /// 開始播放按鈕事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_play_Click(object sender, RoutedEventArgs e)
        {
            // In wait-replay mode a press re-arms m_TimerPlay for another download, the download
            // modes ignore the press, and Playback resumes ui_zoomplayer.
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    m_IsSeek = false;
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.Play();
                    break;
                case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlaybackWaitReplay:
                    m_TimerPlay.Start();
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// 顯示選擇通道
        /// </summary>
        void ShowSelectChannel()
        {
            #region 選擇通道重加資料
            // Lists the device's channels with their cached preview frames and shows the picker
            // grid in place of the player. Listbox_selectchannel_SelectionChanged then downloads
            // the chosen channel.
            Quickplayui.SelectList.Clear();

            // Cameras sharing the current IP and port, sorted by Device_id in ascending order.
            var matches = from v in m_DB.m_List where (v.IP == Quickplayui.QuickPlaycontent.IP && v.Port == Quickplayui.QuickPlaycontent.Port) select v;
            var sortedMatches = from p in matches orderby p.Device_id ascending select p;
            var channels = sortedMatches.ToList();


            Quickplayui.SelectList.Clear();
            this.Listbox_selectchannel.SelectedIndex = -1;
            // Preview images are read from tempSnap\ plus Deiveid under the application base. A
            // missing or unreadable folder leaves the dictionary empty, and the channels then have
            // no image.
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "tempSnap\\" + Quickplayui.QuickPlaycontent.Deiveid + "\\";
            Dictionary<string, string> previewFiles = new Dictionary<string, string>();

            try
            {
                if (Directory.Exists(path))
                {
                    List<string> fileNames = Directory.GetFiles(path).ToList();
                    foreach (var file in fileNames)
                    {
                        // The key is the file's name, so "...\3.jpg" becomes "3.jpg" and
                        // "...\13.jpg" becomes "13.jpg", as the lookup below builds them.
                        previewFiles.Add(Path.GetFileName(file), file);
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }


            foreach (var camera in channels)
            {


                // The entry whose Channel is "/ch0" is left out of the list.
                if (camera.Channel != "/ch0")
                {
                    // Drops the first three characters, so "/ch3" gives 3 and then the name 3.jpg.
                    // Channel needs at least three characters or Remove throws, and this code is
                    // outside the try. If the rest does not parse, the camera is still listed,
                    // just without an image.
                    string channelText = camera.Channel.Remove(0, 3);

                    int ch;

                    if (int.TryParse(channelText, out ch))
                    {
                        string imageName = ch + ".jpg";

                        if (previewFiles.ContainsKey(imageName))
                        {

                            // The whole file is read into a buffer and closed by the using block,
                            // so the BitmapImage decodes from memory rather than from the file.
                            using (System.IO.BinaryReader reader = new System.IO.BinaryReader(System.IO.File.Open(previewFiles[imageName], System.IO.FileMode.Open)))
                            {
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(previewFiles[imageName]);
                                byte[] buffer = reader.ReadBytes((int)fileInfo.Length);
                                reader.Close();


                                BitmapImage image = new BitmapImage();
                                // BitmapImage.BeginInit() and EndInit() must
                                // surround any property initialization. 
                                image.BeginInit();
                                image.StreamSource = new MemoryStream(buffer);
                                image.EndInit();
                                image.CacheOption = BitmapCacheOption.OnLoad;

                                camera.PreviewImage = image;
                            }
                        }
                    }






                    Quickplayui.SelectList.Add(camera);
                }
            }

            // ui_zoomplayer is hidden while the grid shows. Setting SelectEnable to true lets the
            // next selection in the list start a download.
            this.ui_zoomplayer.Visibility = Visibility.Hidden;
            grid_selectchannel.Visibility = System.Windows.Visibility.Visible;
            Quickplayui.SelectEnable = true;

            #endregion
        }

        /// <summary>
        /// 關閉
        /// </summary>
        void Close()
        {
            // All the UI steps share one try, so a player that fails to stop still lets the state
            // reset below run.
            try
            {
                this.m_TimerSeek.Stop();
                this.ui_zoomplayer.Stop();
                Quickplayui.QuickPlaycontent.IsClientPlay = Quickplayui.QuickPlaycontent.IsDownload = false;
                grid_selectchannel.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            // The flags are set again outside the try so they are cleared even when the block
            // above threw before reaching them.
            Quickplayui.QuickPlaycontent.IsClientPlay = false;
            Quickplayui.QuickPlaycontent.IsDownload = false;
            Quickplayui.QuickPlaycontent.Mode = Define.QuickPlayContent.ContentMode.None;
            Quickplayui.QuickPlaycontent.PlayPercent = Quickplayui.QuickPlaycontent.DownloadPercent = 0;
            Quickplayui.QuickPlaycontent.DownloadPlayPercent = 0;
            Quickplayui.QuickPlaycontent.OnlyDownloadProgress = Quickplayui.QuickPlaycontent.OnlyDownload = 0;
            // Listeners are told after every percent is zeroed and the mode is None, and before
            // the files are deleted.
            if (OnCloseTimeline != null)
            {
                OnCloseTimeline(this, new EventArgs());
            }

            //--關閉
            DeleteFile();

        }

        void DeleteFile()
        {
            // FileName, FileName1, FileName2 and FileName_AVI each get their own try, so one file
            // that cannot be deleted does not stop the others. File.Exists returns false for a
            // null or empty name.
            try
            {
                if (File.Exists(Quickplayui.QuickPlaycontent.FileName))
                {
                    File.Delete(Quickplayui.QuickPlaycontent.FileName);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            try
            {
                if (File.Exists(Quickplayui.QuickPlaycontent.FileName1))
                {
                    File.Delete(Quickplayui.QuickPlaycontent.FileName1);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            try
            {
                if (File.Exists(Quickplayui.QuickPlaycontent.FileName2))
                {
                    File.Delete(Quickplayui.QuickPlaycontent.FileName2);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            try
            {
                if (File.Exists(Quickplayui.QuickPlaycontent.FileName_AVI))
                {
                    File.Delete(Quickplayui.QuickPlaycontent.FileName_AVI);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();


        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses whose sender is a SeekBar1 are never forwarded as OnQuickPlayMosueDown.
            if (sender is SeekBar1)
            {
                return;
            }

            if (CanDrag)
            {
                if (OnQuickPlayMosueDown != null)
                {
                    OnQuickPlayMosueDown(this, e);
                }
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {


            if (CanDrag)
            {
                if (OnQuickPlayMosueDown != null)
                {
                    OnQuickPlayMosueDown(this, e);
                }
            }
        }

        /// <summary>
        /// 等比例按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_zoom_Click(object sender, RoutedEventArgs e)
        {
            switch (Quickplayui.Mode)
            {
                // In Preview mode this button starts the download path. It resets the play state,
                // locks and hides the change-time button, locks close, switches to Downlaod and
                // arms m_TimerPlay.
                case UIData.QuickPlayUI.EnumMode.Preview:

                    //--開啟播放器預覽
                    Quickplayui.QuickPlaycontent.PlayPercent = 0;
                    Quickplayui.IsMediaControl = false;
                    this.button_close.IsEnabled = false;
                    this.button_changeplaytime.IsEnabled = false;
                    m_TimerSeek.Stop();
                    Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.Downlaod;
                    this.button_changeplaytime.Visibility = Visibility.Collapsed;
                    m_TimerPlay.Start();
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    // In Playback mode the button only flips ShowZoom.
                    Quickplayui.QuickPlaycontent.ShowZoom = !Quickplayui.QuickPlaycontent.ShowZoom;
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
                default:
                    break;
            }
        }

        private void ui_zoomplayer_OnPlaypos(double percent)
        {
            if (!m_IsSeek)
            {
                // percent is on a 0 to 100 scale. With a 10-minute range and percent 25, ticks is
                // range/100*25, so PlayTime lands 2 minutes 30 seconds after StartTime.
                // PlayPercent keeps only the truncated whole number.
                Quickplayui.QuickPlaycontent.PlayPercent = (int)percent;
                double ticks;
                ticks = Quickplayui.QuickPlaycontent.EndTime.Ticks - Quickplayui.QuickPlaycontent.StartTime.Ticks;
                ticks = ticks / 100 * percent;
                Quickplayui.QuickPlaycontent.PlayTime = Quickplayui.QuickPlaycontent.StartTime.AddTicks((long)ticks);
            }
        }

        /// <summary>
        /// 選擇選項事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Listbox_selectchannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectEnable is true only from ShowSelectChannel until the first pick, so each
            // showing of the grid leads to one download.
            if (Quickplayui.SelectEnable)
            {
                QuickPlay.DB.CameraData camera = (QuickPlay.DB.CameraData)Listbox_selectchannel.SelectedItem;
                int channel;
                // Uses the same three-character strip as ShowSelectChannel. If parsing fails,
                // Channel keeps its old value, but the download still starts.
                if (int.TryParse(camera.Channel.Remove(0, 3), out channel))
                {
                    Quickplayui.QuickPlaycontent.Channel = channel;
                }

                Quickplayui.SelectEnable = false;
                Quickplayui.QuickPlaycontent.DeviceName = camera.DeviceName;
                this.m_TimerPlay.Start();
                this.grid_selectchannel.Visibility = System.Windows.Visibility.Collapsed;
                this.ui_zoomplayer.Visibility = Visibility.Visible;
            }
        }

        void CopyToBackup()
        {

            // Nothing is copied while the AVI does not exist. Otherwise it goes under the database
            // backup path with its own name, so a backup path X and a file a.avi give X\a.avi,
            // overwriting any file already there.
            if (File.Exists(Quickplayui.QuickPlaycontent.FileName_AVI))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(Quickplayui.QuickPlaycontent.FileName_AVI);
                string backuppath = "";
                this.m_DB.GetBackupPath(out backuppath);
                backuppath = backuppath + "\\" + fi.Name;
                File.Copy(Quickplayui.QuickPlaycontent.FileName_AVI, backuppath, true);
            }
        }

        private void button_backup_Click(object sender, RoutedEventArgs e)
        {
            // The success box shows only when CopyToBackup returns without throwing; a failure is
            // only logged.
            try
            {
                CopyToBackup();

                MessageBox.Show("Backup Success");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }

        private void slider_seek1_OnDragEnd(object sender, RoutedEventArgs e)
        {
            // Works the same way as slider_seek_LostMouseCapture: the position is applied only in
            // Playback mode, then m_IsSeek is cleared.
            switch (Quickplayui.Mode)
            {
                case UIData.QuickPlayUI.EnumMode.Preview:
                    break;
                case UIData.QuickPlayUI.EnumMode.Playback:
                    this.ui_zoomplayer.SetPos(slider_seek1.Value);
                    break;
                case UIData.QuickPlayUI.EnumMode.Downlaod:
                    break;
            }
            m_IsSeek = false;

        }

        private void slider_seek1_OnDragBegin(object sender, RoutedEventArgs e)
        {
            m_IsSeek = true;

        }

        private void ui_zoomplayer_OnOpenFileResult(object sender, OpenFileResultEventArgs e)
        {
            // IsClientPlay is set even when opening fails. On success the media controls are
            // enabled and the toggle shows the playing state. The fast and rewind buttons follow
            // the two m_IsShow flags, which Start sets false and nothing in this class sets true
            // again.
            Quickplayui.QuickPlaycontent.IsClientPlay = true;
            if (e.Result)
            {
                Quickplayui.IsMediaControl = true;
                this.togglebutton_playpause.IsChecked = true;
                this.button_clientfast.Visibility = m_IsShowForwardInZommPlayer ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.button_clientrewind.Visibility = m_IsShowRewindInZommPlayer ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                // On failure the error text is shown through Message.
                Quickplayui.Message = e.Error.Message;
            }
        }

        private void ui_zoomplayer_OnPlayDirectionChange(object sender, PlayDirectionEventArgs e)
        {
            // Both fast-forward and rewind put the toggle into its checked, playing state.
            switch (e.Direction)
            {
                case PlayDirectionEventArgs.Directions.FF:
                    this.togglebutton_playpause.IsChecked = true;
                    break;
                case PlayDirectionEventArgs.Directions.RR:
                    this.togglebutton_playpause.IsChecked = true;
                    break;
            }
        }

        private void togglebutton_playpause_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's new state picks the action. Checked plays in Playback or re-arms the
            // download timer in wait-replay; unchecked pauses, and only in Playback.
            ToggleButton button = sender as ToggleButton;
            if (button != null)
            {
                //判斷如果是按下 作用是播放
                if (button.IsChecked == true)
                {

                    switch (Quickplayui.Mode)
                    {
                        case UIData.QuickPlayUI.EnumMode.Preview:
                            m_IsSeek = false;
                            break;
                        case UIData.QuickPlayUI.EnumMode.Playback:
                            ui_zoomplayer.Play();
                            break;
                        case UIData.QuickPlayUI.EnumMode.Downlaod:
                            break;
                        case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback:
                            break;
                        case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlaybackWaitReplay:
                            m_TimerPlay.Start();
                            break;
                        default:
                            break;
                    }

                }
                else//如果按下是暫離
                {

                    switch (Quickplayui.Mode)
                    {
                        case UIData.QuickPlayUI.EnumMode.Preview:
                            break;
                        case UIData.QuickPlayUI.EnumMode.Playback:
                            ui_zoomplayer.Pause();
                            break;
                        case UIData.QuickPlayUI.EnumMode.Downlaod:

                            break;
                        case UIData.QuickPlayUI.EnumMode.OnlyDownloadPlayback:
                            break;
                    }
                }
            }

        }

        private void button_changeplaytime_Click(object sender, RoutedEventArgs e)
        {

            //--關閉目前播放
            this.m_TimerSeek.Stop();
            // Playback stops and all temporary files are deleted before the dialog opens, so the
            // old clip is gone whichever way the dialog ends.
            ui_zoomplayer.Stop();
            DeleteFile();
            //* 改用控制grid方式 才不會畫面黏住
            ui_zoomplayer.Visibility = System.Windows.Visibility.Hidden;
            Window_ChangePrePostTime PPWin = new Window_ChangePrePostTime();
            // The dialog starts from the current PlayTime, and its PreTime and PostTime become the
            // new range.
            PlaybackSkin.UI.ChangePrePostAlramUI ui = new PlaybackSkin.UI.ChangePrePostAlramUI(Quickplayui.QuickPlaycontent.PlayTime);
            PPWin.ui_chnageprepost.DataContext = ui;
            if (PPWin.ShowDialog() == true)
            {
                // PlayTime and StartTime both move to PreTime, and the backup list is replaced by
                // the single new range that the private Start and the next download rely on.
                Quickplayui.QuickPlaycontent.PlayTime = Quickplayui.QuickPlaycontent.StartTime = ui.PreTime;
                Quickplayui.QuickPlaycontent.EndTime = ui.PostTime;
                m_BackupList.Clear();
                m_BackupList.Add(new QRecordService.Define.RecordData(ui.PreTime, ui.PostTime, ""));
                Quickplayui.Mode = UIData.QuickPlayUI.EnumMode.Downlaod;
                ui_zoomplayer.Visibility = System.Windows.Visibility.Hidden;
                this.Start();
            }
            else
            {
                // Cancelling closes the whole view, because the old clip has already been deleted.
                Close();
            }

        }

        private void ui_zoomplayer_VideoEnd(object sender, RoutedEventArgs e)
        {
            // At the end of the video the toggle returns to paused, and the position goes back to
            // StartTime at 0 percent.
            this.togglebutton_playpause.IsChecked = false;
            Quickplayui.QuickPlaycontent.PlayPercent = 0;
            Quickplayui.QuickPlaycontent.PlayTime = Quickplayui.QuickPlaycontent.StartTime;
        }

        private void egx_OnPlaybackOpened(object sender, RoutedEventArgs e)
        {
            // Clears the busy state and marks the content as downloading. The queued block enables
            // close, and enables change-time only in Downlaod mode, so the OnlyDownload modes keep
            // it locked.
            Quickplayui.IsBusy = false;
            Quickplayui.QuickPlaycontent.IsDownload = true;
            Quickplayui.Message = "";


            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.Quickplayui.Mode == UIData.QuickPlayUI.EnumMode.Downlaod)
                {
                    button_changeplaytime.IsEnabled = true;
                }

                this.button_close.IsEnabled = true;
                ui_player.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        private void ui_player_OnDownloadProgress(object obj, int progress)
        {

            // Progress 100 ends the download: ui_player stops, and ui_zoomplayer plays the
            // temporary MP4 from the current PlayPercent while the AVI is built. Lower values only
            // update DownloadPercent.
            if (progress == 100)
            {
                ui_player.Stop();
                Quickplayui.QuickPlaycontent.IsClientPlay = true;
                Quickplayui.QuickPlaycontent.IsDownload = false;

                // Invoke runs the player switch and the button changes on the UI thread before the
                // worker is started.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    ui_player.Visibility = System.Windows.Visibility.Collapsed;
                    ui_zoomplayer.Visibility = System.Windows.Visibility.Visible;

                    ui_zoomplayer.SetFile(m_TempRecordMP4, Quickplayui.QuickPlaycontent.PlayPercent, false);
                    button_changeplaytime.IsEnabled = true;
                    this.button_close.IsEnabled = true;
                }));

                // The clip is also converted to AVI (the file that is backed up, so the backup button shows once it
                // is made), which then plays from where the clip is.
                if (!m_ThreadAVC2AVI.IsBusy)
                {
                    // FileName points at the temporary MP4 so DeleteFile removes it later. A
                    // completion that arrives while a conversion is still running starts no second
                    // one.
                    Quickplayui.QuickPlaycontent.FileName = m_TempRecordMP4;
                    Quickplayui.QuickPlaycontent.Is2AVI = true;
                    m_ThreadAVC2AVI.RunWorkerAsync();
                }

                this.Quickplayui.IsBusy = false;

            }
            else
            {
                Quickplayui.QuickPlaycontent.DownloadPercent = progress;
            }
        }

        private void ui_player_OnPlayTimeChange(object obj, RenreLixElement_Interop.QRecordPlayback.PlayStates status, DateTime playtime)
        {
            // Every time report enables close on the UI thread and clears the busy state.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.button_close.IsEnabled = true;
            }));

            Quickplayui.IsBusy = false;

            // rangeTicks is the requested span. With a 12-minute range and an offset of 3 minutes,
            // PlayPercent is 100*3/12 = 25 in integer math, and PlayTime is StartTime plus 3
            // minutes. A zero range throws DivideByZeroException; that and any range error from
            // AddYears are only logged.
            long rangeTicks = (Quickplayui.QuickPlaycontent.EndTime - Quickplayui.QuickPlaycontent.StartTime).Ticks;
            long offsetTicks;
            try
            {
                offsetTicks = playtime.AddYears(-1600).Ticks;
                Quickplayui.QuickPlaycontent.PlayPercent = (int)(100 * offsetTicks / rangeTicks);
                Quickplayui.QuickPlaycontent.PlayTime = Quickplayui.QuickPlaycontent.StartTime.AddTicks(offsetTicks);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.StackTrace);
                Trace.WriteLine(ex.Message);
            }
        }

    }
}
