/*
 * Hosts playback of recorded video from a remote device inside WPF, driving a native playback
 * object through the CQEagleEyesPlayback interop calls and keeping its handle in m_Obj. Callers
 * set the connection and time-range properties and then call OpenCGI or OpenDownload. Each starts
 * a background worker that builds an OpenData record, closes and destroys any earlier native
 * object, creates a new one, registers the frame callback and opens it. The native side then calls
 * OnVideoFrameDelegate for each frame, which copies pixels into a shared WriteableBitmap, waits
 * for the first frame past the requested time before raising PlaybackOpened, and then raises
 * PlaybackChange with progress. Close tears the object down on a worker, either waiting on
 * m_CloseEvent or not; m_RenderLock makes frame drawing skip while teardown runs.
 */
using EagleEyesPlayback_Interop.SDK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Diagnostics;

namespace EagleEyesPlayback_Interop
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public object Param { get; set; }
        /// <summary>
        /// Selects the open mode (bDownloadMethod 0 when true, 1 when false) and, for CGI playback,
        /// whether frame time is read from stServerTime or from stPlaybackStatus.time.
        /// </summary>
        public bool IsCamera { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }

        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Channel { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public bool Display { get; set; }
        /// <summary>
        /// Output path for OpenDownload; its parent directory is created on the worker if missing.
        /// </summary>
        public string DownalodAVC { get; set; }
        /// <summary>
        /// The Snap* values are copied into the native snapshot settings only when this is true;
        /// otherwise a default OpenData_Snapshot is passed.
        /// </summary>
        public bool SnapEnable { get; set; }
        public int SnapWidth { get; set; }
        public int SnapHeight { get; set; }
        public int SnapInterval { get; set; }


        public bool SnapKeppAspration { get; set; }
        public string SnapFolder { get; set; }
        public string SnapPrefix { get; set; }

        /// <summary>
        /// Defaults to true; every change runs IsEnableZoomFunctionChange, which copies the new
        /// value into m_IsEnableZoomFunction.
        /// </summary>
        public static readonly DependencyProperty IsEnableZoomFunctionProperty = DependencyProperty.Register("IsEnableZoomFunction", typeof(bool), typeof(UserControl1), new PropertyMetadata(true, new PropertyChangedCallback(IsEnableZoomFunctionChange)));
        //目前是否支援放大縮小
        [Category("EagleEyesPlayback_Interop")]
        public bool IsEnableZoomFunction
        {
            get { return (bool)GetValue(IsEnableZoomFunctionProperty); }
            set { SetValue(IsEnableZoomFunctionProperty, value); }
        }

        /// <summary>
        /// Static change callback; the type check guards the cast before the instance refresh.
        /// </summary>
        private static void IsEnableZoomFunctionChange(DependencyObject obj, System.Windows.DependencyPropertyChangedEventArgs args)
        {
            if (obj is UserControl1)
            {
                ((UserControl1)obj).UpdateIsEnableZoomFunction();
            }
        }


        public delegate void PlaybackChangeEventHandler(object sender, CQPlaybackChangeEventArgs e);
        /// <summary>
        /// Every routed event here uses Direct routing, so only handlers attached to this control
        /// receive it, through the add/remove accessors below.
        /// </summary>
        public static readonly RoutedEvent PlaybackChangeEvent = EventManager.RegisterRoutedEvent("PlaybackChange", RoutingStrategy.Direct, typeof(PlaybackChangeEventHandler), typeof(UserControl1));
        public event PlaybackChangeEventHandler OnPlaybackChange
        {
            add { AddHandler(PlaybackChangeEvent, value); }
            remove { RemoveHandler(PlaybackChangeEvent, value); }
        }

        public static readonly RoutedEvent PlaybackOpenedEvent = EventManager.RegisterRoutedEvent("PlaybackOpened", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(UserControl1));
        public event RoutedEventHandler OnPlaybackOpened
        {
            add { AddHandler(PlaybackOpenedEvent, value); }
            remove { RemoveHandler(PlaybackOpenedEvent, value); }
        }

        public delegate void PlaybackErrorEventHandler(object sender, CQPlaybackErrorArgs e);
        /// <summary>
        /// One instance is reused for every error; ErrorCode is overwritten before each raise.
        /// </summary>
        private CQPlaybackErrorArgs m_PlaybackErrorArgs = new CQPlaybackErrorArgs(PlaybackErrorEvent);

        public static readonly RoutedEvent PlaybackErrorEvent = EventManager.RegisterRoutedEvent("PlaybackError", RoutingStrategy.Direct, typeof(PlaybackErrorEventHandler), typeof(UserControl1));
        public event PlaybackErrorEventHandler OnPlaybackError
        {
            add { AddHandler(PlaybackErrorEvent, value); }
            remove { RemoveHandler(PlaybackErrorEvent, value); }
        }

        public static readonly RoutedEvent PlaybackClosedEvent = EventManager.RegisterRoutedEvent("PlaybackClosed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(UserControl1));
        public event RoutedEventHandler OnPlaybackClosed
        {
            add { AddHandler(PlaybackClosedEvent, value); }
            remove { RemoveHandler(PlaybackClosedEvent, value); }
        }

        public static readonly RoutedEvent PlaybackEndEvent = EventManager.RegisterRoutedEvent("PlaybackEnd", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(UserControl1));
        public event RoutedEventHandler OnPlaybackEnd
        {
            add { AddHandler(PlaybackEndEvent, value); }
            remove { RemoveHandler(PlaybackEndEvent, value); }
        }

        public delegate void DownloadMessageEventHandler(object sender, CQDownloadMessageEventArgs e);
        public static readonly RoutedEvent DownloadMessageEvent = EventManager.RegisterRoutedEvent("DownloadMessage", RoutingStrategy.Direct, typeof(DownloadMessageEventHandler), typeof(UserControl1));
        public event DownloadMessageEventHandler OnDownloadMessage
        {
            add { AddHandler(DownloadMessageEvent, value); }
            remove { RemoveHandler(DownloadMessageEvent, value); }
        }
        /// <summary>
        /// Handle of the current native playback object, IntPtr.Zero when none is open; the open
        /// workers replace it and the close workers reset it to zero.
        /// </summary>
        private IntPtr m_Obj;

        /// <summary>
        /// Cached copy read by Snaphot; it is refreshed by the property-change callback and again
        /// on Loaded.
        /// </summary>
        private bool m_IsEnableZoomFunction = false;
        private void UpdateIsEnableZoomFunction()
        {
            m_IsEnableZoomFunction = IsEnableZoomFunction;
        }

        BackgroundWorker m_Thread_Open;
        BackgroundWorker m_Thread_OpenDownload;
        BackgroundWorker m_Thread_Close;
        BackgroundWorker m_Thread_Close1;
        BackgroundWorker m_Thread_Close2;
        /// <summary>
        /// Queue drained from the front by m_Thread_Close, closing and destroying each handle in
        /// turn.
        /// </summary>
        List<IntPtr> m_ClosePtr = new List<IntPtr>();
        /// <summary>
        /// None makes OnVideoFrameDelegate drop frames; CGI and Download choose which timestamps
        /// decide the first frame.
        /// </summary>
        private enum PlaybackTypes { None, CGI, Download }
        /// <summary>
        /// Set by m_Thread_Close1 when its teardown finishes; Close(true) blocks on it.
        /// </summary>
        AutoResetEvent m_CloseEvent = new AutoResetEvent(false);

        /// <summary>
        /// True means PlaybackEnd has already fired (or nothing is open); the open methods clear it
        /// so the next end code fires the event once.
        /// </summary>
        private bool m_IsPlayEnd = true;
        /// <summary>
        /// Held during teardown; the frame callback only draws when it can take this lock without
        /// waiting.
        /// </summary>
        private object m_RenderLock = new object();
        public UserControl1()
        {
            InitializeComponent();

            m_Thread_Open = new BackgroundWorker();
            m_Thread_Open.DoWork += m_Thread_Open_DoWork;

            m_Thread_OpenDownload = new BackgroundWorker();
            m_Thread_OpenDownload.DoWork += m_Thread_OpenDownload_DoWork;

            m_Thread_Close = new BackgroundWorker();
            m_Thread_Close.DoWork += m_Thread_Close_DoWork;
            m_Thread_Close.RunWorkerCompleted += m_Thread_Close_RunWorkerCompleted;

            m_Thread_Close1 = new BackgroundWorker();
            m_Thread_Close1.DoWork += m_Thread_Close1_DoWork;

            m_Thread_Close2 = new BackgroundWorker();
            m_Thread_Close2.DoWork += m_Thread_Close2_DoWork;
            m_Thread_Close2.RunWorkerCompleted += m_Thread_Close2_RunWorkerCompleted;

            // The delegates are kept in fields so they stay referenced while the native side holds
            // the callbacks given in the open workers.
            vv = new CQEagleEyesPlayback.VideoFrameDelegate(OnVideoFrameDelegate);
            m_DownloadMessageDelegate = new CQEagleEyesPlayback.DownloadMessageDelegate(OnDownloadMessgae);
        }

        /// <summary>
        /// Completion of the non-waiting close: raises PlaybackClosed, then collapses both image
        /// elements, which Close had only set to Hidden.
        /// </summary>
        void m_Thread_Close2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(PlaybackClosedEvent));
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.img.Visibility = System.Windows.Visibility.Collapsed;
                this.ui_zoomimg.Visibility = System.Windows.Visibility.Collapsed;
            }));
        }


        /// <summary>
        /// Holds m_RenderLock through close, destroy and a one-second sleep, so frame callbacks in
        /// that window skip drawing instead of touching a dying object.
        /// </summary>
        void m_Thread_Close2_DoWork(object sender, DoWorkEventArgs e)
        {
            System.Threading.Monitor.Enter(m_RenderLock);
            if (e.Argument is IntPtr)
            {
                IntPtr obj = (IntPtr)e.Argument;
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(obj);
                
                m_Obj = IntPtr.Zero;

                Thread.Sleep(1000);
            }
            System.Threading.Monitor.Exit(m_RenderLock);
        }

        /// <summary>
        /// Takes no lock itself because Close(true) holds m_RenderLock while it waits on this
        /// worker.
        /// </summary>
        void m_Thread_Close1_DoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is IntPtr)
            {
                IntPtr obj = (IntPtr)e.Argument;
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(obj);

                m_Obj = IntPtr.Zero;

                Thread.Sleep(1000);
            }
            // Signalled whether or not an IntPtr was passed, so the waiting Close call is always
            // released.
            m_CloseEvent.Set();
        }

        /// <summary>
        /// Raises PlaybackClosed once the queued handles are drained.
        /// </summary>
        void m_Thread_Close_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(PlaybackClosedEvent));
        }

        void m_Thread_Close_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each handle is closed, then destroyed, and only then removed, so the list empties in
            // order.
            while (m_ClosePtr.Count > 0)
            {
                IntPtr obj = m_ClosePtr[0];
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(obj);
                m_ClosePtr.RemoveAt(0);
            }
        }

        /// <summary>
        /// Worker for OpenDownload: builds the open parameters from the public properties at run
        /// time, so changes made after the call but before this runs are used.
        /// </summary>
        void m_Thread_OpenDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            OpenData df = new OpenData();
            df.ip = IP;

            df.port = Port;
            df.account = Account;
            df.password = Password;

            df.channel = Channel;

            df.width = VideoWidth;
            df.heigh = VideoHeight;
            df.begin_time = new SYSTEMTIME(BeginTime, true);
            df.end_time = new SYSTEMTIME(EndTime, true);
            // Camera sources get method 0, other sources 1.
            df.bDownloadMethod = IsCamera ? 0 : 1;

            // Creating the parent directory first means the native download can write to
            // DownalodAVC without handling a missing folder.
            System.IO.FileInfo fi = new System.IO.FileInfo(DownalodAVC);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            df.download_avc = DownalodAVC;


            // Left at its default values unless SnapEnable is set; the save folder is created only
            // in that case.
            OpenData_Snapshot snapshot = new OpenData_Snapshot();
            if (SnapEnable)
            {
                snapshot.enable = SnapEnable;
                snapshot.width = SnapWidth;
                snapshot.height = SnapHeight;
                snapshot.interval = SnapInterval;
                snapshot.file_prefix = SnapPrefix;
                snapshot.savefolder = SnapFolder;

                if (!System.IO.Directory.Exists(snapshot.savefolder))
                {
                    System.IO.Directory.CreateDirectory(snapshot.savefolder);
                }
            }

            System.Diagnostics.Trace.WriteLine(df.ToString());

            // Frames are held back from PlaybackOpened and PlaybackChange until one passes the
            // begin time, since the flag is set before the callback is registered.
            m_IsWaitFirstFrame = true;
            m_WaitFirstTime = ((SYSTEMTIME)df.begin_time).ToDateTime();

            // An earlier object is closed and destroyed before the replacement is created, so only
            // one handle is kept in m_Obj.
            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(m_Obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(m_Obj);
            }
            m_Obj = CQEagleEyesPlayback.CQEagleEyePlayback_Create();

            CQEagleEyesPlayback.CQEagleEyePlayback_SetVideoFrame(m_Obj, vv);
            // On failure the native last-error code becomes ErrorCode and PlaybackError is raised
            // from this worker thread; no retry follows.
            if (!CQEagleEyesPlayback.CQEagleEyePlayback_OpenPlayback_Download(m_Obj, df, snapshot, this.m_DownloadMessageDelegate, this.Display))
            {
                m_PlaybackErrorArgs.ErrorCode = (ErrorCodes)CQEagleEyesPlayback.CQEagleEyePlayback_GetLastError(m_Obj);
                this.RaiseEvent(m_PlaybackErrorArgs);
            }
        }

        /// <summary>
        /// Worker for OpenCGI: same parameter build as the download path, without the output file
        /// or snapshot settings.
        /// </summary>
        void m_Thread_Open_DoWork(object sender, DoWorkEventArgs e)
        {
            OpenData df = new OpenData();
            df.ip = IP;

            df.port = Port;
            df.account = Account;
            df.password = Password;

            df.channel = Channel;

            df.width = VideoWidth;
            df.heigh = VideoHeight;
            df.begin_time = new SYSTEMTIME(BeginTime, true);
            df.end_time = new SYSTEMTIME(EndTime, true);

            df.bDownloadMethod = IsCamera ? 0 : 1;

            System.Diagnostics.Trace.WriteLine(df.ToString());

            m_WaitFirstTime = df.begin_time.ToDateTime();

            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(m_Obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(m_Obj);
            }
            m_Obj = CQEagleEyesPlayback.CQEagleEyePlayback_Create();

            // Set after Create but before SetVideoFrame, so no frame can arrive before the wait
            // state is armed.
            m_IsWaitFirstFrame = true;
            CQEagleEyesPlayback.CQEagleEyePlayback_SetVideoFrame(m_Obj, vv);
            if (!CQEagleEyesPlayback.CQEagleEyePlayback_OpenPlayback_CGI(m_Obj, df))
            {
                m_PlaybackErrorArgs.ErrorCode = (ErrorCodes)CQEagleEyesPlayback.CQEagleEyePlayback_GetLastError(m_Obj);
                this.RaiseEvent(m_PlaybackErrorArgs);
            }
        }

        CQEagleEyesPlayback.DownloadMessageDelegate m_DownloadMessageDelegate;
        /// <summary>
        /// Called by the native side with a code in lParam2; codes 1 to 3 end playback, any other
        /// code is reported as a download message.
        /// </summary>
        void OnDownloadMessgae(IntPtr obj, int lParam2, string message, int download_progress)
        {
            switch (lParam2)
            {
                case 1:
                case 2:
                case 3:
                    {
                        // Codes 1 to 3 all mean end of playback. m_IsPlayEnd makes PlaybackEnd
                        // fire once per open; OpenCGI and OpenDownload reset it.
                        if (!m_IsPlayEnd)
                        {
                            m_IsPlayEnd = true;
                            this.RaiseEvent(new RoutedEventArgs(PlaybackEndEvent));
                        }
                        break;
                    }
                default:
                    {
                        // The message is parsed into key/value pairs; only FileSaved changes the
                        // args, and the event is raised for every other message as well.
                        Dictionary<string, string> an = CQDownloadMessage.Parse(message);
                        if (an.ContainsKey("FileSaved"))
                        {
                            // If the name holds no time, the previous SnapshotFileTime is kept.
                            DateTime time;
                            if (CQDownloadMessage.TryGetFileTime(an["FileSaved"], out time))
                            {
                                m_DownalodMessgaeArgs.SnapshotFileTime = time;
                            }
                            m_DownalodMessgaeArgs.SnapshotFile = an["FileSaved"];
                        }


                        // The same args instance made by the open method is raised each time, so
                        // it also carries the latest DownalodPercent written by the frame
                        // callback.
                        this.RaiseEvent(m_DownalodMessgaeArgs);
                        break;
                    }
            }


        }
        /// <summary>
        /// While true, frames are still drawn but PlaybackChange is withheld; Seek and the open
        /// workers set it, the frame callback clears it.
        /// </summary>
        private bool m_IsWaitFirstFrame;
        /// <summary>
        /// Threshold time for the first-frame check: the begin time after an open, or the target
        /// after Seek.
        /// </summary>
        private DateTime m_WaitFirstTime;
        private PlaybackTypes m_PlaybackType = PlaybackTypes.None;

        /// <summary>
        /// Both args objects are replaced on each open and then reused for every event of that
        /// session.
        /// </summary>
        private CQPlaybackChangeEventArgs m_PlaybackArgs;
        private CQDownloadMessageEventArgs m_DownalodMessgaeArgs;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateIsEnableZoomFunction();
        }

        /// <summary>
        /// Returns true at once; the actual open runs on m_Thread_OpenDownload and failure is
        /// reported only through PlaybackError. If that worker is still busy, state is reset but no
        /// new open starts.
        /// </summary>
        public bool OpenDownload()
        {
            bool rtn = true;

            m_PlaybackType = PlaybackTypes.Download;

            m_DownalodMessgaeArgs = new CQDownloadMessageEventArgs(DownloadMessageEvent);
            m_PlaybackArgs = new CQPlaybackChangeEventArgs(PlaybackChangeEvent);
            m_IsPlayEnd = false;
            if (!m_Thread_OpenDownload.IsBusy)
                m_Thread_OpenDownload.RunWorkerAsync();

            return rtn;
        }

        /// <summary>
        /// Same pattern as OpenDownload for CGI playback; always returns true and reports failure
        /// only through PlaybackError.
        /// </summary>
        public bool OpenCGI()
        {
            m_PlaybackType = PlaybackTypes.CGI;

            m_DownalodMessgaeArgs = new CQDownloadMessageEventArgs(DownloadMessageEvent);
            m_PlaybackArgs = new CQPlaybackChangeEventArgs(PlaybackChangeEvent);
            bool rtn = true;

            m_IsPlayEnd = false;
            if (!m_Thread_Open.IsBusy)
                m_Thread_Open.RunWorkerAsync();


            return rtn;
        }

        /// <summary>
        /// Play, Pause, StepF and StepB forward to the native object only when a handle exists, and
        /// return true either way.
        /// </summary>
        public bool Play()
        {
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_Play(m_Obj);
            }

            return rtn;
        }
        public bool Pause()
        {
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_Pause(m_Obj);
            }
            return rtn;
        }

        public bool StepF()
        {
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_StepF(m_Obj);
            }

            return rtn;
        }
        public bool StepB()
        {
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_StepB(m_Obj);
            }

            return rtn;
        }
        /// <summary>
        /// In zoom mode the zoom element writes the snapshot; otherwise the plain image is rendered
        /// at its source pixel size at 96 DPI and saved as JPEG.
        /// </summary>
        public bool Snaphot(string folder)
        {
            bool rtn = true;
            if (m_IsEnableZoomFunction)
            {
                ui_zoomimg.SnapShot(folder);
                
            }
            else
            {
                try
                {
                    RenderTargetBitmap rtb = new RenderTargetBitmap((int)img.Source.Width, (int)img.Source.Height, 96, 96, PixelFormats.Pbgra32);
                    rtb.Render(img);
                    JpegBitmapEncoder pngEncoder = new JpegBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

                    string snapfolder = folder;
                    if (!System.IO.Directory.Exists(snapfolder))
                    {
                        System.IO.Directory.CreateDirectory(snapfolder);
                    }

                    // The name is local time as yyyyMMdd_HHmmss.jpg, so two snapshots within the
                    // same second target one file and File.Create overwrites the first.
                    System.IO.Stream stm = System.IO.File.Create(System.IO.Path.Combine(snapfolder, DateTime.Now.ToString("yyyyMMdd_HHmmss",System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".jpg"));
                    pngEncoder.Save(stm);
                    stm.Close();
                }
                catch (Exception ex)
                {
                    // Any failure, such as img having no source yet, is only traced; the method
                    // still returns true.
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }
            return rtn;
        }
        /// <summary>
        /// Re-arms the first-frame wait with the target time, so PlaybackChange pauses and
        /// PlaybackOpened fires again once a frame passes the target in the current direction.
        /// </summary>
        public bool Seek(DateTime time)
        {
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                m_IsWaitFirstFrame = true;
                m_WaitFirstTime = time;
                // The native seek runs on a thread-pool thread, issued twice one second apart;
                // m_Obj is read when the work item runs, not when Seek is called.
                var t = ThreadPool.QueueUserWorkItem(aa =>
                    {
                        SYSTEMTIME _st = new SYSTEMTIME(time, false);

                        CQEagleEyesPlayback.CQEagleEyePlayback_Seek(m_Obj, ref _st);
                        System.Threading.Thread.Sleep(1000);
                        CQEagleEyesPlayback.CQEagleEyePlayback_Seek(m_Obj, ref _st);
                    });

            }

            return rtn;
        }

        /// <summary>
        /// Setting None first makes the frame callback drop frames at once. With sync true, this
        /// call blocks until m_Thread_Close1 finishes and PlaybackClosed is not raised; with sync
        /// false it returns immediately and m_Thread_Close2 raises PlaybackClosed on completion.
        /// </summary>
        public bool Close(bool sync = true)
        {
            m_PlaybackType = PlaybackTypes.None;
            bool rtn = true;
            if (m_Obj != System.IntPtr.Zero)
            {
                if (sync)
                {
                    // The lock is held across WaitOne, so every frame callback in the meantime
                    // fails TryEnter and skips drawing until teardown ends.
                    System.Threading.Monitor.Enter(m_RenderLock);
                    if (m_Obj != System.IntPtr.Zero && !m_Thread_Close1.IsBusy)
                    {

                        m_Thread_Close1.RunWorkerAsync(m_Obj);
                        m_CloseEvent.WaitOne();
                    }
                    System.Threading.Monitor.Exit(m_RenderLock);
                }
                else
                {
                    if (m_Obj != System.IntPtr.Zero && !m_Thread_Close2.IsBusy)
                    {
                        m_Thread_Close2.RunWorkerAsync(m_Obj);
                    }
                }

            }
            // Both image elements are hidden on the UI thread even when no handle was open; Invoke
            // blocks a worker-thread caller until this runs.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.img.Visibility = System.Windows.Visibility.Hidden;
                this.ui_zoomimg.Visibility = System.Windows.Visibility.Hidden;
                System.Diagnostics.Trace.WriteLine("this.img.Visibility = System.Windows.Visibility.Hidden;");
            }));

            return rtn;
        }

        private CQEagleEyesPlayback.VideoFrameDelegate vv;

        /// <summary>
        /// Shared frame bitmap, created on the first frame and recreated whenever the frame size
        /// changes.
        /// </summary>
        WriteableBitmap m_WriteableBmp;
        /// <summary>
        /// Per-frame callback from the native object: updates progress, draws the frame when a
        /// buffer is present, settles the first-frame wait, then raises PlaybackChange.
        /// </summary>
        private void OnVideoFrameDelegate(System.IntPtr org, System.IntPtr pproperties, int orientation, int speed, bool canplay, int playmode)
        {



            if (m_PlaybackType == PlaybackTypes.None)
            {
                return;
            }
            try
            {
                // The properties are copied from native memory into a managed struct before any
                // field is read.
                _tagAVCPB_RAWIMAGE_PROPERTIES properties = (_tagAVCPB_RAWIMAGE_PROPERTIES)System.Runtime.InteropServices.Marshal.PtrToStructure(pproperties, typeof(_tagAVCPB_RAWIMAGE_PROPERTIES));

                // Progress is copied on every frame, including frames with no image buffer.
                m_PlaybackArgs.PlayPercent = properties.Avcpbrawillprops.bPlayPercent;
                m_PlaybackArgs.DownloadPercent = properties.Avcpbrawillprops.bDVRLoadPercent;

                if (this.m_DownalodMessgaeArgs != null)
                {
                    this.m_DownalodMessgaeArgs.DownalodPercent = properties.Avcpbrawillprops.bDVRLoadPercent;
                }

                if (properties.pbRawImageBuff != IntPtr.Zero)
                {
                    double dpiX = 96d;
                    double dpiY = 96d;
                    int width = properties.nImageWidth;
                    int height = properties.nImageHeight;
                    System.Windows.Media.PixelFormat pf = PixelFormats.Bgr24;
                    // Rounds bits up to whole bytes: Bgr24 gives (24 + 7) / 8 = 3, so a 1920-wide
                    // frame has a stride of 5760 and a 1920x1080 frame needs 6,220,800 bytes.
                    int bitsPerPixel = (pf.BitsPerPixel + 7) / 8;
                    int stride = bitsPerPixel * width;
                    // TryEnter rather than Enter: while a close holds the lock the frame is
                    // skipped instead of waiting.
                    if (System.Threading.Monitor.TryEnter(m_RenderLock))
                    {
                        // Invoke is synchronous, so the copy from pbRawImageBuff completes before
                        // this callback returns and the lock is released.
                        this.Dispatcher.Invoke(new Action(() =>
                             {
                                 // A size change drops the old bitmap; the new one is handed to
                                 // both the zoom element and img so each shows the same buffer.
                                 if (m_WriteableBmp != null && (m_WriteableBmp.PixelWidth != width || m_WriteableBmp.PixelHeight != height))
                                 {
                                     m_WriteableBmp = null;
                                 }
                                 if (m_WriteableBmp == null)
                                 {
                                     m_WriteableBmp = new WriteableBitmap(width, height, dpiX, dpiY, PixelFormats.Bgr24, null);
                                     this.ui_zoomimg.SetImage(m_WriteableBmp);


                                     img.Source = m_WriteableBmp;

                                 }

                                 m_WriteableBmp.Lock();
                                 // The byte count is width times height times 3, matching the
                                 // Bgr24 stride used above.
                                 m_WriteableBmp.WritePixels(new Int32Rect(0, 0, width, height), properties.pbRawImageBuff, properties.nImageWidth * properties.nImageHeight * 3, stride);
                                 m_WriteableBmp.Unlock();
                             }));
                        System.Threading.Monitor.Exit(m_RenderLock);
                    }

                    Orientations o = (Orientations)orientation;

                    // The wait clears only in Play mode. CGI forward uses stServerTime for cameras
                    // and stPlaybackStatus.time otherwise, and CGI rewind always uses the playback
                    // time; Download uses stServerTime both ways. Comparisons are strict: with a
                    // threshold of 10:00:00, a forward frame stamped 10:00:00 keeps waiting and
                    // one at 10:00:01 clears it.
                    if (m_IsWaitFirstFrame)
                    {
                        if (playmode == (int)PlayModes.Play)
                        {
                            switch (m_PlaybackType)
                            {
                                case PlaybackTypes.CGI:
                                    {
                                        if (o == Orientations.Forward)
                                        {

                                            if (IsCamera)
                                            {
                                                if (properties.Avcpbrawillprops.stServerTime.ToDateTime() > m_WaitFirstTime)
                                                {
                                                    m_IsWaitFirstFrame = false;
                                                }
                                            }
                                            else
                                            {
                                                if (properties.Avcpbrawillprops.stPlaybackStatus.time.ToDateTime() > m_WaitFirstTime)
                                                {
                                                    m_IsWaitFirstFrame = false;
                                                }
                                            }
                                        }
                                        else if (o == Orientations.Rewind)
                                        {
                                            if (properties.Avcpbrawillprops.stPlaybackStatus.time.ToDateTime() < m_WaitFirstTime)
                                            {
                                                m_IsWaitFirstFrame = false;
                                            }
                                        }
                                    }
                                    break;
                                case PlaybackTypes.Download:
                                    {
                                        if (o == Orientations.Forward)
                                        {
                                            if (properties.Avcpbrawillprops.stServerTime.ToDateTime() > m_WaitFirstTime)
                                            {
                                                m_IsWaitFirstFrame = false;
                                            }

                                        }
                                        else if (o == Orientations.Rewind)
                                        {
                                            if (properties.Avcpbrawillprops.stServerTime.ToDateTime() < m_WaitFirstTime)
                                            {
                                                m_IsWaitFirstFrame = false;
                                            }

                                        }
                                    }
                                    break;
                            }

                            // Runs once per wait: PlaybackOpened is raised, then only the zoom
                            // element or the plain image is made visible, depending on
                            // IsEnableZoomFunction.
                            if (!m_IsWaitFirstFrame)
                            {
                                this.RaiseEvent(new RoutedEventArgs(PlaybackOpenedEvent));
                                System.Diagnostics.Trace.WriteLine("this.img.Visibility = System.Windows.Visibility.Visible;");
                                this.Dispatcher.Invoke(new Action(() =>
                            {
                                if(IsEnableZoomFunction)
                                {
                                    this.ui_zoomimg.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    this.img.Visibility = System.Windows.Visibility.Visible;
                                }
                                
                            }));
                            }
                        }
                    }

                }

                // PlaybackChange is raised for every frame after the wait clears, even frames
                // without an image buffer; CurrentTime is updated only in Play mode and otherwise
                // keeps its last value.
                switch (m_PlaybackType)
                {
                    case PlaybackTypes.CGI:
                        {
                            if (!m_IsWaitFirstFrame)
                            {
                                m_PlaybackArgs.CanPlay = canplay;
                                m_PlaybackArgs.Orientation = (Orientations)orientation;
                                m_PlaybackArgs.Speed = speed;
                                m_PlaybackArgs.PlayMode = (PlayModes)playmode;
                                if (m_PlaybackArgs.PlayMode == PlayModes.Play)
                                {
                                    // The time string comes from stServerTime for cameras and from
                                    // the playback status time otherwise, parsed with the current
                                    // culture.
                                    DateTime currentTime = m_WaitFirstTime;
                                    if (IsCamera)
                                    {
                                        if (DateTime.TryParse(properties.Avcpbrawillprops.stServerTime.ToString1(), out currentTime))
                                        {

                                        }
                                    }
                                    else
                                    {
                                        DateTime.TryParse(properties.Avcpbrawillprops.stPlaybackStatus.time.ToString1(), out currentTime);
                                    }
                                    m_PlaybackArgs.CurrentTime = currentTime;
                                }

                                this.RaiseEvent(m_PlaybackArgs);
                            }
                        }
                        break;
                    case PlaybackTypes.Download:
                        {
                            if (!m_IsWaitFirstFrame)
                            {
                                m_PlaybackArgs.CanPlay = canplay;
                                m_PlaybackArgs.Orientation = (Orientations)orientation;
                                m_PlaybackArgs.Speed = speed;
                                m_PlaybackArgs.PlayMode = (PlayModes)playmode;
                                DateTime currentTime;
                                if (m_PlaybackArgs.PlayMode == PlayModes.Play)
                                {
                                    // In download mode CurrentTime changes only when the
                                    // server-time string parses; otherwise the previous value is
                                    // kept.
                                    if (DateTime.TryParse(properties.Avcpbrawillprops.stServerTime.ToString1(), out currentTime))
                                    {
                                        m_PlaybackArgs.CurrentTime = currentTime;
                                    }
                                }

                                this.RaiseEvent(m_PlaybackArgs);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, so a bad frame or marshalling error never propagates
                // back into the native caller.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

        }
    }
}
