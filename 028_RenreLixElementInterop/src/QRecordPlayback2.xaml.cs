/*
 * A WPF user control that drives the native media element and draws its decoded frames. A caller
 * sets the connection and time properties (or Source and Source_FOS), then calls Open or Open1.
 * These create the native handle on first use, build a StreamSetting with BuildStreamSetting, and
 * register OnPlayTimeChangeEvent as the time-change callback. Transport methods forward to native
 * calls on the same handle while tracking m_Speed and m_Direction locally. Each callback copies a
 * frame into the matching WriteableBitmap in m_Videos, advances PlayTime and raises PlaybackChange
 * or PlaybackEnd. m_Videos is only created in the Loaded handler, so Open1 and the callback both
 * depend on Loaded having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Controls;
using System.Collections.ObjectModel;
// The native player's states and speeds, as QRecordPlayback (051) numbers them.
using PlayStates = RenreLixElement_Interop.QRecordPlayback.PlayStates;
using Speeds = RenreLixElement_Interop.QRecordPlayback.Speeds;

namespace RenreLixElement_Interop
{
    /// <summary>
    /// QRecordPlayback2.xaml 的互動邏輯
    /// </summary>
    public partial class QRecordPlayback2 : UserControl
    {
        #region PlaybackChangeEvent
        /// <summary>
        /// Direct routing means the event is raised only on this control and does not bubble;
        /// subscribe through OnPlaybackChange.
        /// </summary>
        public static readonly RoutedEvent PlaybackChangeEvent = EventManager.RegisterRoutedEvent("PlaybackChange", RoutingStrategy.Direct, typeof(PlaybackChangeEventHandler), typeof(QRecordPlayback2));
        public event PlaybackChangeEventHandler OnPlaybackChange
        {
            add { AddHandler(PlaybackChangeEvent, value); }
            remove { RemoveHandler(PlaybackChangeEvent, value); }
        }
        #endregion

        #region PlaybackEndEvent
        /// <summary>
        /// Raised from the time callback together with a final PlaybackChange when the native state
        /// is Stop and IsUpdatePlayTime is true.
        /// </summary>
        public static readonly RoutedEvent PlaybackEndEvent = EventManager.RegisterRoutedEvent("PlaybackEnd", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(QRecordPlayback2));
        public event RoutedEventHandler OnPlaybackEnd
        {
            add { AddHandler(PlaybackEndEvent, value); }
            remove { RemoveHandler(PlaybackEndEvent, value); }
        }
        #endregion

        /// <summary>
        /// Defaults to true; a change calls UpdateIsEnableZoomFunction through the static callback.
        /// </summary>
        public static readonly DependencyProperty IsEnableZoomFunctionProperty = DependencyProperty.Register("IsEnableZoomFunction", typeof(Boolean), typeof(QRecordPlayback2),
           new PropertyMetadata(true, new PropertyChangedCallback(IsEnableZoomFunctionChange)));
        [System.ComponentModel.Category("EagleEyesPlayback_Interop")]
        public Boolean IsEnableZoomFunction
        {
            get { return (Boolean)GetValue(IsEnableZoomFunctionProperty); }
            set { SetValue(IsEnableZoomFunctionProperty, value); }
        }
        /// <summary>
        /// 當 IsEnableZoomFunction值 變更
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        static void IsEnableZoomFunctionChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((QRecordPlayback2)obj).UpdateIsEnableZoomFunction(); //強制更新
        }
        /// <summary>
        /// Plain copy of IsShowPlayState, kept so ChangePlaybackMark can test it from the native
        /// callback without calling GetValue, which WPF limits to the owning thread.
        /// </summary>
        bool m_IsShowPlayState = false;
        /// <summary>
        /// Defaults to false, so play-state marks stay hidden until it is set.
        /// </summary>
        public static readonly DependencyProperty IsShowPlayStateProperty = DependencyProperty.Register("IsShowPlayState", typeof(Boolean), typeof(QRecordPlayback2),
           new PropertyMetadata(false, new PropertyChangedCallback(IsShowPlayStatePropertyChange)));
        [System.ComponentModel.Category("EagleEyesPlayback_Interop")]
        public Boolean IsShowPlayState
        {
            get { return (Boolean)GetValue(IsShowPlayStateProperty); }
            set { SetValue(IsShowPlayStateProperty, value); }
        }
        /// <summary>
        /// 當 IsShowPlayState值 變更
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        static void IsShowPlayStatePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((QRecordPlayback2)obj).UpdateIsShowPlayState(); //強制更新
        }

        void UpdateIsEnableZoomFunction()
        {

        }
        void UpdateIsShowPlayState()
        {
            m_IsShowPlayState = IsShowPlayState;
        }

        /// <summary>
        /// Updated by the time callback; Open and Open1 reset it to BeginTime.
        /// </summary>
        public DateTime PlayTime { get; set; }
        /// <summary>
        /// 播放狀態
        /// </summary>
        public PlayStates PlayState { get; set; }
        public string TempFileFloder { get; set; }
        public string DownloadFileName { get; set; }
        /// <summary>
        /// 是否需要更新播放時間
        /// 當搜尋不存檔的錄影檔後，這個flag轉為false.
        /// 當使用者拉影片會轉成true
        /// </summary>
        public Boolean IsUpdatePlayTime { get; set; }
        public string IP { get; set; }
        public Int32 Port { get; set; }
        /// <summary>
        /// Used as the single key whenever Keys is empty.
        /// </summary>
        public Int32 Key { get; set; }
        public List<Int32> Keys { get; set; }
        public Int32 SubKey { get; set; }
        public Int32 Resolution { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        /// <summary>
        /// Set by Open and Open1 so the first non-Stop callback reports Play and the current speed
        /// once, whatever the native state is.
        /// </summary>
        bool m_IsFirstOpen = true;
        /// <summary>
        /// A single args instance is reused for every PlaybackChange raise, so values such as
        /// DownloadTime carry over between events until they are overwritten.
        /// </summary>
        CQPlaybackChangeEventArgs m_PlaybackArgs = new CQPlaybackChangeEventArgs(QRecordPlayback2.PlaybackChangeEvent);
        /// <summary>
        /// Decides whether frame timestamps may move PlayTime only later (Forward) or only earlier
        /// (Rewind).
        /// </summary>
        Orientations m_Direction = Orientations.Forward;
        /// <summary>
        /// Held in a field and created in the constructor so the same delegate stays alive for
        /// every StreamSetting that passes it to native code.
        /// </summary>
        PlayTimeChange1 m_PlayTimeChangeEvent;
        Error m_OpenedEvent;
        /// <summary>
        /// Created lazily by Open or Open1; Stop closes it but leaves the value, so a later open
        /// skips Create and passes the same handle.
        /// </summary>
        IntPtr m_Obj;
        Speeds m_Speed;
        public QRecordPlayback2()
        {
            m_PlayTimeChangeEvent = new PlayTimeChange1(OnPlayTimeChangeEvent);
            InitializeComponent();
            Keys = new List<Int32>();
        }
        /// <summary>
        /// Native time-change callback. The channel state from allinone is decoded first, because a
        /// frame is drawn only when that state is normal. The frame's tick then advances PlayTime,
        /// and the change and end events follow. The on-screen mark is updated last.
        /// </summary>
        void OnPlayTimeChangeEvent(IntPtr org, Int32 state, double time, IntPtr video, IntPtr allinone)
        {
            Int64 tick = 0;
            var back_pt = PlayTime; //紀錄之前的PlayTime

            if (video == IntPtr.Zero)
            {
                Trace.WriteLine(string.Format("OnPlayTimeChangeEvent : {0}", ID));
            }
            // Defaults to nodata, so a frame is ignored when allinone is zero or its key matches
            // no video entry.
            record_states record_state = record_states.nodata;
            if (allinone != IntPtr.Zero)
            {
                allinone_data my = (allinone_data)Marshal.PtrToStructure(allinone, typeof(allinone_data));
                var v = m_Videos.FirstOrDefault(x => x.Key == my.key);
                if (v != null)
                {
                    record_state = my.record_state;
                    if (record_state == record_states.nodata)
                    {
                        v.IsNoData = true;
                    }
                    else
                    {
                        v.IsNoData = false;
                    }
                }
            }
            if (video != IntPtr.Zero && record_state == record_states.normal)
            {
                videodata vd = (videodata)Marshal.PtrToStructure(video, typeof(videodata));
                tick = vd.tick;
                double dpiX = 96d;
                double dpiY = 96d;
                Int32 width = vd.width;
                Int32 height = vd.height;
                // Invoke is synchronous, so the callback does not return until the pixels have
                // been copied on the UI thread.
                Dispatcher.Invoke(
                () =>
                {
                    if (Source_FOS != null)
                    {
                        border_isfos.Visibility = System.Windows.Visibility.Visible; //開啟 isfos 遮罩
                        // The FOS overlay appears only when a FOS source is set; its colour shows
                        // the frame's isfos flag, pink for true and green for false.
                        border_isfos.Background = vd.isfos ? Brushes.Pink : Brushes.Green;
                    }
                    var video_data = m_Videos.FirstOrDefault(x => x.Key == vd.key);
                    if (video_data != null)
                    {
                        // A frame whose size differs from the existing bitmap drops it, so the
                        // bitmap is reallocated at the new size below.
                        if (video_data.Video != null &&
                            (video_data.Video.PixelWidth != width || video_data.Video.PixelHeight != height))
                        {
                            video_data.Video = null;
                        }
                        if (video_data.Video == null)
                        {
                            UpdateIsEnableZoomFunction();
                            // A freshly created bitmap marks the entry IsNoData true, so Snaphot
                            // skips it until a later normal-state callback sets it back to false.
                            video_data.Video = new WriteableBitmap(width, height, dpiX, dpiY, PixelFormats.Bgr24, null);
                            video_data.IsNoData = true;
                        }
                        // Copies width*height*3 bytes straight into the back buffer; e.g. 1280x720
                        // gives 2764800 bytes.
                        CopyMemory(video_data.Video.BackBuffer, vd.raw, (uint)(vd.width * vd.height * 3));
                        video_data.Video.Lock();
                        video_data.Video.AddDirtyRect(new Int32Rect(0, 0, vd.width, vd.height));
                        video_data.Video.Unlock();
                    }
                }
                );

                // With Forward, a tick of 10:00:05 after 10:00:06 leaves PlayTime at 10:00:06;
                // only Rewind lets it move earlier. This keeps frames from several channels from
                // pulling the time in the wrong direction.
                if (tick >= 0)
                {
                    var pt = new DateTime(tick);
                    if (m_Direction == Orientations.Forward)
                    {
                        if (pt > PlayTime)
                        {
                            PlayTime = pt;
                        }
                    }
                    else
                    {
                        if (pt < PlayTime)
                        {
                            PlayTime = pt;
                        }
                    }
                }
                else
                {
                    // A negative tick falls back to the time argument as seconds from
                    // DateTime.MinValue; e.g. 90.5 gives 00:01:30.5 on day one.
                    DateTime d = new DateTime();
                    PlayTime = d.AddSeconds(time);
                }

                if (vd.download_tick >= 0)
                {
                    m_PlaybackArgs.DownloadTime = new DateTime(vd.download_tick);
                }

                // PlayState here still holds the previous callback's state, because it is
                // reassigned only after this block.
                if (PlayState == PlayStates.Stop && m_Videos.FirstOrDefault(x => x.Key == vd.key) != null)
                {
                    ClearBMP();
                }
            }
            PlayState = (PlayStates)state;

            // Events are raised only while IsUpdatePlayTime is true, which Open and Open1 set.
            if (IsUpdatePlayTime == true)
            {
                m_PlaybackArgs.CurrentTime = PlayTime;
                m_PlaybackArgs.PlayMode = PlayState = (PlayStates)state;
                m_PlaybackArgs.Orientation = m_Direction;
                // The first non-Stop callback after an open always reports Play, whatever native
                // state arrived.
                if (m_IsFirstOpen && PlayState != PlayStates.Stop)
                {
                    m_IsFirstOpen = false;
                    m_PlaybackArgs.PlayMode = PlayState = PlayStates.Play;
                    m_PlaybackArgs.Speed = (Int32)Speed;
                    this.RaiseEvent(m_PlaybackArgs);
                }
                else
                {
                    // PlayState was just set to state above, so this branch raises only when the
                    // whole-second part of PlayTime changed; e.g. 10:00:01.900 to 10:00:02.100
                    // raises, while 10:00:02.100 to 10:00:02.900 does not.
                    if (PlayState != (PlayStates)state || back_pt.Second != PlayTime.Second)
                    {
                        m_PlaybackArgs.Speed = (Int32)Speed;
                        try
                        {
                            this.RaiseEvent(m_PlaybackArgs);
                        }
                        catch(Exception e)
                        {
                            Trace.WriteLine(e.Message);
                            Trace.WriteLine(e.StackTrace);
                        }
                    }
                    else if (PlayState == PlayStates.Pause)
                    {
                        m_PlaybackArgs.Speed = (Int32)Speed;
                        this.RaiseEvent(m_PlaybackArgs);
                    }
                    else if (PlayState == PlayStates.Stop)
                    {
                        this.RaiseEvent(m_PlaybackArgs);
                        this.RaiseEvent(new RoutedEventArgs(PlaybackEndEvent)); //事件一, 播放完成
                    }
                }
            }
            ChangePlaybackMark(PlayState, m_PlaybackArgs.Speed, m_PlaybackArgs.Orientation); //顯示 backward / forward / play / pause //須放在最後顯示
        }
        /// <summary>
        /// Opens from the individual properties rather than Source and does not rebuild m_Videos.
        /// It returns true whether or not Create or CQMediaElement_Open succeeded.
        /// </summary>
        public bool Open(Speeds speed = Speeds.Normal)
        {
            bool fun_ret = true;
            m_IsFirstOpen = true;
            if (m_Obj == IntPtr.Zero)
            {
                m_Obj = CQMediaElement_Create(IntPtr.Zero, ID);
            }
            if (m_Obj != IntPtr.Zero)
            {
                CQPlaybackSource source = new CQPlaybackSource();
                source.IP = IP;
                source.Port = Port;
                source.Key = Key;
                source.Keys.AddRange(Keys);
                source.SubKey = SubKey;
                source.TempFileFloder = TempFileFloder;
                source.BeginTime = BeginTime;
                source.EndTime = EndTime;
                // m_Speed must be set before BuildStreamSetting, which reads it through Speed.
                m_Speed = speed;
                source.Orientation = Orientation;
                source.Resolution = Resolution;

                StreamSetting setting = BuildStreamSetting(source);

                // The marshaled setting lives only for the duration of the native Open call and is
                // freed right after it.
                IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(setting));
                Marshal.StructureToPtr(setting, info, false);

                CQMediaElement_Open(m_Obj, info);

                Marshal.FreeHGlobal(info);
            }
            // PlayTime restarts at BeginTime, and time events are enabled whether or not a handle
            // exists.
            this.PlayTime = BeginTime;
            IsUpdatePlayTime = true;
            return fun_ret;
        }
        public Int32 ID { get; set; }
        public CQPlaybackSource Source { get; set; }
        public CQPlaybackSource Source_FOS { get; set; }

        /// <summary>
        /// Opens from Source, and adds the paired FOS stream when Source_FOS is set. Source must be
        /// non-null. m_Videos is rebuilt with one entry per key before the native open.
        /// </summary>
        public bool Open1(Speeds speed = Speeds.Normal)
        {
            bool fun_ret = true;
            m_Speed = speed;
            m_IsFirstOpen = true;
            var source = Source;
            var source_fos = Source_FOS;

            if (m_Obj == IntPtr.Zero)
            {
                m_Obj = CQMediaElement_Create(IntPtr.Zero, ID);
            }
            // m_Videos is bound as ItemsSource, so it is cleared and refilled on the UI thread.
            Dispatcher.Invoke(
                () =>
                    {
                        m_Videos.Clear();
                        for (Int32 i = 0; i < source.Keys.Count; ++i)
                        {
                            CQVideoData add_v = new CQVideoData();
                            add_v.Key = source.Keys[i];
                            m_Videos.Add(add_v);
                        }
                        // A source with no Keys still gets one video entry, keyed by Source.Key.
                        if (m_Videos.Count == 0)
                        {
                            CQVideoData add_v = new CQVideoData();
                            add_v.Key = Source.Key;
                            m_Videos.Add(add_v);
                        }
                    }
                );
            if (m_Obj != IntPtr.Zero)
            {
                var s = BuildStreamSetting(source);
                if (source_fos == null)
                {
                    #region USE NATIVE CLASS
                    IntPtr info = Marshal.AllocHGlobal(Marshal.SizeOf(s));
                    Marshal.StructureToPtr(s, info, false);

                    CQMediaElement_Open(m_Obj, info);

                    Marshal.FreeHGlobal(info);
                    #endregion
                }
                else
                {
                    // Both settings are marshaled into separate unmanaged buffers, passed together
                    // to OpenFOS, and freed after the call.
                    var s_fos = BuildStreamSetting(source_fos);
                    Int32 size0 = Marshal.SizeOf(s);
                    IntPtr info = Marshal.AllocHGlobal(size0);
                    Marshal.StructureToPtr(s, info, false);

                    Int32 size1 = Marshal.SizeOf(s_fos);
                    IntPtr info_fos = Marshal.AllocHGlobal(size0);
                    Marshal.StructureToPtr(s_fos, info_fos, false);

                    CQRecordPlayback1_OpenFOS(m_Obj, info, info_fos);

                    Marshal.FreeHGlobal(info);
                    Marshal.FreeHGlobal(info_fos);
                }
            }
            this.PlayTime = BeginTime;
            IsUpdatePlayTime = true;
            return fun_ret;
        }
        /// <summary>
        /// Read-only view of m_Speed, which Open, Open1 and the transport methods change.
        /// </summary>
        public Speeds Speed
        {
            get { return m_Speed; }
        }
        public Orientations Orientation { get; set; }
        /// <summary>
        /// Converts a playback source into the native StreamSetting. The keys array it allocates is
        /// referenced by the returned struct through keys and count.
        /// </summary>
        StreamSetting BuildStreamSetting(CQPlaybackSource source)
        {
            StreamSetting ret = new StreamSetting();

            ret.fosid = source.FosID;
            ret.ip = source.IP;
            ret.port = source.Port;
            Int32[] keys = null;
            // An empty key list sends the single Key, so count is never zero.
            if (source.Keys.Count == 0)
            {
                keys = new Int32[] { source.Key };
            }
            else
            {
                keys = source.Keys.ToArray();
            }
            ret.count = keys.Length;
            // Four bytes per key; e.g. three keys allocate 12 bytes.
            ret.keys = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Int32)) * keys.Length);
            Marshal.Copy(keys, 0, ret.keys, keys.Length);
            ret.subkey = source.SubKey;
            ret.savefolder = source.TempFileFloder; ;
            ret.year_begin = source.BeginTime.Year;
            ret.month_begin = source.BeginTime.Month;
            ret.day_begin = source.BeginTime.Day;
            ret.hour_begin = source.BeginTime.Hour;
            ret.min_begin = source.BeginTime.Minute;
            ret.sec_begin = source.BeginTime.Second;
            ret.minsec_begin = source.BeginTime.Millisecond;
            ret.year_end = source.EndTime.Year;
            ret.month_end = source.EndTime.Month;
            ret.day_end = source.EndTime.Day;
            ret.hour_end = source.EndTime.Hour;
            ret.min_end = source.EndTime.Minute;
            ret.sec_end = source.EndTime.Second;
            ret.minsec_end = source.EndTime.Millisecond;
            //播放設定
            //檔案類型
            ret.onefile = (source.EndTime == DateTime.MinValue ? false : true);
            ret.isautorepeat = ret.onefile; //檔案一播完後會自動播放
            ret.speed = (Int32)Speed; //速度設定
            //播放行為
            ret.orientation = (Int32)source.Orientation; //前進後退
                        
            //速度超過設定，endtime 為 now，需在此執行 isonlykeyframe 和 noaudio
            bool play_mode_setting = false;
            // Both flags are false only when the orientation is Forward and Speed is not above
            // Normal; every other case decodes key frames only and drops audio.
            if (source.Orientation != Orientations.Forward || Speed > Speeds.Normal)
            {
                play_mode_setting = true;
            }
            ret.isonlykeyframe = play_mode_setting;//播放時只 decode key frame.true:僅播放keyframe false:播放所有frame
            ret.resolution = source.Resolution;
            ret.noaudio = play_mode_setting; //播放時都不會播放聲音. true:不需要聲音 false:需要聲音
            ret.onplaytimechange = m_PlayTimeChangeEvent; //時間改變

            ret.error = m_OpenedEvent;
            
            ret.downloadfile = source.DownloadFile;
            // A non-empty save folder is created if missing before the setting reaches native
            // code.
            if (string.IsNullOrEmpty(ret.savefolder) == false &&
                Directory.Exists(ret.savefolder) == false)
            {
                Directory.CreateDirectory(ret.savefolder);
            }
            return ret;
        }

        public bool Play()
        {
            bool fun_ret = true;
            // A non-normal speed is reset through Forward with Normal rather than Play;
            // m_Direction becomes forward.
            if (m_Speed != Speeds.Normal)
            {
                m_Speed = Speeds.Normal;
                m_Direction = Orientations.Forward;
                CQMediaElement_Forward(m_Obj, (Int32)m_Speed);
            }
            else
            {
                CQMediaElement_Play(m_Obj);
            }
            return fun_ret;
        }
        public bool Pause()
        {
            bool fun_ret = true;
            CQMediaElement_Pause(m_Obj);
            return fun_ret;
        }
        /// <summary>
        /// The native call is made before m_Direction changes, so a callback during it still
        /// filters by the old direction.
        /// </summary>
        public bool Forward(Speeds data)
        {
            bool fun_ret = true;
            CQMediaElement_Forward(m_Obj, (Int32)data);
            m_Direction = Orientations.Forward;
            return fun_ret;
        }
        public bool Rewind(Speeds data)
        {
            bool fun_ret = true;
            CQMediaElement_Rewind(m_Obj, (Int32)data);
            m_Direction = Orientations.Rewind;
            return fun_ret;
        }
        /// <summary>
        /// When paused, this steps one frame back; otherwise it starts or speeds up rewind.
        /// </summary>
        public void Rewind() //frame step
        {
            if (PlayState == PlayStates.Pause)
            {
                CQMediaElement_FrameStep_Rewind(m_Obj);
            }
            else
            {
                // Speed cycles 1 to 5 only when the current direction is rewind: 2 becomes 3 and
                // 5 wraps to 1. Switching from forward keeps the current speed for the rewind.
                if (m_Direction == Orientations.Rewind)
                {
                    Int32 s = (Int32)Speed;
                    ++s;
                    if (s > 5)
                    {
                        s = 1;
                    }
                    m_Speed = (Speeds)s;
                }
                CQMediaElement_Rewind(m_Obj, (Int32)Speed);
            }
            // Direction becomes Rewind even after a frame step, so later callbacks let PlayTime
            // move earlier.
            m_Direction = Orientations.Rewind;
        }
        /// <summary>
        /// Mirror of Rewind(): paused means one frame forward; otherwise the speed cycles while
        /// already going forward, e.g. 4 becomes 5 and 5 wraps to 1.
        /// </summary>
        public void Forward() //frame step
        {
            if (PlayState == PlayStates.Pause)
            {
                CQMediaElement_FrameStep_Forward(m_Obj);
            }
            else
            {
                if (m_Direction == Orientations.Forward)
                {
                    Int32 s = (Int32)Speed;
                    ++s;
                    if (s > 5)
                    {
                        s = 1;
                    }
                    m_Speed = (Speeds)s;
                }
                CQMediaElement_Forward(m_Obj, (Int32)Speed);
            }
            m_Direction = Orientations.Forward;
        }
        /// <summary>
        /// Alternates Slow4 and Slow8 on repeated calls; from any other speed it starts at Slow4,
        /// and direction is always forced to Forward.
        /// </summary>
        public void Slow()
        {
            m_Direction = Orientations.Forward;
            switch (m_Speed)
            {
                case Speeds.Slow4:
                    m_Speed = Speeds.Slow8;
                    break;
                default:
                    m_Speed = Speeds.Slow4;
                    break;
            }
            CQMediaElement_Forward(m_Obj, (Int32)Speed);
        }

        /// <summary>
        /// Passes percent straight through; the native side documents a range of 0 to 100.
        /// </summary>
        public bool SetPos(Int32 percent)
        {
            bool fun_ret = true;
            CQMediaElement_SetPos(m_Obj, percent);
            return fun_ret;
        }
        public bool FrameStep_Forward()
        {
            bool fun_ret = true;
            CQMediaElement_FrameStep_Forward(m_Obj);
            return fun_ret;
        }
        public bool FrameStep_Rewind()
        {
            bool fun_ret = true;
            CQMediaElement_FrameStep_Rewind(m_Obj);
            return fun_ret;
        }

        /// <summary>
        /// Closes the native element only if one was created; returns true in every case.
        /// </summary>
        public bool Stop()
        {
            bool fun_ret = true;
            if (m_Obj != IntPtr.Zero)
            {
                CQMediaElement_Close(m_Obj);
            }
            return fun_ret;
        }


        /// <summary>
        /// Hides every mark, then shows the one for the current mode. A speed of 0 shows the play
        /// icon; any other speed shows the fast-forward or rewind icon with 2^speed as text, e.g.
        /// speed 3 shows "8".
        /// </summary>
        void ChangePlaybackMark(PlayStates playmode, Int32 speed, Orientations orientation)
        {
            if (m_IsShowPlayState)
            {
                Dispatcher.Invoke(
                    () =>
                    {
                        grid_playbackmark_stop.Visibility = System.Windows.Visibility.Collapsed;
                        grid_playbackmark_pause.Visibility = System.Windows.Visibility.Collapsed;
                        grid_playbackmark_play.Visibility = System.Windows.Visibility.Collapsed;
                        grid_playbackmark_ff.Visibility = System.Windows.Visibility.Collapsed;
                        grid_playbackmark_rr.Visibility = System.Windows.Visibility.Collapsed;
                        textblock_playbackspeed.Visibility = System.Windows.Visibility.Collapsed;
                        if (playmode == PlayStates.Stop)
                        {
                            grid_playbackmark_stop.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (playmode == PlayStates.Pause)
                        {
                            grid_playbackmark_pause.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (playmode == PlayStates.Play)
                        {
                            if (speed == 0)
                            {
                                grid_playbackmark_play.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                textblock_playbackspeed.Visibility = System.Windows.Visibility.Visible;
                                textblock_playbackspeed.Text = Math.Pow(2, speed).ToString();
                                if (orientation == Orientations.Forward)
                                {
                                    grid_playbackmark_ff.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    grid_playbackmark_rr.Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    });
            }
        }

        void ClearBMP()
        {
            Dispatcher.Invoke(
                () =>
                {
                }
            );
        }
        /// <summary>
        /// Only in Play or Pause, writes one JPEG per video entry that has data. The name is folder
        /// plus a yyyyMMdd_HHmmss timestamp, plus _CHn when there are several entries, so folder
        /// must end with a path separator. Shots in the same second overwrite each other. Any
        /// exception returns false, and files already written stay on disk.
        /// </summary>
        public Boolean Snaphot(string folder)
        {
            Boolean fun_ret = true;
            try
            {

                switch (PlayState)
                {
                    case PlayStates.Play:
                    case PlayStates.Pause:
                        {
                            for (Int32 i = 0; i < m_Videos.Count; ++i)
                            {
                                if (m_Videos[i].IsNoData == false)
                                {
                                    string ch_id = "";
                                    if (m_Videos.Count != 1)
                                    {
                                        ch_id = string.Format("_CH{0}", i + 1);
                                    }
                                    BitmapEncoder encoder = new JpegBitmapEncoder();
                                    encoder.Frames.Add(BitmapFrame.Create(m_Videos[i].Video));
                                    var filename = string.Format("{0}{1}{2}.jpg", folder, DateTime.Now.ToString("yyyyMMdd_HHmmss", DateTimeFormatInfo.InvariantInfo), ch_id);
                                    if (Directory.Exists(folder) == false)
                                    {
                                        Directory.CreateDirectory(folder);
                                    }
                                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                                    {
                                        encoder.Save(fs);
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                Trace.WriteLine(e.StackTrace);
                fun_ret = false;
            }
            return fun_ret;
        }
        #region event
        /// <summary>
        /// Creates and binds the video collection only once, even if Loaded fires again.
        /// </summary>
        void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_Videos == null)
            {
                m_Videos = new ObservableCollection<CQVideoData>();
                itemscontrol_videos.ItemsSource = m_Videos;
            }
        }
        #endregion

        /// <summary>
        /// One entry per stream key, matched by Key against frames and channel states; the items
        /// control renders each entry's bitmap.
        /// </summary>
        ObservableCollection<CQVideoData> m_Videos;
    }
}
