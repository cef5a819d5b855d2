/*
 * Plays a live RTSP stream through a native library and paints its frames into a WPF image.
 * Setting LiveData, or calling OpenLive, creates the native object, registers OnLiveStatus as its
 * callback and starts a background render loop. OnLiveStatus copies each received frame into
 * m_VideoBuf under m_VideoLock and signals m_VideoRenderEvent. The loop then moves to the UI
 * thread and writes the buffer into a Bgr24 WriteableBitmap. CloseLive, also run on Unloaded, sets
 * m_IsClose and frees the native object, which lets the loop end.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using ZoomPlayer;

namespace BelviMex
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region "Dependency Property"

        /// <summary>
        /// Chooses the display target: when true, frames go to img_zoom through SetImage and Loaded
        /// shows it instead of img.
        /// </summary>
        public static readonly DependencyProperty IsEnableDPTZProperty = DependencyProperty.Register("IsEnableDPTZ", typeof(Boolean), typeof(UserControl1));
        public bool IsEnableDPTZ
        {
            get
            {
                return (bool)GetValue(IsEnableDPTZProperty);
            }
            set
            {
                SetValue(IsEnableDPTZProperty, value);
            }
        }


        public static readonly DependencyProperty LiveDataProperty = DependencyProperty.Register("LiveData", typeof(BelviMex.Define.CQLiveData), typeof(UserControl1),
            new PropertyMetadata(LiveDataPropertyChange));

        public BelviMex.Define.CQLiveData LiveData
        {
            get
            {
                return (BelviMex.Define.CQLiveData)GetValue(LiveDataProperty);
            }
            set
            {
                SetValue(LiveDataProperty, value);
            }
        }

        /// <summary>
        /// Opens the stream whenever a non-null LiveData is set. OpenLive returns early while a
        /// native object exists, so a new value has no effect until CloseLive has run.
        /// </summary>
        private static void LiveDataPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            UserControl1 uct = obj as UserControl1;
            if (uct.LiveData == null)
            {
                return;
            }
            uct.OpenLive(uct.LiveData.RTSP, System.Windows.Media.Stretch.Fill);
        }

        #endregion "Dependency Property"

        #region "DLL"
        [DllImport("NorleVia.dll")]
        public static extern IntPtr CQIVSLive_Create();

        [DllImport("NorleVia.dll", CharSet = CharSet.Ansi)]
        public static extern bool CQIVSLive_OpenLive(IntPtr obj, IntPtr hwnd, string url, bool usertcp, bool recv_avtechevent, OverTypes overtype);

        [DllImport("NorleVia.dll")]
        public static extern bool CQIVSLive_CloseLive(IntPtr obj);

        [DllImport("NorleVia.dll")]
        public static extern bool CQIVSLive_SetUDPBuffer(IntPtr obj, int udpbuffersize);

        [DllImport("NorleVia.dll")]
        public static extern void CQIVSLive_Destory(IntPtr obj);

        [DllImport("NorleVia.dll")]
        static extern void CQIVSLive_SetLiveStatus(IntPtr obj, IntPtr org, LiveStatus livestatus);
        #endregion

        /// <summary>
        /// Native live object; IntPtr.Zero means nothing is open, which OpenLive checks and
        /// CloseLive restores.
        /// </summary>
        private IntPtr m_Obj = new IntPtr(0);
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable and is not
        /// garbage-collected while the library can still call it.
        /// </summary>
        private LiveStatus m_LiveStatus = null;
        private BackgroundWorker m_ThreadRender = null;
        private int m_OldWidth = 0;
        private int m_OldHeight = 0;
        /// <summary>
        /// Read only when a 500 ms wait times out; setting it ends the render loop.
        /// </summary>
        private bool m_IsClose = false;

        /// <summary>
        /// Packed frame pixels, three bytes per pixel, shared by the callback and the render loop
        /// under m_VideoLock.
        /// </summary>
        byte[] m_VideoBuf = null;
        private int m_VideoWidth = 0;
        private int m_VideoHeight = 0;
        private WriteableBitmap m_Bmp = null;
        /// <summary>
        /// Auto-reset, so several frames signalled before the loop wakes are drawn once, with the
        /// latest buffer contents.
        /// </summary>
        private AutoResetEvent m_VideoRenderEvent = new AutoResetEvent(false);
        private object m_VideoLock = new Object();

        /// <summary>
        /// Sequential layout: a pixel pointer followed by two 32-bit ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct VideoRaw
        {
            public IntPtr rgbraw;

            [MarshalAs(UnmanagedType.I4)]
            public int width;

            [MarshalAs(UnmanagedType.I4)]
            public int height;
        }
        /// <summary>
        /// Marshaled as integers, so member order fixes each value: Close is 0 and the rest count
        /// up from it.
        /// </summary>
        public enum RTSPClientStates
        {
            Close = 0,
            Connect,
            Handshake,//握手
            RecvData,
            Error,
        };
        /// <summary>
        /// Starts at 1, so TCP is 1, UDP 2 and UDP_Multicast 3.
        /// </summary>
        public enum OverTypes
        {
            TCP = 1,
            UDP,
            UDP_Multicast,
        };
        [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
        public delegate void LiveStatus(IntPtr org, RTSPClientStates state, long time, VideoRaw videoraw);
        public UserControl1()
        {
            InitializeComponent();

            m_LiveStatus = OnLiveStatus;
            m_ThreadRender = new BackgroundWorker();
            m_ThreadRender.DoWork += new DoWorkEventHandler(m_ThreadRender_DoWork);
        }

        /// <summary>
        /// Waits up to 500 ms for a frame signal. A timeout is the only point where m_IsClose is
        /// checked, so closing ends the loop only once frames stop arriving.
        /// </summary>
        private void m_ThreadRender_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (m_VideoRenderEvent.WaitOne(500))
                {
                    // TryEnter skips the frame rather than block while the callback fills the
                    // buffer. The lock is held through the whole UI-thread Invoke, so the callback
                    // in turn drops frames that arrive while pixels are written.
                    if (Monitor.TryEnter(m_VideoLock))
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            bool IsInit = false;              
                            if (m_Bmp == null)
                            {
                                IsInit = true;
                            }
                            else if (m_VideoWidth != m_Bmp.PixelWidth || m_VideoHeight != m_Bmp.PixelHeight)
                            {
                                IsInit = true;
                            }

                            // The bitmap is rebuilt when the frame size changes, for example from
                            // 640x480 to 1280x720, and reattached to whichever element
                            // IsEnableDPTZ selects.
                            if (IsInit)
                            {
                                m_Bmp = new WriteableBitmap(m_VideoWidth, m_VideoHeight, 96, 96, PixelFormats.Bgr24, null);
                                if (IsEnableDPTZ)
                                {
                                    img_zoom.SetImage(m_Bmp);
                                }
                                else
                                {
                                    img.Source = m_Bmp;
                                }
                            }

                            // Copies the whole frame; the buffer holds width*3 bytes per row, for
                            // example 1920 bytes for a frame 640 pixels wide.
                            m_Bmp.WritePixels(new Int32Rect(0, 0, m_VideoWidth, m_VideoHeight),
                                m_VideoBuf, m_Bmp.BackBufferStride, 0);
                        }));
                        Monitor.Exit(m_VideoLock);
                    }
                }
                else
                {
                    if (m_IsClose == true)
                    {
                        return;
                    }
                }
            }
        }

        private void OnLiveStatus(IntPtr org, RTSPClientStates state, long time, VideoRaw videoraw)
        {
            // Only RecvData states carry a frame; all other states are ignored.
            if (state == RTSPClientStates.RecvData)
            {
                if (Monitor.TryEnter(m_VideoLock))
                {
                    // Reallocates only on a size change: 640x480 gives 640*480*3 = 921600 bytes,
                    // which is then the amount copied from rgbraw.
                    if ((m_VideoWidth != videoraw.width) ||
                        (m_VideoHeight != videoraw.height))
                    {
                        m_VideoWidth = videoraw.width;
                        m_VideoHeight = videoraw.height;
                        m_VideoBuf = new byte[m_VideoWidth * m_VideoHeight * 3];
                    }
                    Marshal.Copy(videoraw.rgbraw, m_VideoBuf, 0, m_VideoBuf.Length);
                    Monitor.Exit(m_VideoLock);
                    // Signalled after the lock is released, so the render loop can take the lock
                    // at once.
                    m_VideoRenderEvent.Set();
                }
            }
        }

        /// <summary>
        /// Shows exactly one of img and img_zoom according to IsEnableDPTZ, matching where the
        /// render loop places the bitmap.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsEnableDPTZ)
            {
                img.Visibility = Visibility.Hidden;
                img_zoom.Visibility = Visibility.Visible;
            }
            else
            {
                img_zoom.Visibility = Visibility.Hidden;
                img.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Does nothing while a native object exists; the stretch mode is applied to img only.
        /// </summary>
        public void OpenLive(string data, Stretch img_stretch)
        {
            if (m_Obj == IntPtr.Zero)
            {
                try
                {
                    img.Stretch = img_stretch;
                    // Cleared before the IsBusy check, so a loop still running from a previous
                    // session keeps going and is reused rather than started twice.
                    m_IsClose = false;
                    m_Obj = CQIVSLive_Create();
                    // The callback is registered before the stream is opened.
                    CQIVSLive_SetLiveStatus(m_Obj, IntPtr.Zero, m_LiveStatus);
                    // No window handle is passed, and TCP is requested both by the flag and by the
                    // transport type.
                    CQIVSLive_OpenLive(m_Obj, IntPtr.Zero, data, true, false, OverTypes.TCP);
                    if (!m_ThreadRender.IsBusy)
                    {
                        m_ThreadRender.RunWorkerAsync();
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message);
                    System.Diagnostics.Trace.WriteLine(e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Sets m_IsClose before freeing the native object. It then closes, destroys and zeroes the
        /// handle so a later OpenLive can create a new one, and traces the elapsed milliseconds.
        /// </summary>
        public void CloseLive()
        {
            var now = DateTime.Now;
            m_IsClose = true;
            if (m_Obj != IntPtr.Zero)
            {
                CQIVSLive_CloseLive(m_Obj);
                CQIVSLive_Destory(m_Obj);
                m_Obj = IntPtr.Zero;
            }
            System.Diagnostics.Trace.WriteLine((DateTime.Now - now).TotalMilliseconds);
        }

        /// <summary>
        /// Stops the stream when the control is unloaded.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            CloseLive();
        }
    }
}
