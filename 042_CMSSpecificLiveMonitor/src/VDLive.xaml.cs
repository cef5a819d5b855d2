/*
 * Shows one device's RTSP live stream in a video decoder ActiveX control hosted inside a WPF user
 * control, with a hover button bar and a right-click context menu. Setting DeviceData, or loading
 * the control, runs UpdateProperty: it either builds a fresh decoder through IniLive or closes the
 * current one when the device is null. Both the decoder's login-success status and a change of
 * IsHighResolution call SetHighMedRes, which sends a SET_PARAMETER URL through the decoder to
 * switch stream quality. Snapshot, alarm output, close and joystick actions come from the popups,
 * and their results reach the host through the VDEventHandler events.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AxVideoDecoderLib;
using System.Windows.Threading;
using System.Windows.Input;
using VMS.WPFControls;

namespace CMS_SpecificLiveMonitor
{
    public partial class VDLive : UserControl
    {
        #region const
        /// <summary>
        /// Passed to get_SetAutoRelogin in IniLive as the retry count and the millisecond interval.
        /// </summary>
        private const int AUTO_RELOGIN_COUNT = 3;
        private const int AUTO_RELOGIN_MS = 3000;
        private const int MESSAGE_KIND = 0;
        private const int MESSAGE_FLAG = 0;
        private const int MOBILE_PATH = 0;
        /// <summary>
        /// Fixed decoder settings applied in IniLive for every stream; SNAPSHOT_FORMAT is the
        /// format argument of get_SaveCurrentImage.
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 819200;
        private const int TIMEOUT = 5000;
        private const int SNAPSHOT_FORMAT = 0;
        private const string STREAM_FORMAT = "H264";
        private const string RESOLUTION = "D1";
        /// <summary>
        /// Hex colour strings turned into brushes by BrushConvert; CloseLive paints the border with
        /// COLOR_NORMAL.
        /// </summary>
        private const string COLOR_NORMAL = "#FF222222";
        private const string COLOR_SELECTED = "#FF3399FF";
        #endregion

        /// <summary>
        /// Shared converter that turns the hex strings used here into brushes for the border and
        /// the context menu rows.
        /// </summary>
        private BrushConverter BrushConvert;
        /// <summary>
        /// Its interval is set to 2 seconds in the constructor, and it is started when the control
        /// loads.
        /// </summary>
        private DispatcherTimer tMsg;

        /// <summary>
        /// Events raised to the host: OnCloseLive carries DeviceData.ID, OnGetSnapshot carries the
        /// saved file path, and the other two carry the Device itself.
        /// </summary>
        public delegate void VDEventHandler(object sender, object data);
        public event VDEventHandler OnCloseLive;
        public event VDEventHandler OnLBtnDoubleClk;
        public event VDEventHandler OnGetSnapshot;
        public event VDEventHandler OnSetAsJoystick;

        #region VDLive DependencyProperty
        /// <summary>
        /// Any change of DeviceData, including to null, reaches UpdateProperty through
        /// VDPropertyChange, so assigning a device is what opens or closes the stream.
        /// </summary>
        public static DependencyProperty DeviceDataProperty = DependencyProperty.Register("DeviceData", typeof(Device), typeof(VDLive), new PropertyMetadata(null, new PropertyChangedCallback(VDPropertyChange)));
        public Device DeviceData { get { return (Device)GetValue(DeviceDataProperty); } set { SetValue(DeviceDataProperty, value); } }
        private static void VDPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            VDLive live = (VDLive)obj;

            if (live != null)
            {
                live.UpdateProperty();
            }
        }
        #endregion

        #region VDLive - SnapshotPath DependencyProperty
        /// <summary>
        /// Root folder for snapshots; with the default empty string, SaveSnapshot does nothing.
        /// </summary>
        public static DependencyProperty SnapshotPathProperty = DependencyProperty.Register("SnapshotPath", typeof(string), typeof(VDLive), new PropertyMetadata("", new PropertyChangedCallback(ValuePropertyChange)));
        public string SnapshotPath { get { return (string)GetValue(SnapshotPathProperty); } set { SetValue(SnapshotPathProperty, value); } }
        private static void ValuePropertyChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VDLive focus = (VDLive)d;
            if (e.NewValue != null) focus.SnapshotPath = (string)e.NewValue;
        }
        #endregion

        #region VDLive - IsHighResolution DependencyProperty
        /// <summary>
        /// Selects the high or low branch of SetHighMedRes; defaults to false, which is the low
        /// branch.
        /// </summary>
        public static DependencyProperty ResolutionProperty = DependencyProperty.Register("IsHighResolution", typeof(bool), typeof(VDLive), new PropertyMetadata(false, new PropertyChangedCallback(ResPropertyChange)));
        public bool IsHighResolution { get { return (bool)GetValue(ResolutionProperty); } set { SetValue(ResolutionProperty, value); } }
        private static void ResPropertyChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VDLive focus = (VDLive)d;
            if (e.NewValue != null) focus.IsHighResolution = (bool)e.NewValue;
            // The value is pushed at once only when both a device and a decoder exist; otherwise
            // VD_OnLiveInfo applies it after the next login success.
            if (focus.DeviceData != null && focus.VD != null) focus.SetHighMedRes(focus.IsHighResolution);
        }        
        #endregion

        /// <summary>
        /// Alarm output state toggled by the alarm menu item; because it starts as true, the first
        /// click sends value 0.
        /// </summary>
        bool isAlarm = true;
        /// <summary>
        /// Holds the request built by the latest GetResultFromConfigCGI call and is replaced on
        /// each call.
        /// </summary>
        HttpWebRequest hwrCGICmd = null;

        public VDLive()
        {
            InitializeComponent();
            BrushConvert = new BrushConverter();
            tMsg = new DispatcherTimer();
            tMsg.Interval = TimeSpan.FromSeconds(2);
            tMsg.Tick += new EventHandler(TMsg_Tick);
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            tMsg.Start();
            // UpdateProperty also runs from the DeviceData callback. Because IniLive closes any
            // existing decoder first, a second call reopens the stream instead of stacking
            // decoders.
            UpdateProperty();
        }
        private void TMsg_Tick(object sender, EventArgs e){}

        public void UpdateProperty()
        {
            if (DeviceData != null)
            {
                string url  = string.Format("rtsp://{0}:{1}/live/video/pc/ch{2}", DeviceData.IP, DeviceData.Port, DeviceData.Channel);
                IniLive(url);
            }
            else
            {
                CloseLive();
            }
        }

        #region Live File Mode
        private void IniLive(string url)
        {
            // Any failure during setup is only written to debug output, so VD can be left created
            // but not opened.
            try
            {
                // Closing first keeps at most one decoder per control before a new one is assigned
                // to VD.
                CloseLive();

                VD = new AxVideoDecoderObj();
                VD.Dock = System.Windows.Forms.DockStyle.Fill;
                // Hosting in VDhost and CreateControl come before event wiring and the
                // configuration calls, so those calls reach a created control.
                VDhost.Child = VD;
                VD.CreateControl();
                VD.OnLiveInfo += VD_OnLiveInfo;
                VD.OnMouseMove += VD_OnMouseMove;
                VD.OnLButtonDblClk += VD_OnLButtonDblClk;
                VD.OnRButtonUp += VD_OnRButtonUp;

                // All configuration is applied before get_LiveOpen, so the connection starts with
                // TCP transport, the buffer size, timeout, stream format, resolution, title,
                // relogin policy and RTSP path already set.
                VD.get_SetLiveConfig(0, 0, 1, 0, 0);
                VD.get_SetLiveConfig(0, 11, 1, 0, 0);
                VD.get_SetTransferMethod(0, "TCP");
                VD.get_SetReceiveBufferSize(0, 0, RECEIVE_BUFFER_SIZE);
                VD.get_SetTimeout(0, 1, TIMEOUT);
                VD.get_SetStreamFormat(0, STREAM_FORMAT);
                VD.get_SetResolution(0, RESOLUTION);
                VD.get_SetMobilePath(0, MOBILE_PATH);
                VD.get_SetChannelTitle(DeviceData.Channel, string.Format("{0}{1}", "", DeviceData.Name));
                VD.get_SetAutoRelogin(0, AUTO_RELOGIN_COUNT, AUTO_RELOGIN_MS);
                VD.get_ShowErrorMsg(0, 0, 0);
                VD.get_SetSingleChannel(0, DeviceData.Channel);
                VD.get_SetRtspPath(0, url);
                Debug.WriteLine("[RTSP] " + url);
                VD.get_LiveOpen(0, DeviceData.IP, DeviceData.Port, DeviceData.UserName, DeviceData.Password);

                // Zero thickness while a stream is open; CloseLive restores a 1-pixel border.
                border.BorderThickness = new Thickness(0);

                imgClose.Visibility = Visibility.Hidden;
                imgClose.Visibility = Visibility.Visible;

            } catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
        }
        /// <summary>
        /// Releases and closes the decoder, disposes it and clears VD, then resets the border. When
        /// VD is already null, only the border is reset.
        /// </summary>
        public void CloseLive()
        {
            try
            {
                if (VD != null)
                {
                    VD.get_Release(0);
                    VD.get_LiveClose(0);
                    VD.Dispose();
                    // A null VD makes ResPropertyChange skip SetHighMedRes and makes later
                    // CloseLive calls skip teardown.
                    VD = null;
                }

                border.BorderBrush = (SolidColorBrush)BrushConvert.ConvertFrom(COLOR_NORMAL);
                border.BorderThickness = new Thickness(1);

            } catch (Exception ex) { Debug.WriteLine(ex.ToString()); }
            
        }
        /// <summary>
        /// Receives status text from the decoder. Only a text starting with Status=Login success
        /// triggers work: it applies the current IsHighResolution to the new session, so every
        /// reopen or relogin gets the chosen quality.
        /// </summary>
        private void VD_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            Debug.Write("Live " + e.theInfo);

            if (e.theInfo.StartsWith("Status=Login success"))
            {
                SetHighMedRes(IsHighResolution);
            }
            else if (e.theInfo.StartsWith("Status=Login fail"))
            {
                if (e.theInfo.Contains("Too many user login"))
                {

                }
                else
                {
                    
                }
            }
            else
            {
                if (e.theInfo.Contains("Disconnect Relogin"))
                {

                }
            }
        }
        /// <summary>
        /// Builds a SET_PARAMETER URL from the device kind and the requested quality, then hands it
        /// with the device credentials to get_SetParameter. The kind is NVR, DVR, or for other
        /// devices pro, res or old according to the Profile text. Each kind has its own key and its
        /// own high and low value. DeviceData and VD must both be non-null.
        /// </summary>
        public void SetHighMedRes(bool isHighRes)
        {
            string type = "";
            string ID = DeviceData.UserName;
            string PW = DeviceData.Password;
            string data = "";
            // NVR is tested first, so a device flagged as both NVR and DVR is treated as NVR.
            if (DeviceData.IsNVR || DeviceData.IsDVR)
            {
                type = DeviceData.IsNVR ? "NVR" : "DVR";
                data += "video_source: ";
            }
            else
            {
                // Profile must not be null for devices that are neither NVR nor DVR. Text
                // containing Profile wins over ResolutionIndependent, and anything else falls back
                // to old.
                if(DeviceData.Profile.Contains("Profile"))
                {
                    type = "pro";
                    data += "profile=";
                }
                else if (DeviceData.Profile.Contains("ResolutionIndependent"))
                {
                    type = "res";
                    data += "resolution=";
                }
                else
                {
                    type = "old";
                    data += "resolution=";
                }
            }

            if (isHighRes)
            {
                if (type == "NVR")
                {
                    // Example: an NVR on channel 3 gives video_source: RECORD&CH=3. A DVR on
                    // channel 3 gives RECORD, then CRLF, then video_ch: 3.
                    data += "RECORD&CH=" + DeviceData.Channel;
                }
                else if (type == "DVR")
                {
                    data += "RECORD\r\nvideo_ch: " + DeviceData.Channel;
                }
                else if (type == "pro")
                {
                    data += "1";
                }
                else if (type == "res")
                {
                    data += "HD1080P";
                }
                else if(type == "old")
                {
                    data += "SXGA";
                }

                string url = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", DeviceData.IP, DeviceData.Port, data);
                Debug.WriteLine(url);
                
                // The high setting is sent only when Path is "0" and the device is not a DVR on
                // channel 0; the low branch below drops the Path test.
                if (!(DeviceData.Channel == 0 && DeviceData.IsDVR) && DeviceData.Path == "0")
                {
                    VD.get_SetParameter(0, ID, PW, url);
                } 
            }
            else
            {
                // Low values: NVR and DVR use PC, profile devices use profile 2, and both
                // resolution kinds use VGA.
                string CH = "PC";
                string NVR = "2";
                string RES = "VGA";
                if(type == "NVR")
                {
                    data += CH + "&CH=" + DeviceData.Channel;
                }
                else if (type == "DVR")
                {
                    data += CH + "\r\nvideo_ch: " + DeviceData.Channel;
                }
                else if (type == "pro")
                {
                    data += NVR;
                }
                else if (type == "res")
                {
                    data += RES;
                }
                else if(type == "old")
                {
                    data += RES;
                }

                string url = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", DeviceData.IP, DeviceData.Port, data);
                Debug.WriteLine(url);
                
                if (!(DeviceData.Channel == 0 && DeviceData.IsDVR))
                {
                    VD.get_SetParameter(0, ID, PW, url);
                }
                else
                {

                }
            }
        }
        #endregion

        /// <summary>
        /// Opens the window button bar when the pointer is within 60 px of the right edge and 20 px
        /// of the top. Example: width 640, x 600, y 10 gives 40 &lt;= 60, so it opens.
        /// Border_MouseLeave closes it again.
        /// </summary>
        private void VD_OnMouseMove(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e)
        {
            int width = VD.Width;
            if ((width - e.theXPos <= 60) && (e.theYPos <= 20))
            {
                this.popupLiveWinBtns.IsOpen = true;
            }
        }
        private void VD_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            this.OnLBtnDoubleClk(this, this.DeviceData);
        }
        /// <summary>
        /// Opens the context menu on right-button release; each of its item handlers closes it
        /// again.
        /// </summary>
        private void VD_OnRButtonUp(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e)
        {
            this.popupLiveContextMenu.IsOpen = true;
        }
        
        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            this.popupLiveWinBtns.IsOpen = false;
        }
        private void ImgSnapshot_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popupLiveContextMenu.IsOpen = false;
            // Uses the current SnapshotPath value, after the menu has been closed.
            SaveSnapshot(SnapshotPath);
        }
        private void ImgAlarm_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // When isAlarm is false, sends value 1 and shows the on image; otherwise sends 0 and
            // shows the off image. Invoke runs on the UI thread here, so the UI waits on the HTTP
            // request for up to its 2000 ms timeout.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (!isAlarm)
                {
                    SetAlarmOut(1);
                    imgAlarm.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SpecificLiveMonitor;component/Resources/live-alarm-on.png"));
                    isAlarm = true;
                }
                else
                {
                    SetAlarmOut(0);
                    imgAlarm.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SpecificLiveMonitor;component/Resources/live-alarm-off.png"));
                    isAlarm = false;
                }
            }));
            popupLiveContextMenu.IsOpen = false;
        }
        private void ImgClose_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popupLiveContextMenu.IsOpen = false;
            // Passes only the device ID, not the Device.
            this.OnCloseLive(this, this.DeviceData.ID);
        }

        #region BestShot Image Save
        /// <summary>
        /// Creates a folder named &lt;path&gt;\CMS\yyyy-MM-dd HH-mm-ss for the current second and
        /// saves the decoder's current frame there as &lt;ID&gt;_&lt;Name&gt;_&lt;ffff&gt;.jpg,
        /// where ffff is ten-thousandths of a second. It then raises OnGetSnapshot with that file
        /// path. If the folder already exists, as with a second snapshot within the same second,
        /// nothing is saved.
        /// </summary>
        public void SaveSnapshot(string strSnapshotPath)
        {
            if (strSnapshotPath != "")
            {
                string directoryPath = string.Format(@"{0}\CMS\{1}", strSnapshotPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(directoryPath);
                        string filePath = string.Format(@"{0}\{1}_{2}_{3}.jpg", directoryPath, DeviceData.ID, DeviceData.Name, DateTime.Now.ToString("ffff"));
                        Debug.WriteLine(filePath);
                        // retVal is only logged, so OnGetSnapshot is raised whatever it returns;
                        // an exception skips the event.
                        int retVal = VD.get_SaveCurrentImage(0, filePath, SNAPSHOT_FORMAT);
                        Debug.WriteLine("RETURN: " + retVal);

                        OnGetSnapshot(this, filePath);

                    } catch (Exception ex) { Debug.WriteLine("EXCEPTION IN SaveSnapshot: " + ex.Message); }
                }
            }
        }
        #endregion
        #region Resulve Alarm
        public void SetAlarmOut(int onoff)
        {
            GetResultFromConfigCGI(DeviceData.IP, DeviceData.Port.ToString(), DeviceData.UserName, DeviceData.Password, "cgi-bin/user/IO.cgi", "set", "command=output&number=1&value=" + onoff, 2000);
        }
        #endregion
        public string GetResultFromConfigCGI(string strIp, string strPort, string strUserId, string strUserPw, string strCGICategory, string strCGIAction, string strCGIArgs, int iTimeout = 2000)
        {
            try
            {
                string strCGIArg = "";
                if (strCGIAction != "") strCGIArg = string.Format("action={0}&{1}", strCGIAction, strCGIArgs);
                hwrCGICmd = (HttpWebRequest)HttpWebRequest.Create(string.Format("http://{2}:{3}/{4}?{5}", strUserId, strUserPw, strIp, strPort, strCGICategory, strCGIArg));
                Debug.WriteLine(hwrCGICmd.RequestUri);
                hwrCGICmd.Timeout = iTimeout;
                // A null proxy sends the request directly to the device instead of through the
                // system proxy.
                hwrCGICmd.Proxy = null;
                hwrCGICmd.Method = "GET";
                String encoded = string.Format("{0}:{1}", strUserId, strUserPw);
                Byte[] toEncodeAsBytes = Encoding.UTF8.GetBytes(encoded);
                // Example: user u with password p encodes u:p as dTpw, giving the header value
                // Basic dTpw.
                String returnValue = Convert.ToBase64String(toEncodeAsBytes);
                hwrCGICmd.Headers.Add("Authorization", string.Format("Basic {0}", returnValue));
                using (HttpWebResponse response = (HttpWebResponse)hwrCGICmd.GetResponse())
                {
                    // Decodes the body with Encoding.Default, the system's default code page on
                    // .NET Framework.
                    System.IO.StreamReader parseData = new System.IO.StreamReader(response.GetResponseStream(), Encoding.Default);
                    return parseData.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN GetResultFromConfigCGI: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(string.Format("http://{2}:{3}/{4}", strUserId, strUserPw, strIp, strPort, strCGICategory));
                return "false";
            }
        }

        /// <summary>
        /// Hover highlight for context menu rows; the sender must be a StackPanel, and
        /// contextLive_MouseLeave restores the darker colour.
        /// </summary>
        private void contextLive_MouseEnter(object sender, MouseEventArgs e)
        {            
            (sender as StackPanel).Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF2389C6");
        }
        private void contextLive_MouseLeave(object sender, MouseEventArgs e)
        {            
            (sender as StackPanel).Background = (SolidColorBrush)BrushConvert.ConvertFrom("#FF282828");
        }

        /// <summary>
        /// Closes the menu and hands the whole Device to the host through OnSetAsJoystick.
        /// </summary>
        private void ImgJoystick_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popupLiveContextMenu.IsOpen = false;
            this.OnSetAsJoystick(this, this.DeviceData);        }
    }        
}
