/*
 * A WPF user control that shows one camera settings panel at a time and passes the user's edits to
 * a gateway object. The Switch_ methods first collapse all seven panels through AllHidden and then
 * make one panel visible. Combo box and check box handlers read the new value from the CQMainUI
 * that arrives as DataContext. Slider handlers read the value from the slider itself. Each handler
 * then calls the matching Gateway setter, so both Gateway and the DataContext must be in place
 * before the user touches any control.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using RenbeVik;
using WPF_QDCCST.UIData;

namespace WPF_QDCCST
{
    /// <summary>
    /// DCCS_Control_25.xaml 的互動邏輯
    /// </summary>
    public partial class DCCS_Control_25 : UserControl, IQDCCS_ControlSelect
    {
        /// <summary>
        /// Public field assigned from outside this control. Every button, combo box, slider and
        /// check box handler dereferences it without a check, so it must be set before the user
        /// interacts with the panels.
        /// </summary>
        public CQCGI Gateway;
        /// <summary>
        /// View model captured in UserControl_DataContextChanged and replaced each time the
        /// DataContext changes. The combo box and check box handlers read their values from it.
        /// </summary>
        private CQMainUI m_MainUI;

        public DCCS_Control_25()
        {
            // Builds the named grids from the XAML. The Switch_ methods and AllHidden refer to
            // those grids, so they can only run after construction.
            InitializeComponent();
        }

        #region IDCCS_ControlSele
        /// <summary>
        /// Each Switch_ method follows the same pattern: call AllHidden, show a single grid, then
        /// return true unconditionally.
        /// </summary>
        public bool Switch_DayNight()
        {
            AllHidden();
            grid_dayandnight_setting_ver3.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_LightControl()
        {
            AllHidden();
            grid_lightingcontrol_setting_ver3.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_NoiseReducation()
        {
            AllHidden();
            grid_noisereducation_setting_ver3.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_Optical()
        {
            AllHidden();
            grid_optical_setting_ver3.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_Color()
        {
            AllHidden();
            grid_color_setting.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_ImageEnhance()
        {
            AllHidden();
            grid_imageenhance_setting_ver3.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// No zoom grid is made visible here, so after this call every settings panel stays
        /// collapsed.
        /// </summary>
        public bool Switch_Zoom()
        {
            AllHidden();
            return true;
        }

        public bool Switch_AdvanceConfig()
        {
            AllHidden();
            grid_advanceconfig_setting.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Uses Collapsed rather than Hidden so the hidden panels reserve no layout space. The
        /// result is that only the panel a Switch_ method makes visible takes up room. Any new
        /// panel grid must be added to this list, or it will stay on screen when another panel is
        /// selected.
        /// </summary>
        public bool AllHidden()
        {
            grid_advanceconfig_setting.Visibility = Visibility.Collapsed;
            grid_color_setting.Visibility = Visibility.Collapsed;
            grid_dayandnight_setting_ver3.Visibility = Visibility.Collapsed;
            grid_imageenhance_setting_ver3.Visibility = Visibility.Collapsed;
            grid_lightingcontrol_setting_ver3.Visibility = Visibility.Collapsed;
            grid_noisereducation_setting_ver3.Visibility = Visibility.Collapsed;
            grid_optical_setting_ver3.Visibility = Visibility.Collapsed;

            return true;
        }
        #endregion

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The as cast yields null when the new DataContext is not a CQMainUI. Any later combo
            // box or check box handler would then have no model to read from.
            m_MainUI = e.NewValue as CQMainUI;
        }

        // Button //
        // Reboot
        private void button__advancecondig_reboot_Click(object sender, RoutedEventArgs e)
        {
            // Sends the command as soon as the button is clicked; no confirmation step exists in
            // this control.
            Gateway.Reboot();
        }

        // Reset default
        private void button__advancecondig_resetdefault_Click(object sender, RoutedEventArgs e)
        {
            Gateway.ResetDefault();
        }

        // ComboBox //
        // Video System
        private void combobox_advancecondig_videoconfig_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // RemovedItems is empty when a selection is made from nothing, as happens during
            // initial binding. This check means only a change away from an existing choice reaches
            // the device. The value sent comes from m_MainUI rather than from the combo box, so
            // the binding must already have written the new selection. The other combo box
            // handlers below use the same guard.
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetVideoSystem(m_MainUI.VideoSystem);
            }
        }
        // AE/W
        private void combobox_color_awb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetAWE(m_MainUI.AWE);
            }
        }

        // WDR
        private void combobox_imageenhance_wdr_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetWDR(m_MainUI.WDR);
            }
        }

        // Fixed Shutter
        private void combobox_optical_fixedshutter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetFixedShutter(m_MainUI.FixedShutter);
            }
        }

        // Focus Mode
        private void combobox_optical_focusmode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetXarinaFocusMode(m_MainUI.FocusMode);
            }
        }

        // Slow Shutter
        private void combobox_optical_slowshutter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                Gateway.SetSlowShutter(m_MainUI.SlowShutter);
            }
        }

        // IR Control
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                // Despite its generic name, this handler drives only the IR control setting.
                Gateway.SetIRControl(m_MainUI.IRControl);
            }
        }

        // Slider //
        // Day and night
        // Lux
        private void slider_dayandnight_lux_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // IsMouseCaptureWithin is true only while the user holds the slider with the mouse.
            // Value changes from bindings, code or the keyboard are therefore not sent. The double
            // is truncated toward zero by the cast, so 12.7 becomes 12. A drag sends one command
            // for every ValueChanged it raises.
            if (slider.IsMouseCaptureWithin) Gateway.SetLux((int)slider.Value);
        }
        
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // Uses the same mouse capture gate as the lux slider, here sending the IR delay time.
            if (slider.IsMouseCaptureWithin) Gateway.SetIRDelayTime((int)slider.Value);
        }
        
        private void checkbox_irenhance_Click(object sender, RoutedEventArgs e)
        {
            // Click is raised after the check box toggles, and the handler sends the bound
            // IREnhance value. This relies on the binding having already stored the new checked
            // state. The check boxes further down follow the same pattern.
            Gateway.SetIREnhance(m_MainUI.IREnhance);
        }
        
        //Noise reducation
        //3D denoise strength
        private void silder_noisereducation_3d_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // Both denoise sliders send on every drag step, so one drag can issue many SetDenoise
            // calls in a row.
            if (slider.IsMouseCaptureWithin) Gateway.SetDenoise_3D((int)slider.Value);

        }
        //2D denoise strength
        private void slider_noisereducation_2d_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin) Gateway.SetDenoise_2D((int)slider.Value);

        }
        //Optical
        //Exposure value
        private void slider_optical_exposurevalue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // The exposure value is sent as a truncated integer, the same way as the other
            // sliders.
            if (slider.IsMouseCaptureWithin) Gateway.SetExposureValue((int)slider.Value);

        }

        // Color
        // Brightness
        private void slider_color_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // The color sliders (brightness, contrast, saturation, hue, sharpness) all share this
            // capture check and truncating cast.
            if (slider.IsMouseCaptureWithin) Gateway.SetBrightness((int)slider.Value);
        }

        // Contrast
        private void slider_color_contrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin) Gateway.SetContrast((int)slider.Value);
        }

        // Saturation
        private void slider_color_saturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin) Gateway.SetSaturation((int)slider.Value);
        }

        // Hue
        private void slider_color_hue_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin) Gateway.SetHue((int)slider.Value);
        }

        // Sharpness
        private void slider_color_sharpness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin) Gateway.SetSharpness((int)slider.Value);
        }

        // Button //
        private void checkbox_advancecondig_defog_Click(object sender, RoutedEventArgs e)
        {
            // Sends the model's Defog value rather than reading the check box, so it depends on
            // the binding just as the other check box handlers do.
            Gateway.SetDefog(m_MainUI.Defog);
        }

        private void checkbox_advancecondig_displayzoomratio_Click(object sender, RoutedEventArgs e)
        {
            Gateway.SetDisplayZoomRatio(m_MainUI.DisplayZoomRatio);
        }

        private void checkbox_advancecondig_flip_Click(object sender, RoutedEventArgs e)
        {
            Gateway.SetFlip(m_MainUI.Flip);
        }

        private void checkbox__advancecondig_mirror_Click(object sender, RoutedEventArgs e)
        {
            Gateway.SetMirror(m_MainUI.Mirror);
        }

        private void checkbox__advancecondig_angleofview_Click(object sender, RoutedEventArgs e)
        {
            Gateway.SetAngleOfView(m_MainUI.AngleOfView);
        }
        #region IQDCCS_ControlSelect

        /// <summary>
        /// Ignores the dictionary it receives and stores nothing. It always reports success.
        /// </summary>
        public bool SetEzumData(Dictionary<string, CQEzumItem> items)
        {
            return true;
        }
        #endregion
    }
}
