/*
 * Wraps a WPF MediaElement (mediaelement_org) as a muted video player with frame stepping, fast
 * forward, simulated rewind, zoom and a fixed display aspect ratio. SetFile has to come first: it
 * points the MediaElement at the file and starts it, and MediaOpened then fills Duration, applies
 * the start percentage, raises OpenFileResult and starts position reporting. Two BackgroundWorkers
 * act as timers. DoWork only sleeps, and RunWorkerCompleted runs on the UI thread, does one step
 * and restarts the worker while m_PlayState and m_PlayOretation still allow it. Those two fields
 * are the shared state that every play-control method changes, and changing them is what ends the
 * loops.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZoomPlayer
{
    /// <summary>
    /// ZoomPlayer.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
		/// <summary>
		/// When true, reaching the end reopens the same file from the start. When false, the
		/// control collapses itself, stops and raises VideoEnd, and Play makes it visible again.
		/// </summary>
		public bool IsAutoReplay { get; set; } = true;

		public delegate void OpenFileResultEventHandler(object sender, OpenFileResultEventArgs e);
		/// <summary>
		/// Bubbling event raised with Result true from MediaOpened, and with Result false plus the
		/// exception from MediaFailed.
		/// </summary>
		public static readonly RoutedEvent OpenFileResultEvent = EventManager.RegisterRoutedEvent(
		 "OnOpenFileResult", RoutingStrategy.Bubble, typeof(OpenFileResultEventHandler), typeof(UserControl1));
		public event OpenFileResultEventHandler OnOpenFileResult
		{
			add { AddHandler(OpenFileResultEvent, value); }
			remove { RemoveHandler(OpenFileResultEvent, value); }
		}

		public delegate void PlayDirectionEventHandler(object sender, PlayDirectionEventArgs e);
		/// <summary>
		/// Raised only when the direction flips: FF when FastForword leaves rewind, RR when Rewind
		/// leaves forward. Speed changes within one direction raise nothing.
		/// </summary>
		public static readonly RoutedEvent PlayDirectionChangeEvent = EventManager.RegisterRoutedEvent(
		 "OnPlayDirectionChange", RoutingStrategy.Bubble, typeof(PlayDirectionEventHandler), typeof(UserControl1));
		public event PlayDirectionEventHandler OnPlayDirectionChange
		{
			add { AddHandler(PlayDirectionChangeEvent, value); }
			remove { RemoveHandler(PlayDirectionChangeEvent, value); }
		}

		/// <summary>
		/// Raised only from MediaEnded, and only when IsAutoReplay is false.
		/// </summary>
		public static readonly RoutedEvent VideoEndEvent = EventManager.RegisterRoutedEvent(
			"VideoEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(UserControl1));
		public event RoutedEventHandler VideoEnd
		{
			add { AddHandler(VideoEndEvent, value); }
			remove { RemoveHandler(VideoEndEvent, value); }
		}
		public delegate void PlayposDelegate(double percent);
        /// <summary>
        /// Plain CLR event, not routed. It receives the position as a percentage of the natural
        /// duration from SendPlyPos, every 200 ms while playing and after each paused step.
        /// </summary>
        public event PlayposDelegate OnPlaypos;

		/// <summary>
		/// Defaults to true. Besides toggling grid_mediasource through the callback, it also gates
		/// mouse-wheel zooming in UserControl_MouseWheel.
		/// </summary>
		private static readonly DependencyProperty ShowZoomPorperty = DependencyProperty.Register(
			"ShowZoom",typeof(bool),typeof(UserControl1),new PropertyMetadata(true
				,new PropertyChangedCallback(ShowZoomPorpertyChange)));

		static void ShowZoomPorpertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			UserControl1 tt = (UserControl1)obj;
			if ((bool)args.NewValue)
			{
				tt.grid_mediasource.Visibility = Visibility.Visible;
			}
			else
			{
				// Hidden rather than Collapsed, so the grid keeps its layout space while
				// invisible.
				tt.grid_mediasource.Visibility = Visibility.Hidden;
			}

		}

		public bool ShowZoom 
		{ 
			get 
			{ 
				return (bool)GetValue(ShowZoomPorperty); 
			} 
			set 
			{ 
				SetValue(ShowZoomPorperty, value); 
			} 
		}

		/// <summary>
		/// Written only by SendPlyPos, which skips the update entirely when no OnPlaypos handler is
		/// attached.
		/// </summary>
		public TimeSpan PlayTime
		{
			get
			{
				return (TimeSpan)GetValue(PlayTimeProperty);
			}
			set
			{
				SetValue(PlayTimeProperty, value);
			}
		}
		/// <summary>
		/// 全長
		/// </summary>
		public TimeSpan Duration
		{
			get
			{
				return (TimeSpan)GetValue(DurationProperty);
			}
			set
			{
				SetValue(DurationProperty, value);
			}
		}

		/// <summary>
		/// Duration is set from NaturalDuration in MediaOpened and reset to zero by SetFile and
		/// Stop.
		/// </summary>
		private static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(UserControl1));
		private static readonly DependencyProperty PlayTimeProperty =
			DependencyProperty.Register("PlayTime", typeof(TimeSpan), typeof(UserControl1));


		int m_Speed;
        string m_FileName;
        /// <summary>
        /// Percentage of the length to jump to once the media opens. MediaOpened clears it after
        /// use, so it applies once per SetFile call.
        /// </summary>
        int m_StartPos_Percent;
        bool m_IsAbsolutePath;
        /// <summary>
        /// Display aspect ratio as width:height, 4:3 by default. A 0×0 size means the video grid
        /// sizes itself freely (see UpdateVideoSize).
        /// </summary>
        Size m_Scale;

        TimeSpan m_VideoDuration;
        //--Rewind--
        TimeSpan m_RewinPos;
        //
        BackgroundWorker m_ThreadSeek;
        BackgroundWorker m_ThreadRewind;


        /// <summary>
        /// Both workers are only wired here. Nothing runs until MediaOpened or Play starts the seek
        /// loop, or Rewind starts the rewind loop.
        /// </summary>
        public UserControl1()
        {
            InitializeComponent();
            m_Scale = new Size(4, 3);
            //--取得進度條--
            m_ThreadSeek = new BackgroundWorker();
            m_ThreadSeek.DoWork += new DoWorkEventHandler(m_ThreadSeek_DoWork);
            m_ThreadSeek.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadSeek_RunWorkerCompleted);
            //--倒帶進度條--
            m_ThreadRewind = new BackgroundWorker();
            m_ThreadRewind.DoWork += new DoWorkEventHandler(m_ThreadRewind_DoWork);
            m_ThreadRewind.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_ThreadRewind_RunWorkerCompleted);
        }

        public void SetZoom(int data)
        {
            ui_zoom.SetZoom(data);
        }
        //--Rewind--
        private void m_ThreadRewind_DoWork(object sender, DoWorkEventArgs e)
        {
            double val = 1000;
            val = val / mediaelement_org.SpeedRatio / 2;
            System.Threading.Thread.Sleep((int)val);
            e.Result = val;
        }

        /// <summary>
        /// Runs on the UI thread after each sleep. Each pass moves the rewind position back 33 ms
        /// and restarts the worker, so the loop ends only when the state leaves Play or the
        /// direction leaves Rewind.
        /// </summary>
        private void m_ThreadRewind_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_PlayState == PlayStates.Play && m_PlayOretation == PlayOretations.Rewind)
            {
                m_RewinPos = m_RewinPos.Add(TimeSpan.FromMilliseconds(-33));

                // Wraps around: at 20 ms, the next step gives -13 ms, so the position jumps to one
                // second before the end and rewinding continues from there.
                if (m_RewinPos.TotalSeconds <= 0)
                {
                    m_RewinPos = mediaelement_org.NaturalDuration.TimeSpan - TimeSpan.FromSeconds(1);
                    mediaelement_org.Position = m_RewinPos;
                }
                else
                {
                    mediaelement_org.Position = m_RewinPos;
                }
                // Re-Run
                m_ThreadRewind.RunWorkerAsync();
            }
        }
        // Thread Stop
        private void m_ThreadSeek_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Position reports continue during rewind too, because m_PlayState stays Play. Pause
            // or Stop ends the loop at its next completion.
            if (m_PlayState == PlayStates.Play)
            {
                SendPlyPos();

                // Re-Run
                m_ThreadSeek.RunWorkerAsync();
            }
        }

        private void m_ThreadSeek_DoWork(object sender, DoWorkEventArgs e)
        {
            // Acts only as a 200 ms tick. It touches no UI element, since it runs off the UI
            // thread.
            System.Threading.Thread.Sleep(200);
        }

        /// <summary>
        /// movex and movey are fractions of the visual's size, and the shift is multiplied by the
        /// scale. With a width of 800, movex 0.25 and scalex 2, X becomes -(800·0.25)·2 = -400.
        /// </summary>
        private void ui_zoom_OnZoomChange(double scalex, double scaley, double movex, double movey)
        {
            scale_xy.ScaleX = scalex;
            scale_xy.ScaleY = scaley;
            trans_xy.X = -(grid_visual.ActualWidth * movex) * scalex;
            trans_xy.Y = -(grid_visual.ActualHeight * movey) * scaley;
            textblock_zoom.Text = string.Format("{0}X", ui_zoom.Zoom);
        }

        /// <summary>
        /// Failures thrown here are only traced. A load failure arrives later as OpenFileResult
        /// with Result false from MediaFailed.
        /// </summary>
        public void SetFile(string fullname, int startpercent = 0, bool absolutepath = false)
        {
            try
            {
                Duration = new TimeSpan(0);
                PlayTime = new TimeSpan(0);

                m_VideoDuration = TimeSpan.FromMilliseconds(0);

                ui_zoom.Init();
                ui_zoom.Visibility = Visibility.Collapsed;
                m_StartPos_Percent = startpercent;
                m_FileName = fullname;
                // Clearing Source first means that reopening the same path, as auto replay does,
                // still assigns a changed Source.
                mediaelement_org.Source = null;
                Trace.WriteLine(m_FileName);

                m_IsAbsolutePath = absolutepath;
                if (absolutepath)
                {
                    Trace.WriteLine("absolutepath=true " + fullname);

                    mediaelement_org.Source = new Uri(fullname);
                }
                else
                {
                    // The file name is appended to ApplicationBase by plain concatenation, so a
                    // relative name must not begin with a separator.
                    string myPath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + m_FileName;
                    Trace.WriteLine("absolutepath=false " + myPath);

                    mediaelement_org.Source = new Uri(myPath, System.UriKind.RelativeOrAbsolute);
                }

                // While Opening, neither worker loop runs and the play controls act only on Play
                // or Pause, until MediaOpened sets Play.
                m_PlayState = PlayStates.Opening;
                mediaelement_org.IsMuted = true;
                mediaelement_org.Play();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                Trace.WriteLine(m_FileName);
            }

        }

        /// <summary>
        /// Percentage = Position / NaturalDuration × 100, so 30 s of a 120 s clip reports 25.
        /// NaturalDuration.TimeSpan throws while no duration is known, and the catch traces that.
        /// </summary>
        private void SendPlyPos()
        {
            if (OnPlaypos != null)
            {
                try
                {
                    PlayTime = mediaelement_org.Position;
                    double val = mediaelement_org.NaturalDuration.TimeSpan.TotalSeconds;
                    val = mediaelement_org.Position.TotalSeconds / val * 100;
                    OnPlaypos(val);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }
        }

        public void SnapShot(string savedir)
        {
            try
            {
                // First captures grid_visual at its on-screen size, zoom transforms included. It
                // then redraws that image stretched to the video's natural pixel size, so the JPEG
                // has the video's resolution whatever the control's size.
                var bitmap = new RenderTargetBitmap((int)grid_visual.ActualWidth, (int)grid_visual.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(grid_visual);
                //
                // Projection
                DrawingVisual dVisual = new DrawingVisual();
                DrawingContext context = dVisual.RenderOpen();
                context.DrawImage(bitmap, new Rect(new Point(0, 0), new Size(mediaelement_org.NaturalVideoWidth, mediaelement_org.NaturalVideoHeight)));
                context.Close();
                bitmap = new RenderTargetBitmap(mediaelement_org.NaturalVideoWidth, mediaelement_org.NaturalVideoHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(dVisual);
                //Save Screen
                var encoder = new JpegBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                //CreateDirectory
                string Dir = savedir;
                if (!Directory.Exists(Dir))
                {
                    Directory.CreateDirectory(Dir);
                }
                // The path is savedir plus a timestamp by plain concatenation, so savedir should
                // end with a separator. Names have one-second resolution.
                string fileNameOut = Dir + DateTime.Now.ToLocalTime().ToString("yyyyMMdd_HHmmss") + ".jpg";
                //
                Stream stream = File.Create(fileNameOut);
                encoder.Save(stream);
                stream.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Auto replay goes through SetFile, so Duration resets and OpenFileResult is raised again
        /// on every loop.
        /// </summary>
        private void mediaelement_org_MediaEnded(object sender, RoutedEventArgs e)
        {
            m_PlayState = PlayStates.Stop;
            if (IsAutoReplay)
            {
                // Rewind
                SetFile(m_FileName, 0, m_IsAbsolutePath);
            }
            else
            {
                Visibility = Visibility.Collapsed;
                mediaelement_org.Stop();
                RaiseEvent(new RoutedEventArgs(VideoEndEvent));
            }
        }

        /// <summary>
        /// 當影片已開啟
        /// </summary>
        private void mediaelement_org_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Duration and m_VideoDuration are set from the same value.
            Duration = m_VideoDuration = mediaelement_org.NaturalDuration.TimeSpan;
            // For example, a 300 s clip with a start of 40 percent opens at 120 s.
            if (m_StartPos_Percent > 0)
            {
                double val = mediaelement_org.NaturalDuration.TimeSpan.TotalSeconds;
                val = val * m_StartPos_Percent / 100;
                mediaelement_org.Position = TimeSpan.FromSeconds(val);
                m_StartPos_Percent = 0;
            }

            // Event Success
            try
            {
                RaiseEvent(new OpenFileResultEventArgs(OpenFileResultEvent, true));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            // Play is set only after the result event, so handlers still see the Opening state.
            // The IsBusy check avoids calling RunWorkerAsync on a worker that is already running,
            // which throws.
            m_PlayState = PlayStates.Play;
            ui_zoom.Visibility = Visibility.Visible;

            //--Play--
            if (!m_ThreadSeek.IsBusy)
            {
                m_ThreadSeek.RunWorkerAsync();
            }
        }
        #region Play Control

        /// <summary>
        /// Resets the direction to Forward so the next Play starts plainly. Both loops see Stop on
        /// their next completion and end.
        /// </summary>
        public void Stop()
        {
            try
            {
                m_PlayState = PlayStates.Stop;
                m_PlayOretation = PlayOretations.Forward;
                Duration = new TimeSpan(0);
                PlayTime = new TimeSpan(0);

                mediaelement_org.Stop();
                mediaelement_org.Source = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Also moves m_RewinPos, so an active rewind continues from the new position instead of
        /// jumping back. For example, 50 percent of 200 s gives 100 s.
        /// </summary>
        public void SetPos(double percent)
        {
            double val = mediaelement_org.NaturalDuration.TimeSpan.TotalSeconds;
            val = val * percent / 100;

            m_RewinPos = mediaelement_org.Position = TimeSpan.FromSeconds(val);
        }
        /// <summary>
        /// 快進
        /// </summary>
        public void FastForword()
        {
            // While playing in reverse, this returns to forward at 2× and resumes the MediaElement
            // that Rewind paused. The rewind loop ends by itself once the direction is no longer
            // Rewind.
            if (m_PlayState == PlayStates.Play)
            {
                if (m_PlayOretation == PlayOretations.Rewind)
                {
                    m_PlayOretation = PlayOretations.Forward;
                    m_PlayState = PlayStates.Play;
                    mediaelement_org.Play();

                    mediaelement_org.SpeedRatio = 2;
                    RaiseEvent(new PlayDirectionEventArgs(PlayDirectionChangeEvent, PlayDirectionEventArgs.Directions.FF));
                }
                else
                {
                    // Forward presses cycle the speed 1→2→3→4, then back to 2.
                    if (mediaelement_org.SpeedRatio < 4)
                    {
                        mediaelement_org.SpeedRatio += 1;
                    }
                    else
                    {
                        mediaelement_org.SpeedRatio = 2;
                    }
                }
            }
            else if (m_PlayState == PlayStates.Pause)
            {
                // While paused, steps forward 33 ms. Past the natural duration it wraps to the
                // start.
                var pos = mediaelement_org.Position + TimeSpan.FromMilliseconds(33);
                if (pos >= mediaelement_org.NaturalDuration.TimeSpan)
                {
                    mediaelement_org.Position = new TimeSpan(0);
                }
                else
                {
                    mediaelement_org.Position += TimeSpan.FromMilliseconds(33);

                }

                SendPlyPos();
            }
        }
        /// <summary>
        /// 倒帶
        /// </summary>
        public void Rewind()
        {
            // Rewind pauses the media and lets the rewind worker loop move Position backward,
            // starting from the current position.
            if (m_PlayState == PlayStates.Play)
            {
                if (m_PlayOretation == PlayOretations.Forward)
                {
                    mediaelement_org.Pause();
                    m_PlayOretation = PlayOretations.Rewind;
                    m_RewinPos = mediaelement_org.Position;
                    mediaelement_org.SpeedRatio = 2;
                    //
                    if (!m_ThreadRewind.IsBusy)
                    {
                        m_ThreadRewind.RunWorkerAsync();
                    }
                    RaiseEvent(new PlayDirectionEventArgs(PlayDirectionChangeEvent, PlayDirectionEventArgs.Directions.RR));
                }
                else
                {
                    // Further presses while rewinding add one to SpeedRatio, up to 8. Forward
                    // presses never go above 4.
                    if (mediaelement_org.SpeedRatio < 8)
                    {
                        mediaelement_org.SpeedRatio += 1;
                    }
                }
            }
            else if (m_PlayState == PlayStates.Pause)
            {
                // While paused, steps back 33 ms. At zero or below it wraps to the natural
                // duration.
                var pos = mediaelement_org.Position + TimeSpan.FromMilliseconds(-33);
                if (pos.Ticks <= 0)
                {
                    mediaelement_org.Position = mediaelement_org.NaturalDuration.TimeSpan;
                }
                else
                {
                    mediaelement_org.Position = mediaelement_org.Position + TimeSpan.FromMilliseconds(-33);
                }
                SendPlyPos();
            }
        }

        /// <summary>
        /// Resets the speed to 1 and the direction to Forward whatever the prior mode was. Setting
        /// Play also ends a running rewind loop, because the direction is now Forward.
        /// </summary>
        public void Play()
        {
			// Only the end-of-video path with IsAutoReplay false collapses the control, so only
			// that mode restores visibility here.
			if (IsAutoReplay == false)
			{
				Visibility = Visibility.Visible;
			}
            if (m_PlayOretation == PlayOretations.Rewind)
            {
                m_PlayOretation = PlayOretations.Forward;
            }

            m_PlayState = PlayStates.Play;
            mediaelement_org.Play();
            mediaelement_org.SpeedRatio = 1;
            if (!m_ThreadSeek.IsBusy)
            {
                m_ThreadSeek.RunWorkerAsync();
            }
        }
        /// <summary>
        /// 暫停
        /// </summary>
        public void Pause()
        {
            // The state change alone ends both worker loops at their next completion.
            m_PlayState = PlayStates.Pause;
            mediaelement_org.Pause();
        }
        #endregion

        public enum PlayStates
        {
            // 停止
            Stop = 0,
            // 開啟中
            Opening = 1,
            // 播放
            Play = 2,
            // 暫停
            Pause = 3
        }

        public enum PlayOretations
        {
            // 向前
            Forward = 0,
            // 向後
            Rewind = 1
        }

        /// <summary>
        /// Shared by the play controls and the worker completion handlers. Both run on the UI
        /// thread, so the workers never touch these fields.
        /// </summary>
        PlayStates m_PlayState;
        PlayOretations m_PlayOretation;

        /// <summary>
        /// SoftwareOnly is set on the HwndTarget of the hosting window, so it affects the whole
        /// window's rendering, not just this control.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            m_StartPos_Percent = 0;
            try
            {
                PresentationSource source = PresentationSource.FromVisual(this);
                HwndSource src = source as HwndSource;
                if (src != null)
                {
                    HwndTarget hwndTarget = src.CompositionTarget;
                    hwndTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("QQ-ZoomPlayer UserControl_Loaded {0}", ex.Message));
                System.Diagnostics.Trace.WriteLine(string.Format("QQ-ZoomPlayer UserControl_Loaded {0}", ex.StackTrace));
            }
        }

        /// <summary>
        /// Unloading stops playback and clears the source, so the worker loops end.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// The state stays Opening here, so neither worker loop starts for a file that failed to
        /// load.
        /// </summary>
        private void mediaelement_org_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            RaiseEvent(new OpenFileResultEventArgs(OpenFileResultEvent, false, e.ErrorException));
            Trace.WriteLine(e.ErrorException.Message);
        }

        private void UserControl_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (ShowZoom)
            {
                // Delta is passed on unchanged to ui_zoom, whose zoom value is shown by
                // ui_zoom_OnZoomChange.
                ui_zoom.SetZoomRect(e.Delta);
            }
        }

        /// <summary>
        /// Takes the aspect ratio for the video area and applies it at once. It is reapplied on
        /// every resize of grid_show1.
        /// </summary>
        public void SetScale(Size scale)
        {
            m_Scale = scale;
            UpdateVideoSize();
        }

        /// <summary>
        /// Sets only one dimension: a portrait container sets grid_show.Height from its width, and
        /// a landscape one sets Width from its height. With 4:3 in an 800×600 container, Width =
        /// 600·4/3 = 800. The other dimension keeps whatever value it had.
        /// </summary>
        private void UpdateVideoSize()
        {
            if (m_Scale.Width == 0 && m_Scale.Height == 0)
            {
                grid_show.Width = grid_show.Height = Double.NaN;
                return;
            }

            if (grid_show1.ActualHeight > grid_show1.ActualWidth)
            {
                grid_show.Height = grid_show1.ActualWidth * m_Scale.Height / m_Scale.Width;
            }
            else
            {
                grid_show.Width = grid_show1.ActualHeight * m_Scale.Width / m_Scale.Height;
            }
        }

        /// <summary>
        /// Keeps the ratio in step with the container as the window resizes.
        /// </summary>
        private void grid_show1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateVideoSize();
        }
    }

    #region
    /// <summary>
    /// Carries the new direction for PlayDirectionChangeEvent.
    /// </summary>
    public class PlayDirectionEventArgs : RoutedEventArgs
    {
        public PlayDirectionEventArgs(RoutedEvent ee, Directions direction)
            : base(ee)
        {
            Direction = direction;
        }

        public Directions Direction { get; set; }

        public enum Directions
        {
            FF,
            RR
        }
    }

    /// <summary>
    /// Result says whether the file opened. Error is set only by the three-argument constructor,
    /// which MediaFailed uses, and stays null on success.
    /// </summary>
    public class OpenFileResultEventArgs : RoutedEventArgs
    {
        public OpenFileResultEventArgs(RoutedEvent ee, bool result)
            : base(ee)
        {
            Result = result;
        }
        public OpenFileResultEventArgs(RoutedEvent ee, bool result, Exception err)
            : base(ee)
        {
            Result = result;
            Error = err;
        }

        public bool Result { get; set; }
        public Exception Error { get; set; }
    }

    #endregion
}
