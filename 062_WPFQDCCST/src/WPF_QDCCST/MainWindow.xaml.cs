/*
 * Hosts a camera settings window. On load it reads a device ID and an optional SQLite path from
 * the command line, looks the device up in a database, opens its RTSP live view and starts a
 * background read of the camera's current settings. The number of keys in that read (1, 10, 14, 24
 * or 25) decides which settings control is shown and which keys are parsed into the shared
 * m_MainUI model. Page buttons hide the settings menu and ask the chosen control to show one page,
 * and a right-click brings the menu back. Slider, combobox and checkbox handlers each send one
 * value to the camera through m_CGI. Zoom and focus buttons run one operation at a time on a
 * second worker while m_MainUI.IsBusy is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;

namespace WPF_QDCCST
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Operation codes passed as the argument of m_Thread_PTZ; m_Thread_PTZ_DoWork maps each of
        /// the seven to one m_CGI call.
        /// </summary>
        public enum PTZOPs
        {
            ZoomInMax,
            ZoomOutMax,
            ZoomIn,
            ZoomOut,
            FocusNear,
            FocusFar,
            FocusAuto
        };

        /// <summary>
        /// Gateway to the camera. It is created in the constructor, given its device record in
        /// Window_Loaded, and used by both workers and by every slider, combobox, checkbox and
        /// config button handler.
        /// </summary>
        private RenbeVik.CQCGI m_CGI;
        /// <summary>
        /// Shared settings model, created once in Window_Loaded. It is the DataContext of the
        /// window and of the chosen settings control. m_Thread_Init writes the startup values into
        /// it, and the combobox and checkbox handlers read their bound values from it.
        /// </summary>
        private UIData.CQMainUI m_MainUI;
        /// <summary>
        /// Runs one zoom or focus operation at a time. Each zoom button checks its IsBusy, so
        /// clicks that arrive during a run are dropped.
        /// </summary>
        private BackgroundWorker m_Thread_PTZ;
        /// <summary>
        /// Reads the camera's settings once. Only Window_Loaded starts it, after the live view is
        /// opened.
        /// </summary>
        private BackgroundWorker m_Thread_Init;
        /// <summary>
        /// Source of the device record. It is initialized as SQLite or MySQL in Window_Loaded
        /// before GetDevice reads from it.
        /// </summary>
        private DB.CQDataBase m_DB;
        
        /// <summary>
        /// Settings control picked by key count in m_Thread_Init_DoWork. It is null until that
        /// worker's UI step has run, and it stays null when the count matches no variant.
        /// </summary>
        private IQDCCS_ControlSelect DCCS_ControlSelect;

        /// <summary>
        /// Wires both workers before anything can start them. m_CGI exists from here, so
        /// Window_Loaded can assign its device.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            m_Thread_PTZ = new BackgroundWorker();
            m_Thread_PTZ.DoWork += new DoWorkEventHandler(m_Thread_PTZ_DoWork);
            m_Thread_Init = new BackgroundWorker();
            m_Thread_Init.DoWork += new DoWorkEventHandler(m_Thread_Init_DoWork);
            m_Thread_Init.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_Thread_Init_RunWorkerCompleted);
            m_CGI = new RenbeVik.CQCGI();
        }

        /// <summary>
        /// Runs on a worker thread. It fetches the key-to-text map and the Ezum groups, picks and
        /// shows a control on the UI thread, and then parses the values for that variant into
        /// m_MainUI.
        /// </summary>
        void m_Thread_Init_DoWork(object sender, DoWorkEventArgs e)
        {
            Dictionary<string, string> DCCSList;
            Dictionary<string, RenbeVik.CQEzumItem> EzumList;
            
            // Both reads use the device that Window_Loaded stored on m_CGI. The number of keys in
            // DCCSList, not their names, selects the variant below.
            m_CGI.GetDCCSList(out DCCSList);
            m_CGI.GetEzum(out EzumList);

            // Traces the total item count over all Ezum groups; for example, groups of 3 and 4
            // items trace 7.
            Trace.WriteLine(EzumList.Sum((x) =>
            {
                return x.Value.Items.Count;
            }));

            // Controls may only be touched on the UI thread. Dispatcher.Invoke blocks until this
            // block has run, so DCCS_ControlSelect and the control's DataContext are set before
            // the parsing below writes into m_MainUI.
            Dispatcher.Invoke(new Action(() =>
            {
                // These four controls are collapsed first, so the one made visible below is the
                // only one of them shown. dccs_control_10 is not in this list.
                dccs_control_1.Visibility = System.Windows.Visibility.Collapsed;
                dccs_control_14.Visibility = System.Windows.Visibility.Collapsed;
                dccs_control_24.Visibility = System.Windows.Visibility.Collapsed;
                dccs_control_25.Visibility = System.Windows.Visibility.Collapsed;

                // With a single key, which must be IRIntensityCtrl for the parse below to succeed,
                // the page buttons are set to Hidden. Hidden keeps their layout space, unlike
                // Collapsed. Only IRLevel is read.
                if (DCCSList.Count == 1)
                {
                    button_dayandnight.Visibility = System.Windows.Visibility.Hidden;
                    button_lightingcontrol.Visibility = System.Windows.Visibility.Hidden;
                    button_noisereducation.Visibility = System.Windows.Visibility.Hidden;
                    button_optical.Visibility = System.Windows.Visibility.Hidden;
                    button_color.Visibility = System.Windows.Visibility.Hidden;
                    button_imageenhance.Visibility = System.Windows.Visibility.Hidden;
                    button_advanceconfig.Visibility = System.Windows.Visibility.Hidden;

                    

                    // Each variant gets the same m_CGI and m_MainUI, so the values it edits and
                    // the values parsed below share one model.
                    dccs_control_1.m_CGI = m_CGI;
                    dccs_control_1.DataContext = m_MainUI;
                    dccs_control_1.Visibility = System.Windows.Visibility.Visible;
                    DCCS_ControlSelect = dccs_control_1;
                }
                else if (DCCSList.Count == 10){
                    dccs_control_10.m_CGI = m_CGI;
                    dccs_control_10.DataContext = m_MainUI;
                    dccs_control_10.Visibility = System.Windows.Visibility.Visible;
                    DCCS_ControlSelect = dccs_control_10;

                    // Only counts 10 and 14 pass the Ezum groups to their control.
                    DCCS_ControlSelect.SetEzumData(EzumList);
                }
                else if (DCCSList.Count == 14)
                {
                    dccs_control_14.m_CGI = m_CGI;
                    dccs_control_14.DataContext = m_MainUI;
                    dccs_control_14.Visibility = System.Windows.Visibility.Visible;
                    DCCS_ControlSelect = dccs_control_14;

                    DCCS_ControlSelect.SetEzumData(EzumList);
                }
                else if (DCCSList.Count == 24)
                {
                    dccs_control_24.m_CGI = m_CGI;
                    dccs_control_24.DataContext = m_MainUI;
                    dccs_control_24.Visibility = System.Windows.Visibility.Visible;
                    DCCS_ControlSelect = dccs_control_24;
                }
                else if (DCCSList.Count == 25)
                {
                    // This variant receives the gateway through a property named Gateway rather
                    // than m_CGI.
                    dccs_control_25.Gateway = m_CGI;
                    dccs_control_25.DataContext = m_MainUI;
                    dccs_control_25.Visibility = System.Windows.Visibility.Visible;
                    DCCS_ControlSelect = dccs_control_25;
                }



            }));

            // Each branch reads only the keys its device variant reports. A key that is missing
            // throws KeyNotFoundException, and text that is not numeric throws FormatException.
            // Either one ends the worker, and m_Thread_Init_RunWorkerCompleted traces it.
            if (DCCSList.Count == 1)
            {
                m_MainUI.IRLevel = int.Parse(DCCSList["IRIntensityCtrl"]);
            }//ver2
            else if (DCCSList.Count == 10)
            {
                // Ezum values are taken straight from the item's Value with no parsing. The group
                // and item names must match the camera's text exactly, e.g. group "Day&Night",
                // item "Mode".
                m_MainUI.Mode_Ver2 = EzumList["Day&Night"].Items["Mode"].Value;
                m_MainUI.DayToNight = EzumList["Day&Night"].Items["Day To Night"].Value;
                m_MainUI.NightToDay = EzumList["Day&Night"].Items["Night To Day"].Value;
                m_MainUI.DayNightDelayTime = EzumList["Day&Night"].Items["Day Night Delay Time"].Value;
                m_MainUI.IRLevel = int.Parse(DCCSList["IRIntensityCtrl"]);
                m_MainUI.AGCMax = int.Parse(DCCSList["AGCMax"]);
                m_MainUI.VideoSystem_Ver2 = int.Parse(DCCSList["VideoSystem"]);
                // A flag is true only when its text parses to exactly 1: "1" gives true, while "0"
                // or "2" give false.
                m_MainUI.Flip = int.Parse(DCCSList["Flip"]) == 1 ? true : false;
                m_MainUI.Mirror = int.Parse(DCCSList["Mirror"]) == 1 ? true : false;
                m_MainUI.Brightness = int.Parse(DCCSList["XarinaBrightness"]);
                m_MainUI.Saturation = int.Parse(DCCSList["XarinaColorSaturation"]);
                m_MainUI.AWE_Ver2 = EzumList["Color"].Items["AWB"].Value;
            }
            else if (DCCSList.Count == 14)
            {
                m_MainUI.Mode_Ver2 = EzumList["Day&Night"].Items["Mode"].Value;
                m_MainUI.DayToNight = EzumList["Day&Night"].Items["Day To Night"].Value;
                m_MainUI.NightToDay = EzumList["Day&Night"].Items["Night To Day"].Value;
                m_MainUI.DayNightDelayTime = EzumList["Day&Night"].Items["Day Night Delay Time"].Value;
                // BLC and HLC come from Ezum items rather than DCCSList. A Value of 1 maps to true
                // and anything else to false.
                m_MainUI.BLC = EzumList["Image Enhance"].Items["BLC"].Value == 1 ? true : false;
                m_MainUI.HLC = EzumList["Image Enhance"].Items["HLC"].Value == 1 ? true : false;
                m_MainUI.IRLevel = int.Parse(DCCSList["IRIntensityCtrl"]);
                m_MainUI.AGCMax = int.Parse(DCCSList["AGCMax"]);
                m_MainUI.Brightness = int.Parse(DCCSList["XarinaBrightness"]);
                m_MainUI.Contrast = int.Parse(DCCSList["Contrast"]);
                m_MainUI.Saturation = int.Parse(DCCSList["XarinaColorSaturation"]);
                m_MainUI.Hue = int.Parse(DCCSList["Hue"]);
                m_MainUI.FixedShutter_Ver2 = EzumList["Optical"].Items["Fix Shutter"].Value;
                m_MainUI.Flickless = int.Parse(DCCSList["ExposureControl"]);
                m_MainUI.VideoSystem_Ver2 = int.Parse(DCCSList["VideoSystem"]);
                m_MainUI.Flip = int.Parse(DCCSList["Flip"]) == 1 ? true : false;
                m_MainUI.Mirror = int.Parse(DCCSList["Mirror"]) == 1 ? true : false;
            }
            else if (DCCSList.Count == 24)
            {

                // Counts 24 and 25 read the same 22 keys, and count 25 adds Denoise2D. Unlike
                // counts 10 and 14, they fill the non-ver2 fields such as VideoSystem,
                // FixedShutter and AWE.
                m_MainUI.Lux = int.Parse(DCCSList["IRTurnOnLevel"]);
                m_MainUI.IRControl = int.Parse(DCCSList["IRControl"]);
                m_MainUI.IRDelayTime = int.Parse(DCCSList["IRExtendTime"]);
                // IREnhance is true only when IRIntensity reads exactly 10: "10" gives true, and
                // "9" or "1" give false.
                m_MainUI.IREnhance = int.Parse(DCCSList["IRIntensity"]) == 10 ? true : false;
                m_MainUI.Denoise3D = int.Parse(DCCSList["Denoise"]);
                m_MainUI.FixedShutter = int.Parse(DCCSList["FixShutter"]);
                m_MainUI.SlowShutter = int.Parse(DCCSList["SlowShutter"]);
                m_MainUI.ExposureValue = int.Parse(DCCSList["ExposureValue"]);
                m_MainUI.FocusMode = int.Parse(DCCSList["XarinaFocusMode"]);
                m_MainUI.Brightness = int.Parse(DCCSList["XarinaBrightness"]);
                m_MainUI.Contrast = int.Parse(DCCSList["Contrast"]);
                m_MainUI.Saturation = int.Parse(DCCSList["XarinaColorSaturation"]);
                m_MainUI.Hue = int.Parse(DCCSList["Hue"]);
                m_MainUI.Sharpness = int.Parse(DCCSList["XarinaShapness"]);
                m_MainUI.AWE = int.Parse(DCCSList["XarinaWhiteBalance"]);
                m_MainUI.WDR = int.Parse(DCCSList["WDR"]);
                m_MainUI.Defog = int.Parse(DCCSList["Defog"]) == 1 ? true : false;
                m_MainUI.DisplayZoomRatio = int.Parse(DCCSList["DisplayOSD"]) == 1 ? true : false;
                m_MainUI.VideoSystem = int.Parse(DCCSList["VideoSystem"]);
                m_MainUI.Flip = int.Parse(DCCSList["Flip"]) == 1 ? true : false;
                m_MainUI.Mirror = int.Parse(DCCSList["Mirror"]) == 1 ? true : false;
                m_MainUI.AngleOfView = int.Parse(DCCSList["AngleOfView"]) == 1 ? true : false;
            }
            else if (DCCSList.Count == 25)
            {
                

                m_MainUI.Lux = int.Parse(DCCSList["IRTurnOnLevel"]);
                m_MainUI.IRControl = int.Parse(DCCSList["IRControl"]);
                m_MainUI.IRDelayTime = int.Parse(DCCSList["IRExtendTime"]);
                m_MainUI.IREnhance = int.Parse(DCCSList["IRIntensity"]) == 10 ? true : false;
                m_MainUI.Denoise2D = int.Parse(DCCSList["Denoise2D"]);
                m_MainUI.Denoise3D = int.Parse(DCCSList["Denoise"]);
                m_MainUI.FixedShutter = int.Parse(DCCSList["FixShutter"]);
                m_MainUI.SlowShutter = int.Parse(DCCSList["SlowShutter"]);
                m_MainUI.ExposureValue = int.Parse(DCCSList["ExposureValue"]);
                m_MainUI.FocusMode = int.Parse(DCCSList["XarinaFocusMode"]);
                m_MainUI.Brightness = int.Parse(DCCSList["XarinaBrightness"]);
                m_MainUI.Contrast = int.Parse(DCCSList["Contrast"]);
                m_MainUI.Saturation = int.Parse(DCCSList["XarinaColorSaturation"]);
                m_MainUI.Hue = int.Parse(DCCSList["Hue"]);
                m_MainUI.Sharpness = int.Parse(DCCSList["XarinaShapness"]);
                m_MainUI.AWE = int.Parse(DCCSList["XarinaWhiteBalance"]);
                m_MainUI.WDR = int.Parse(DCCSList["WDR"]);
                m_MainUI.Defog = int.Parse(DCCSList["Defog"]) == 1 ? true : false;
                m_MainUI.DisplayZoomRatio = int.Parse(DCCSList["DisplayOSD"]) == 1 ? true : false;
                m_MainUI.VideoSystem = int.Parse(DCCSList["VideoSystem"]);
                m_MainUI.Flip = int.Parse(DCCSList["Flip"]) == 1 ? true : false;
                m_MainUI.Mirror = int.Parse(DCCSList["Mirror"]) == 1 ? true : false;
                m_MainUI.AngleOfView = int.Parse(DCCSList["AngleOfView"]) == 1 ? true : false;
            }
            else
            {
                // Any other key count leaves DCCS_ControlSelect null and writes nothing into
                // m_MainUI.
                Trace.WriteLine("");
            }

            // This clears the busy flag that Window_Loaded set; after a failed lookup above,
            // m_Thread_Init_RunWorkerCompleted clears it.
            m_MainUI.IsBusy = false;
        }

        /// <summary>
        /// BackgroundWorker raises this after DoWork ends, whether it returned or threw, with any
        /// exception in e.Error. Because the worker was started from the UI thread, this runs
        /// there.
        /// </summary>
        private void m_Thread_Init_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Trace.WriteLine("DCCS init: " + e.Error.Message);
            }
            m_MainUI.IsBusy = false;
        }

        /// <summary>
        /// Runs one PTZOPs command on a worker thread. The clicked button set m_MainUI.IsBusy
        /// before starting it.
        /// </summary>
        void m_Thread_PTZ_DoWork(object sender, DoWorkEventArgs e)
        {
            // An argument that is not a PTZOPs skips the switch but still clears IsBusy below.
            if(e.Argument is PTZOPs)
            {
                PTZOPs op = (PTZOPs)e.Argument;
                switch(op)
                {
                    case PTZOPs.FocusAuto:
                        m_CGI.AutoFocus();
                        // The one-second sleep keeps the worker busy, so the zoom buttons' IsBusy
                        // checks reject further steps for at least that long. The two max-zoom
                        // cases end as soon as their call returns.
                        Thread.Sleep(1000);
                        break;
                    case PTZOPs.FocusFar:
                        m_CGI.FocusFar();
                        Thread.Sleep(1000);
                        break;
                    case PTZOPs.FocusNear:
                        m_CGI.FocusNear();
                        Thread.Sleep(1000);
                        break;
                    case PTZOPs.ZoomIn:
                        m_CGI.ZoomTele();
                        Thread.Sleep(1000);
                        break;
                    case PTZOPs.ZoomInMax:
                        m_CGI.MaxZoomTele();
                        break;
                    case PTZOPs.ZoomOut:
                        m_CGI.ZoomWide();
                        Thread.Sleep(1000);
                        break;
                    case PTZOPs.ZoomOutMax:
                        m_CGI.MaxZoomWide();
                        break;
                }
            }

            // Cleared from the worker thread once the command and any wait have finished.
            m_MainUI.IsBusy = false;
        }

        /// <summary>
        /// Loaded can fire more than once for a window. The null check on m_MainUI makes this setup
        /// run only the first time.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(m_MainUI == null)
            {
                m_MainUI = new UIData.CQMainUI();
                bool bParse = true;
                // Set before any control receives m_MainUI, so the window's bindings and the
                // chosen control share one model.
                DataContext = m_MainUI;

                m_DB = new DB.CQDataBase();

                // Without an argument, DeviceID stays 34 and bParse stays false. The device is
                // still looked up and assigned, but no stream opens and no settings are read.
                int DeviceID = 34;
                bParse = false;

                // args[0] is the program path, so args[1] is the device ID and args[2] is an
                // optional SQLite database path. All arguments are traced.
                string[] args = Environment.GetCommandLineArgs();
                for (int i = 0; i < args.Length;i++)
                {
                    Trace.WriteLine("DCCS " + args[i]);
                }

                if (args.Length > 1)
                {
                    // int.TryParse sets DeviceID to 0 when the text is not a number. For example,
                    // "cam" gives 0 and false, while "12" gives 12 and true.
                    bParse = int.TryParse(args[1], out DeviceID);
                }
                else
                {
                    bParse = false;
                }

                // The database must be initialized before GetDevice reads from it: as SQLite from
                // args[2] when given, else as MySQL.
                if(args.Length > 2)
                {
                    Trace.WriteLine("DCCS SQLite:"+args[2]);
                    m_DB.InitSQLite(args[2]);
                }
                else
                {
                    Trace.WriteLine("DCCS MySQL");
                    m_DB.InitMySQL();
                }
                Trace.WriteLine("DCCS deviceID:" + DeviceID);

                

                // The record is stored on m_CGI before the RTSP URL below reads its fields and
                // before m_Thread_Init uses m_CGI.
                Define.CQDevice device;
                m_DB.GetDevice(DeviceID, out device);

                m_CGI.Device = device;

                Trace.WriteLine("DCCS :" + device.ToString());
                // Only a device ID parsed from the command line opens the live view and starts the
                // settings read.
                if(bParse)
                {
                    // Raised here and cleared when m_Thread_Init finishes, whether it succeeds or
                    // throws.
                    m_MainUI.IsBusy = true;

                    
                    // The account and password go into the userinfo part of the URL. Channel N
                    // ends the path as chN; for example, channel 2 gives /live/video/pc/ch2.
                    string source = string.Format(@"rtsp://{0}:{1}@{2}:{3}/live/video/pc/ch{4}", m_CGI.Device.Account, m_CGI.Device.Password, m_CGI.Device.IP, m_CGI.Device.Port, m_CGI.Device.Channel);

                    ui_live.OpenLive(source, Stretch.Uniform);

                    // Runs m_Thread_Init_DoWork on a worker thread; Window_Loaded returns without
                    // waiting for it.
                    m_Thread_Init.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Each page button hides the menu and asks the chosen control to show one page. This
        /// requires DCCS_ControlSelect to have been set by m_Thread_Init_DoWork.
        /// </summary>
        private void button_dayandnight_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_DayNight();
        }

        private void button_optical_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_Optical();
        }

        private void button_color_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_Color();
        }
        
        private void button_imageenhance_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_ImageEnhance();
        }

        /// <summary>
        /// Unlike the other page buttons, zoom shows a panel owned by this window rather than a
        /// page of the chosen control.
        /// </summary>
        private void button_zoom_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;
            wrappanel_zoom_setting.Visibility = System.Windows.Visibility.Visible;
        }

        private void button_advanceconfig_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_AdvanceConfig();
        }


        /// <summary>
        /// A right-click restores the settings menu and hides the open pages: the control's pages
        /// through AllHidden, and the window's own zoom panel.
        /// </summary>
        private void Window_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Visible;
            // A right-click can arrive before m_Thread_Init has picked a control, or when no
            // variant matched, so the call is skipped while the field is null.
            if (DCCS_ControlSelect != null)
            {
                DCCS_ControlSelect.AllHidden();
            }
            wrappanel_zoom_setting.Visibility = System.Windows.Visibility.Collapsed;

        }

        private void button_lightingcontrol_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_LightControl();
        }

        private void button_noisereducation_Click(object sender, RoutedEventArgs e)
        {
            wrap_settings.Visibility = System.Windows.Visibility.Hidden;

            DCCS_ControlSelect.Switch_NoiseReducation();
        }

        /// <summary>
        /// Sends only while the mouse is captured within the slider, that is, during a user drag or
        /// click. Changes made by binding, such as the startup values, send nothing. The double is
        /// truncated, so 12.7 sends 12.
        /// </summary>
        private void slider_dayandnight_lux_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if(slider.IsMouseCaptureWithin)
            {
                m_CGI.SetLux((int)slider.Value);
            }
            
        }

        /// <summary>
        /// A selection with no removed item is the first one, made when binding sets the startup
        /// value, so only a change from an existing selection is sent. The value comes from
        /// m_MainUI.IRControl, not from the combobox's own item.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetIRControl(m_MainUI.IRControl);
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetIRDelayTime((int)slider.Value);
            }
        }

        /// <summary>
        /// Click fires only for user toggles, not when binding changes IsChecked, so startup values
        /// are not sent back. The bound m_MainUI value is sent.
        /// </summary>
        private void checkbox_irenhance_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetIREnhance(m_MainUI.IREnhance);
        }

        private void silder_noisereducation_3d_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetDenoise_3D((int)slider.Value);
            }
        }

        private void slider_noisereducation_2d_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetDenoise_2D((int)slider.Value);
            }
        }

        /// <summary>
        /// Follows the same first-selection rule as the other comboboxes and sends the model's
        /// FixedShutter, read from FixShutter for counts 24 and 25.
        /// </summary>
        private void combobox_optical_fixedshutter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.RemovedItems.Count > 0)
            {
                m_CGI.SetFixedShutter(m_MainUI.FixedShutter);
            }
        }

        private void combobox_optical_slowshutter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetSlowShutter(m_MainUI.SlowShutter);
            }
        }

        private void slider_optical_exposurevalue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetExposureValue((int)slider.Value);
            }
        }

        private void combobox_optical_focusmode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetXarinaFocusMode(m_MainUI.FocusMode);
            }
        }

        private void slider_color_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetBrightness((int)slider.Value);
            }
        }

        private void slider_color_contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetContrast((int)slider.Value);
            }
        }

        private void slider_color_saturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetSaturation((int)slider.Value);
            }
        }

        private void slider_color_hue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetHue((int)slider.Value);
            }
        }

        private void slider_color_sharpness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetSharpness((int)slider.Value);
            }
        }

        /// <summary>
        /// AWE is the non-ver2 white balance, parsed from XarinaWhiteBalance for counts 24 and 25.
        /// </summary>
        private void combobox_color_awb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetAWE(m_MainUI.AWE);
            }
        }

        private void combobox_imageenhance_wdr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetWDR(m_MainUI.WDR);
            }
        }

        /// <summary>
        /// Defog is sent as the bound bool; it was true at startup only when the Defog key read 1.
        /// </summary>
        private void checkbox_advancecondig_defog_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetDefog(m_MainUI.Defog);
        }

        private void checkbox_advancecondig_displayzoomratio_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetDisplayZoomRatio(m_MainUI.DisplayZoomRatio);
        }

        /// <summary>
        /// Sends the non-ver2 VideoSystem field, which is filled at startup only for counts 24 and
        /// 25.
        /// </summary>
        private void combobox_advancecondig_videoconfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetVideoSystem(m_MainUI.VideoSystem);
            }
        }

        private void checkbox__advancecondig_mirror_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetMirror(m_MainUI.Mirror);
        }

        private void checkbox_advancecondig_flip_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetFlip(m_MainUI.Flip);
        }

        private void checkbox__advancecondig_angleofview_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.SetAngleOfView(m_MainUI.AngleOfView);
        }

        /// <summary>
        /// Reboot and ResetDefault are sent at once on the UI thread and do not change IsBusy.
        /// </summary>
        private void button__advancecondig_reboot_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.Reboot();
        }

        private void button__advancecondig_resetdefault_Click(object sender, RoutedEventArgs e)
        {
            m_CGI.ResetDefault();
        }

        /// <summary>
        /// Each zoom or focus button starts the PTZ worker only when it is idle; a click during a
        /// run is dropped, not queued. IsBusy is raised before RunWorkerAsync, so the model shows
        /// the run from its start until the worker clears it.
        /// </summary>
        private void button_zoom_maxzoomtele_Click(object sender, RoutedEventArgs e)
        {
            if(m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.ZoomInMax);
            }
        }

        private void button_zoom_maxzoomwide_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.ZoomOutMax);
            }
        }

        private void button_zoom_zoomtele_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.ZoomIn);
            }
        }

        private void button_zoom_zoomwide_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.ZoomOut);
            }
        }

        private void button_zoom_focusnear_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.FocusNear);
            }
        }

        private void button_zoom_focusfar_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.FocusFar);
            }
        }

        private void button_zoom_autofocus_Click(object sender, RoutedEventArgs e)
        {
            if (m_Thread_PTZ.IsBusy == false)
            {
                m_MainUI.IsBusy = true;
                m_Thread_PTZ.RunWorkerAsync(PTZOPs.FocusAuto);
            }
        }

        /// <summary>
        /// Sends m_MainUI.AGCMax, which is parsed at startup for counts 10 and 14.
        /// </summary>
        private void combobox_noisereducation_agc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetAGC(m_MainUI.AGCMax);
            }
        }

        /// <summary>
        /// Flickless is loaded from the ExposureControl key for count 14 and sent back through
        /// SetExposureControl.
        /// </summary>
        private void combobox_optical_flickless_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetExposureControl(m_MainUI.Flickless);
            }
        }

        
        /// <summary>
        /// Sends the IR level, which is parsed at startup from IRIntensityCtrl for counts 1, 10 and
        /// 14.
        /// </summary>
        private void slider_lightingcontrol_irlevel_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                m_CGI.SetIRlevel((int)slider.Value);
            }
        }


        /// <summary>
        /// The ver2 handlers send through SetEzum, using the Command of the CQEzumItem held in the
        /// sender's Tag, so the Tag must hold such an item.
        /// </summary>
        private void combobox_optical_fixedshutter_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                ComboBox cb = sender as ComboBox;
                RenbeVik.CQEzumItem item = cb.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, m_MainUI.FixedShutter_Ver2);
            }
        
        }

        /// <summary>
        /// Sends the bound Mode_Ver2, loaded from the Day&amp;Night group's Mode item, under the
        /// Tag item's command.
        /// </summary>
        private void combobox_mode_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                FrameworkElement fe = sender as FrameworkElement;
                RenbeVik.CQEzumItem item = fe.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, m_MainUI.Mode_Ver2);
            }
        }

        /// <summary>
        /// Each Day&amp;Night slider sends its value truncated to int under its own Tag item's
        /// command; a drag to 30.6 sends 30.
        /// </summary>
        private void slider_dayandnight_daytonight_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                RenbeVik.CQEzumItem item = slider.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, (int)slider.Value);
            }
        }

        private void slider_dayandnight_nighttoday_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                RenbeVik.CQEzumItem item = slider.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, (int)slider.Value);
            }
        }

        private void slider_dayandnight_daynightdelaytime_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                RenbeVik.CQEzumItem item = slider.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, (int)slider.Value);
            }
        }

        private void combobox_color_awb_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                FrameworkElement fe = sender as FrameworkElement;
                RenbeVik.CQEzumItem item = fe.Tag as RenbeVik.CQEzumItem;
                m_CGI.SetEzum(item.Command, m_MainUI.AWE_Ver2);
            }
        }

        /// <summary>
        /// BLC and HLC send 1 when the bound flag is true and 0 otherwise, matching the startup
        /// rule that maps Value 1 to true.
        /// </summary>
        private void checkbox_imageenhance_blc_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            RenbeVik.CQEzumItem item = fe.Tag as RenbeVik.CQEzumItem;
            m_CGI.SetEzum(item.Command, m_MainUI.BLC ? 1 : 0);

            
        }

        private void checkbox_imageenhance_hlc_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            RenbeVik.CQEzumItem item = fe.Tag as RenbeVik.CQEzumItem;
            m_CGI.SetEzum(item.Command, m_MainUI.HLC ? 1 : 0);
        }

        /// <summary>
        /// The ver2 video system still goes through SetVideoSystem rather than SetEzum, using
        /// VideoSystem_Ver2 as parsed for counts 10 and 14.
        /// </summary>
        private void combobox_advancecondig_videosystem_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                m_CGI.SetVideoSystem(m_MainUI.VideoSystem_Ver2);
            }
        }
    }
}
