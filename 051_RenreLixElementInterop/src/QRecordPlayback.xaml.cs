/*
 * Wraps a native record-playback engine from QRecordPlayback_Remote.dll in a WPF user control.
 * When the control loads, it creates the native player on the handle of winform_player and
 * registers five callbacks. Open then starts either a stream, built from the connection and time
 * properties, or a download, and Play, Pause, SetDirection, SetPos and Stop drive the native
 * player from there. Speed and direction live in m_Speed and m_Direction and are sent to the
 * native side along with the commands that change them. Native callbacks update PlayTime and
 * PlayState and raise the managed events, some on the calling thread and some through the thread
 * pool, and Dispose stops and destroys the native player.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Xml.Serialization;
using QRecordService.HTTP;

namespace RenreLixElement_Interop

{
    public partial class QRecordPlayback : UserControl, IDisposable
    {
        #region ------ HiPlayback ---

        /// <summary>
        /// Native player handle. It stays zero until UserControl_Loaded creates it and returns to
        /// zero in Dispose, and methods that check it do nothing while it is zero.
        /// </summary>
        IntPtr m_Obj;

          /// <summary>
          /// Creates the native player that draws into the given window handle; every other import
          /// takes the returned pointer as its first argument.
          /// </summary>
          [DllImport("QRecordPlayback_Remote.dll")]
        public static extern IntPtr CQRecordPlayback_Create(IntPtr hwnd);
        /// <summary>
        /// Takes a pointer to a marshalled StreamSetting block instead of separate arguments;
        /// Open() uses this form.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll")]
        public static extern bool CQRecordPlayback_Open1(IntPtr obj, IntPtr hwnd, IntPtr data);
        [DllImport("QRecordPlayback_Remote.dll", CharSet = CharSet.Ansi)]//
        private static extern bool CQRecordPlayback_Open(IntPtr obj, IntPtr hwnd, String savefolder,String ip, int port, int key,int subkey,int year,int month,int day,int hour,int min,int sec, String palybackranges);
        [DllImport("QRecordPlayback_Remote.dll", CharSet = CharSet.Ansi)]//
        private static extern bool CQRecordPlayback_OpenDownload(IntPtr obj,IntPtr hwnd,String savefile,String downloadurl);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_Play(IntPtr obj);

        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_Pause(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll", CharSet = CharSet.Ansi)]//
        private static extern bool CQRecordPlayback_Forward(IntPtr obj,String playbackrange);
        [DllImport("QRecordPlayback_Remote.dll", CharSet = CharSet.Ansi)]//
        private static extern bool CQRecordPlayback_Rewind(IntPtr obj, String playbackrange);

        /// <summary>
        /// Seek takes the target time only down to whole seconds, plus a range string.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll", CharSet = CharSet.Ansi)]//
        private static extern bool CQRecordPlayback_Seek(IntPtr obj,int year,int month, int day, int hour, int min, int sec,String playbackrange);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_Snapshot(IntPtr obj, String filename);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_Close(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern int CQRecordPlayback_GetDuration(IntPtr obj);
        
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_SetSpeed(IntPtr obj, int speed);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_Resize(IntPtr obj, int width, int height);
        /// <summary>
        /// Returns the native state as an int that SetDirection compares against PlayStates values.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern int CQRecordPlayback_GetState(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_FrameRewindStep(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern bool CQRecordPlayback_FrameForwardStep(IntPtr obj);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetOnlyKey(IntPtr obj, bool key);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetPlaybackRanges(IntPtr obj, String data);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_ChangeArea(IntPtr obj, int row,int col);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_Destory(IntPtr data);
        /// <summary>
        /// Each Set* registration hands native code a function pointer made from a managed
        /// delegate, so the delegate must stay reachable for as long as native code may call it.
        /// </summary>
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetPlayTimeChange(IntPtr obj,IntPtr org, PlayTimeChange playtimechange);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetEnd(IntPtr obj, IntPtr org, End end);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetSeekCompelete(IntPtr obj, IntPtr org, SeekCompelete seekcompelete);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetDwonloadProgress(IntPtr obj, IntPtr org, DownloadProgress downloadprogress);
        [DllImport("QRecordPlayback_Remote.dll")]
        private static extern void CQRecordPlayback_SetOpened(IntPtr obj, IntPtr org, Opened opened);

        /// <summary>
        /// Updated from the native callbacks and set to BeginTime by Open(), so its value may come
        /// from either source.
        /// </summary>
        public DateTime PlayTime { get; set; }
        public PlayStates PlayState { get; set; }
        public int DownloadPercent { get; set; }
        /// <summary>
        /// Signed speed steps sent as ints to CQRecordPlayback_SetSpeed: 0 is normal speed,
        /// negative steps are slower, positive steps are faster.
        /// </summary>
        public enum Speeds
        {
            Slow32 = -5,
            Slow16 = -4,
            Slow8 = -3,
            Slow4 = -2,
            Slow = -1,
            Normal = 0,
            X2 = 1,
            X4 = 2,
            X8 = 3,
            X16 = 4,
            X32 = 5,
        }

        /// <summary>
        /// PlayState is cast straight from the native state int, so any value outside 1 to 5
        /// becomes an unnamed member; the constructor starts it at 0.
        /// </summary>
        public enum PlayStates
        {
            Open = 1,
            Play = 2,
            Pause = 3,
            Stop = 4,
            Close = 5,
        }

        /// <summary>
        /// Marked Cdecl so the native side calls it with that convention; time arrives as a 64-bit
        /// tick count that the handlers convert to a DateTime.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PlayTimeChange(IntPtr org, int state, long time);
        public delegate void PlayTimeChangeDelegate(object obj,PlayStates status,DateTime playtime);
        public event PlayTimeChangeDelegate OnPlayTimeChange;
        /// <summary>
        /// Raised with OnPlayTimeChange, telling also the speed step and the direction.
        /// </summary>
        public delegate void PlaybackChangeDelegate(object obj, CQPlaybackChangeEventArgs e);
        public event PlaybackChangeDelegate OnPlaybackChange;
        /// <summary>
        /// Held in a field so the delegate passed to CQRecordPlayback_SetPlayTimeChange lives as
        /// long as the control; the other four callback fields serve the same purpose.
        /// </summary>
        PlayTimeChange m_PlayTimeChangeEvent;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void End(IntPtr org, int state, int time);
        public delegate void EndDelegate(object obj);
        public event EndDelegate OnEnd;
        End m_EndEvent;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SeekCompelete(IntPtr org, int state, long time);
        public delegate void SeekCompeleteDelegate(object obj,PlayStates status, DateTime playtime);
        public event SeekCompeleteDelegate OnSeekCompelete;
        SeekCompelete m_SeekCompeleteEvent;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Opened(IntPtr org, int state, long time);
        public delegate void OpenedDelegate(object obj, PlayStates status, DateTime playtime);
        public event OpenedDelegate OnOpened;
        Opened m_OpenedEvent;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DownloadProgress(IntPtr org, int progress);
        public delegate void DownloadProgressDelegate(object obj,int progress);
        public event DownloadProgressDelegate OnDownloadProgress;
        DownloadProgress m_DownloadProgressEvent;


        /// <summary>
        /// The percent is stored before the work item is queued, so the pool thread reads
        /// DownloadPercent when it runs and may see a newer value.
        /// </summary>
        private void OnDownloadProgressEvent(IntPtr org, int progress)
        {
            DownloadPercent = progress;
            if (OnDownloadProgress!=null)
            {
                // Runs the handler on a pool thread, so the native caller returns at once and
                // OnDownloadProgress handlers run off the UI thread.
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPool_OnDownloadProgressEvent), this);
            }
        }

        public CQPlayFileList RecordList { get; set; }

        /// <summary>
        /// Gates OnPlayTimeChange and OnPlaybackChange. Open sets it to true and Stop sets it to
        /// false, so time updates raise nothing until a stream or download is opened.
        /// </summary>
        public bool IsUpdatePlayTime { get; set; }

        /// <summary>
        /// Raised directly on the thread that made the native call, unlike End and
        /// DownloadProgress.
        /// </summary>
        private void OnSeekCompeleteeEvent(IntPtr org, int state, long time)
        {
            // A negative time keeps the previous PlayTime, but the state is still taken from the
            // callback.
            if (time>=0)
            {
                // new DateTime(ticks) counts from year 1, and adding 1600 years moves that origin
                // forward, so a time of 0 becomes the first instant of year 1601.
                PlayTime = new DateTime(time).AddYears(1600);
            }
            PlayState=(PlayStates)state;
            if (OnSeekCompelete!=null)
            {
                OnSeekCompelete(this.Sender,PlayState, PlayTime);
            }
        }

        /// <summary>
        /// Unlike the seek handler, it converts any time value without a range check.
        /// </summary>
        private void OnOpenedEvent(IntPtr org, int state, long time)
        {
            PlayTime = new DateTime(time).AddYears(1600);
            PlayState = (PlayStates)state;
            if (OnOpened != null)
            {
                OnOpened(this.Sender, PlayState, PlayTime);
            }
        }

        /// <summary>
        /// Runs on each native time tick and converts the time on every call, but raises events
        /// only when IsUpdatePlayTime is set and the seconds field has changed.
        /// </summary>
        private void OnPlayTimeChangeEvent(IntPtr org, int state, long time)
        {
            // The try keeps exceptions out of the native caller. For example, a tick count outside
            // the DateTime range throws in the constructor or in AddYears, and that exception is
            // only traced.
            try
            {
                DateTime oldtime = PlayTime;
                // A non-positive time only writes a trace line; the conversion below still runs.
                if(time<=0)
                {
                    Trace.WriteLine("时间可能错误了！");
                }
                PlayTime = new DateTime(time).AddYears(1600);
                PlayState = (PlayStates)state;
                if (IsUpdatePlayTime == true)
                {
                    // The effect is one event per change of the Second field: 10:00:05.2 to
                    // 10:00:05.6 raises nothing, 10:00:05.6 to 10:00:06.0 raises it, and a jump of
                    // exactly whole minutes leaves Second equal and raises nothing.
                    if ((((int)PlayState != state) | (PlayTime.Second != oldtime.Second)) && OnPlayTimeChange != null)
                    {
                        OnPlayTimeChange(this.Sender, PlayState, PlayTime);             
                    }
                    if ((((int)PlayState != state) | (PlayTime.Second != oldtime.Second)) && OnPlaybackChange != null)
                    {
                        // Carries the current speed step and direction with the time; m_Direction
                        // is cast by numeric value, so Forward maps to the Orientations member
                        // with value 1 and Rewind to the one with value 0.
                        CQPlaybackChangeEventArgs args = new CQPlaybackChangeEventArgs(null);
                        args.CurrentTime = PlayTime;
                        args.PlayMode = PlayState;
                        args.Speed = m_Speed;
                        args.Orientation = (Orientations)m_Direction;
                        OnPlaybackChange(this.Sender, args);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OnPlayTimeChangeEvent " + ex.Message);
            }

        }


        /// <summary>
        /// Passed as the first argument of every managed event in place of this control; it is null
        /// unless the owner sets it.
        /// </summary>
        public object Sender { get; set; }
        /// <summary>
        /// Thread-pool entry points take the control as their state object and check the event for
        /// null again when they run, since subscribers may have changed in between.
        /// </summary>
        public void ThreadPool_OnPlayTimeChangeEvent(object threadContext)
        {
            QRecordPlayback player = (QRecordPlayback)threadContext;
            if (player.OnPlayTimeChange!=null)
            {
                player.OnPlayTimeChange(this.Sender, player.PlayState, player.PlayTime);
            }
        }
        public void ThreadPool_OnEndEvent(object threadContext)
        {
            QRecordPlayback player = (QRecordPlayback)threadContext;
            if (player.OnEnd!=null)
            {
                player.OnEnd(this.Sender);
            }
        }
        public void ThreadPool_OnDownloadProgressEvent(object threadContext)
        {
            QRecordPlayback player = (QRecordPlayback)threadContext;
            if (player.OnDownloadProgress != null)
            {
                // Reads DownloadPercent at the moment this runs, not the value passed to the
                // native callback.
                player.OnDownloadProgress(this.Sender, DownloadPercent);
            }
        }

        public void ThreadPool_OnOpenedEvent(object threadContext)
        {
            QRecordPlayback player = (QRecordPlayback)threadContext;
            if (player.OnOpened != null)
            {
                player.OnOpened(this.Sender, player.PlayState,player.PlayTime);
            }
        }
        public void ThreadPool_OnSeekCompeleteEvent(object threadContext)
        {
            QRecordPlayback player = (QRecordPlayback)threadContext;
            if (player.OnSeekCompelete != null)
            {
                player.OnSeekCompelete(this.Sender, player.PlayState, player.PlayTime);
            }
        }

        /// <summary>
        /// The state and time arguments are ignored; only the end notification is forwarded,
        /// through the thread pool.
        /// </summary>
        private void OnEndEvent(IntPtr org, int state,int time)
        {

            if (OnEnd!=null)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadPool_OnEndEvent), this);
            }
        }
        #endregion -------------------

        /// <summary>
        /// Creates the callback delegates here, before Loaded registers them, and starts with
        /// normal forward speed.
        /// </summary>
        public QRecordPlayback()
        {
            InitializeComponent();
            RecordList = new CQPlayFileList ();
            IsUpdatePlayTime = false; 
            m_PlayTimeChangeEvent = new PlayTimeChange(OnPlayTimeChangeEvent);
            m_EndEvent = new End(OnEndEvent);
            m_SeekCompeleteEvent = new SeekCompelete(OnSeekCompeleteeEvent);
            m_OpenedEvent = new Opened(OnOpenedEvent);
            m_DownloadProgressEvent = new DownloadProgress(OnDownloadProgressEvent);
            m_Speed = (int)Speeds.Normal;
            // PlayTime starts at the current clock time until a callback or Open replaces it.
            this.PlayTime = DateTime.Now;
            this.m_Direction =Oretetions.Forward;
            PlayState = 0;
        }

        /// <summary>
        /// Built as a field initializer, so it exists before the constructor body runs.
        /// </summary>
        XmlSerializer m_Xml_CQPlayBackCommand = new XmlSerializer(typeof( QRecordService.HTTP.CQPlayBackCommand));
        /// <summary>
        /// The connection and start-time properties are read only when Open() copies them into a
        /// StreamSetting, so set them before calling Open.
        /// </summary>
        public string TempFileFloder { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int Key { get; set; }
        public int SubKey { get; set; }
        public int Resolution { get; set; }
        public DateTime BeginTime { get; set; }

        private void winform_player_Resize(object sender, EventArgs e)
        {
          
        }

        /// <summary>
        /// WPF can raise Loaded more than once; the zero check makes the native player get created
        /// and wired only the first time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_Obj == IntPtr.Zero)
            {
                try
                {
                    m_Obj = CQRecordPlayback_Create(winform_player.Handle);
                   
                    // The org argument is passed as zero, and the managed handlers ignore the org
                    // they receive.
                    CQRecordPlayback_SetPlayTimeChange(m_Obj,IntPtr.Zero, m_PlayTimeChangeEvent);
                        CQRecordPlayback_SetEnd(m_Obj,IntPtr.Zero, m_EndEvent);
                    CQRecordPlayback_SetSeekCompelete(m_Obj,IntPtr.Zero, m_SeekCompeleteEvent);
                    CQRecordPlayback_SetOpened(m_Obj, IntPtr.Zero, m_OpenedEvent);
                    CQRecordPlayback_SetDwonloadProgress(m_Obj,IntPtr.Zero, m_DownloadProgressEvent);
                }
                catch (Exception ee)
                {
                    // A failure here, such as a missing DLL, is only shown to the user. m_Obj then
                    // stays zero or partly set up, and the guarded methods skip their native
                    // calls.
                    MessageBox.Show(ee.Message);
                }
            }
        }

        /// <summary>
        /// Marshalled with the default Ansi layout: 512 bytes for ip, eleven 4-byte ints (44 bytes)
        /// and 1024 bytes for savefolder, 1580 bytes in all; longer strings are cut to fit.
        /// </summary>
        private struct StreamSetting
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string ip;
            public int port;
            public int key;
            public int subkey;
            public int resolution;
            public int year;
            public int month;
            public int day;
            public int hour;
            public int min;
            public int sec;
            public int minsec;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string savefolder;
        }

        /// <summary>
        /// Sends the current speed step, then passes a StreamSetting built from the properties to
        /// Open1. PlayTime and the update flag are set even when no native player exists.
        /// </summary>
        public bool Open()
        {
            bool ret = true;
            if (m_Obj != IntPtr.Zero)
            {
              
                CQRecordPlayback_SetSpeed(m_Obj,m_Speed);
                StreamSetting setting;
                setting = new StreamSetting();

                setting.ip = IP;
                setting.port = Port;
                setting.key = Key;
                setting.subkey = SubKey;
                setting.savefolder = TempFileFloder;
                setting.year = BeginTime.Year;
                setting.month = BeginTime.Month;
                setting.day = BeginTime.Day;
                setting.hour = BeginTime.Hour;
                setting.min = BeginTime.Minute;
                setting.sec = BeginTime.Second;
                // The milliseconds travel in the struct, although Seek later accepts only whole
                // seconds.
                setting.minsec = BeginTime.Millisecond;
                setting.resolution = Resolution;
                // The unmanaged block is freed as soon as Open1 returns, so the native side can
                // only use its contents during that call.
                int size = Marshal.SizeOf(setting);
                IntPtr pStreamSetting = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(setting, pStreamSetting, true);
                CQRecordPlayback_Open1(m_Obj, winform_player.Handle, pStreamSetting);
                Marshal.FreeHGlobal(pStreamSetting);
            }
            // PlayTime is set to the requested start time right away, before any Opened or time
            // callback reports the real position.
            PlayTime = BeginTime;
            IsUpdatePlayTime = true;
            return ret;
        }



        /// <summary>
        /// Opens the stream at BeginTime at the given speed step.
        /// </summary>
        public bool Open(Speeds speed)
        {
            m_Speed = (int)speed;
            return Open();
        }

        /// <summary>
        /// Download form of Open: it passes a target file and a URL and skips the speed and
        /// StreamSetting steps. Like Open(), it returns true and sets the update flag.
        /// </summary>
        public bool Open(String savefile, String downloadurl)
        {
            bool ret = true;
            if (m_Obj != IntPtr.Zero)
            {
                CQRecordPlayback_OpenDownload(m_Obj,winform_player.Handle, savefile,downloadurl);
            }
            IsUpdatePlayTime = true;
            return ret;
        }

        /// <summary>
        /// Current speed step as a Speeds value, sent with every speed or direction change.
        /// </summary>
        int m_Speed = 0;

        /// <summary>
        /// Play always returns to normal forward speed. When rewinding, Play switches the
        /// direction itself, paused or not, the way SetDirection switches it while playing; while
        /// paused, SetDirection would only step a frame.
        /// </summary>
        public bool Play()
        {
            m_Speed = 0;
            if (m_Direction == Oretetions.Rewind)
            {
                m_Direction = Oretetions.Forward;
                CQRecordPlayback_SetOnlyKey(m_Obj, false);
                CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
                // OnOretetionChange fires after m_Direction is already Forward but before the
                // native Forward call, so handlers see the new direction.
                if (OnOretetionChange != null)
                {
                    OnOretetionChange();
                }
                CQRecordPlayback_Forward(m_Obj, "");
            }
            else
            {
                CQRecordPlayback_SetOnlyKey(m_Obj, false);
                CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
            }
            return CQRecordPlayback_Play(m_Obj);
        }

        /// <summary>
        /// Resets the stored step to normal speed before pausing, so a later SetDirection while
        /// playing starts counting from 0.
        /// </summary>
        public bool Pause()
        {
            m_Speed = 0;
            CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
            return CQRecordPlayback_Pause(m_Obj);
        }

        public bool Snapshot(string filename)
        {
            return CQRecordPlayback_Snapshot(m_Obj, filename);
         
        }

        public void SetOnlyKey(bool data)
        {
            if (m_Obj != IntPtr.Zero)
            {
                CQRecordPlayback_SetOnlyKey(m_Obj, data);
            }
        }

        /// <summary>
        /// Seeks with an empty range string and returns true whatever the native call does; an
        /// exception from the call is traced instead of thrown.
        /// </summary>
        public bool SetPos(DateTime time)
        {
            string playbackrange = "";
            try
            {
                CQRecordPlayback_Seek(m_Obj, time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, playbackrange);
            }
            catch(Exception ee)
            {
                Trace.WriteLine("SetPos "+ ee.Message); 
            }
            return true;
        }

        /// <summary>
        /// Resets direction and speed and stops the time events, then closes the native player and
        /// sets it back to forward.
        /// </summary>
        public bool Stop()
        {
            bool ret = true;
            // Cleared first so time callbacks that arrive while the player closes raise no events.
            IsUpdatePlayTime = false;
            m_Direction = Oretetions.Forward;
            m_Speed = (int)Speeds.Normal;
            if (m_Obj != IntPtr.Zero)
            {
                CQRecordPlayback_SetOnlyKey(m_Obj, false);
                CQRecordPlayback_SetSpeed(m_Obj,m_Speed);
                CQRecordPlayback_Close(m_Obj);
                CQRecordPlayback_Forward(m_Obj,"");
            }
            return ret;
        }

        public delegate void OretetionChangeDelegate();
        public event OretetionChangeDelegate OnOretetionChange;

        /// <summary>
        /// The native state picks the action. When paused, it steps one frame in the given
        /// direction; when playing, the same direction raises the speed and a new direction
        /// switches without changing the speed; any other state does nothing.
        /// </summary>
        public bool SetDirection(Oretetions direction)
        {
            bool ret = true;
            if (direction==Oretetions.Rewind)
            {
                // GetState is queried separately in each branch, so the state can change between
                // the two checks.
                if (CQRecordPlayback_GetState(m_Obj)==(int)PlayStates.Pause)
                {
                    CQRecordPlayback_FrameRewindStep(m_Obj);
                }
                else if (CQRecordPlayback_GetState(m_Obj) == (int)PlayStates.Play)
                {

                    if (m_Direction==direction)
                    {                       
                        // The step cycles through the fast speeds and skips Normal on wrap: 0, 1,
                        // 2, 3, 4, 5, then back to 1. A speed of 2 becomes 3.
                        m_Speed++;
                        if (m_Speed>(int)Speeds.X32)
                        {
                            m_Speed = (int)Speeds.X2;
                        }
                        // When rewinding, only-key mode turns on from X4 upward; forward playback
                        // uses the higher X16 threshold.
                        CQRecordPlayback_SetOnlyKey(m_Obj, (m_Speed >= (int)Speeds.X4));
                        CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
                    }
                    else 
                    {
                        // Direction is recorded before OnOretetionChange fires and before the
                        // native Rewind call.
                        m_Direction = direction;                      
                        CQRecordPlayback_SetOnlyKey(m_Obj, (m_Speed >= (int)Speeds.X4));
                        CQRecordPlayback_SetSpeed(m_Obj, m_Speed); 
                        if (OnOretetionChange!=null)
                        {
                            OnOretetionChange();
                        }
                        CQRecordPlayback_Rewind(m_Obj, "");
                    }
                }
            }
            else if (direction == Oretetions.Forward)
            {
                if (CQRecordPlayback_GetState(m_Obj) == (int)PlayStates.Pause)
                {
                    CQRecordPlayback_FrameForwardStep(m_Obj);
                }
                else if (CQRecordPlayback_GetState(m_Obj) == (int)PlayStates.Play)
                {

                    if (m_Direction == direction)
                    {
                        m_Speed++;
                        if (m_Speed > (int)Speeds.X32)
                        {
                            m_Speed = (int)Speeds.X2;
                        }
                        // When going forward, only-key mode turns on from X16 (4) upward, for
                        // example at step 4 or 5.
                        CQRecordPlayback_SetOnlyKey(m_Obj, (m_Speed >= (int)Speeds.X16));
                        CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
                    }
                    else
                    {
                        m_Direction = direction;
                        // The literal 4 equals Speeds.X16, so switching to forward uses the same
                        // threshold as the branch above.
                        CQRecordPlayback_SetOnlyKey(m_Obj, (m_Speed >= 4));
                        CQRecordPlayback_SetSpeed(m_Obj, m_Speed);
                        if (OnOretetionChange != null)
                        {
                            OnOretetionChange();
                        }
                        CQRecordPlayback_Forward(m_Obj, "");
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Casts by numeric value, so the caller's value 1 means Forward and 0 means Rewind.
        /// </summary>
        public bool SetDirection(Orientations direction)
        {
            return SetDirection((Oretetions)direction);
        }

        /// <summary>
        /// Passes the range text to the native player unchanged.
        /// </summary>
        public void SetPlaybackRanges(String data)
        {
            CQRecordPlayback_SetPlaybackRanges(m_Obj, data);
        }

        Oretetions m_Direction = Oretetions.Forward;
        /// <summary>
        /// Rewind is 0 and Forward is 1; the casts to and from Orientations depend on these values.
        /// </summary>
        public enum Oretetions
        {
            Forward=1,
            Rewind=0,
        }

        public Oretetions GetDirection()
        {
            return m_Direction;
        }
     

        #region -------IDisposable-------

        /// <summary>
        /// Runs only while a native player exists: Stop resets and closes it before Destory frees
        /// it.
        /// </summary>
        public void Dispose()
        {
            if (m_Obj != IntPtr.Zero)
            {               
                Stop();
                CQRecordPlayback_Destory(m_Obj);
                // Zeroed so a second Dispose does nothing and the guarded methods skip their
                // native calls.
                m_Obj = IntPtr.Zero;
            }
        }

        #endregion -------------

        /// <summary>
        /// Each value is the number of panes, a perfect square that ChangeArea splits into equal
        /// rows and columns.
        /// </summary>
        public enum AreaTypes
        {
            Area1=1,
            Area4=4,
            Area9=9,
            Area16=16,
        }

        AreaTypes m_AreaType;
        public void ChangeArea(AreaTypes data)
        {
            m_AreaType = data;

            if (m_Obj != IntPtr.Zero)
            {
                // The pane count maps to a square grid: Area9 becomes 3 rows by 3 columns, and
                // Area16 becomes 4 by 4.
                switch (data)
                {
                    case AreaTypes.Area1:
                        CQRecordPlayback_ChangeArea(m_Obj, 1, 1);
                        break;
                    case AreaTypes.Area4:
                        CQRecordPlayback_ChangeArea(m_Obj, 2, 2);
                        break;
                    case AreaTypes.Area9:
                        CQRecordPlayback_ChangeArea(m_Obj, 3, 3);
                        break;
                    case AreaTypes.Area16:
                        CQRecordPlayback_ChangeArea(m_Obj, 4, 4);
                        break;
                    // A value outside the four named members is stored in m_AreaType but sends
                    // nothing to the native player.
                    default:
                        break;
                }
               
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
    }
}
