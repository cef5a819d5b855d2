/*
 * Hosts the camera settings panels and turns user edits into calls on m_CGI. The Switch methods of
 * IQDCCS_ControlSelect show one panel at a time, and each first hides every panel through
 * AllHidden. SetEzumData must run before the user touches the mode, day/night, AWB, shutter or
 * back light controls, because it stores in each control's Tag the CQEzumItem whose Command the
 * handlers send. The DataContextChanged handler keeps the CQMainUI in m_MainUI, and several
 * handlers send values read from it rather than from the sender. m_CGI is a public field that must
 * be assigned from outside before any handler runs.
 */
using System.Collections.Generic;
using RenbeVik;
using System.Windows.Controls;
using System.Windows;
using WPF_QDCCST.UIData;

namespace WPF_QDCCST
{
    public partial class DCCS_Control_10 : UserControl, IQDCCS_ControlSelect
    {
        /// <summary>
        /// Receives every setting change from this control; it is never assigned in this class, so
        /// each handler throws NullReferenceException while it is null.
        /// </summary>
        public CQCGI m_CGI;

        //UI控件當前數求
        private UIData.CQMainUI m_MainUI;

        public DCCS_Control_10()
        {
            InitializeComponent();
        }

        #region IQDCCS_ControlSelect 成員

        /// <summary>
        /// Hiding first, then showing, leaves only the requested panel visible whatever was shown
        /// before; every Switch method returns true unconditionally.
        /// </summary>
        public bool Switch_DayNight()
        {
            AllHidden();
            //切換到DayNight面板
            grid_dayandnight_setting_ver2.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_LightControl()
        {
            AllHidden();
            //切換到LightControl面板
            grid_lightingcontrol_setting_ver2.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_NoiseReducation()
        {
            AllHidden();
            //切換到NoiseReducation面板
            grid_noisereducation_setting_ver2.Visibility = Visibility.Visible;
            return true;
        }

        public bool Switch_Optical()
        {
            AllHidden();
            grid_optical_setting_ver2.Visibility = Visibility.Visible;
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
            //切換到ImageEnhance面板
            grid_imageenhance_setting.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Hides every panel and shows none, so after this call the whole settings area is empty.
        /// </summary>
        public bool Switch_Zoom()
        {
            AllHidden();
            return true;
        }

        public bool Switch_AdvanceConfig()
        {
            AllHidden();
            //切換到AdvanceConfig面板
            grid_advanceconfig_setting.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps each grid's layout space; a new panel grid must also be
        /// listed here, or it stays visible after switching to another panel.
        /// </summary>
        public bool AllHidden()
        {
            //隱藏全部面板
            grid_advanceconfig_setting.Visibility = Visibility.Hidden;
            grid_color_setting.Visibility = Visibility.Hidden;
            grid_dayandnight_setting_ver2.Visibility = Visibility.Hidden;
            grid_imageenhance_setting.Visibility = Visibility.Hidden;
            grid_lightingcontrol_setting_ver2.Visibility = Visibility.Hidden;
            grid_noisereducation_setting_ver2.Visibility = Visibility.Hidden;
            grid_optical_setting_ver2.Visibility = Visibility.Hidden;
            return true;
        }
        #endregion

        /// <summary>
        /// 恢復出廠設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button__advancecondig_resetdefault_Click(object sender, RoutedEventArgs e)
        {
            // Sends the reset with no arguments, and the values held in m_MainUI are not refreshed
            // here.
            m_CGI.ResetDefault();
        }

        private void combobox_advancecondig_videosystem_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // A first selection on an empty ComboBox removes nothing, so it is not sent; when
            // SelectedIndex goes from -1 to 0, for example, only AddedItems is filled.
            if (e.RemovedItems.Count > 0)
            {
                // The value sent comes from m_MainUI, not from the ComboBox, so it is whatever
                // VideoSystem_Ver2 holds when this event fires.
                m_CGI.SetVideoSystem(m_MainUI.VideoSystem_Ver2);
            }

        }

        /// <summary>
        /// 視訊鏡像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox__advancecondig_mirror_Click(object sender, RoutedEventArgs e)
        {
            // Sends m_MainUI.Mirror as it stands at click time, not the checkbox's IsChecked.
            m_CGI.SetMirror(m_MainUI.Mirror);
        }

        /// <summary>
        /// 視訊翻轉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_advancecondig_flip_Click(object sender, RoutedEventArgs e)
        {
            // Like the mirror click, sends the Flip value held in m_MainUI when the click arrives.
            m_CGI.SetFlip(m_MainUI.Flip);
        }

        #region 控制項事件(UserControl)

        private void combobox_mode_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                FrameworkElement fe = sender as FrameworkElement;
                // The Tag is the CQEzumItem stored by SetEzumData; before that call it is null and
                // reading Command throws.
                CQEzumItem EzumItem = fe.Tag as CQEzumItem;
                m_CGI.SetEzum(EzumItem.Command, m_MainUI.Mode_Ver2);
            }
        }


        private void slider_dayandnight_daytonight_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            // IsMouseCaptureWithin is true only while the mouse is captured by the slider or an
            // element inside it, such as during a thumb drag, so value changes from bindings, code
            // or the keyboard are not sent back.
            if (slider.IsMouseCaptureWithin)
            {
                CQEzumItem EzumItem = slider.Tag as CQEzumItem;
                // The cast truncates toward zero, so a slider value of 42.7 is sent as 42.
                m_CGI.SetEzum(EzumItem.Command, (int)slider.Value);
            }
        }

        private void slider_dayandnight_nighttoday_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                CQEzumItem EzumItem = slider.Tag as CQEzumItem;
                // Same capture test and truncation as the day-to-night slider, using this slider's
                // own CQEzumItem from Tag.
                m_CGI.SetEzum(EzumItem.Command, (int)slider.Value);
            }
        }

        private void slider_dayandnight_daynightdelaytime_ver2_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider slider = sender as SolteNix.UI.QSlider;
            if (slider.IsMouseCaptureWithin)
            {
                CQEzumItem EzumItem = slider.Tag as CQEzumItem;
                // Same pattern again; the delay time goes out as the truncated slider value with
                // the item's Command.
                m_CGI.SetEzum(EzumItem.Command, (int)slider.Value);
            }
        }


        private void slider_color_brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider qsr = sender as SolteNix.UI.QSlider;
            // Calls SetBrightness directly instead of going through a CQEzumItem, so this slider
            // needs no Tag.
            if (qsr.IsMouseCaptureWithin)
                m_CGI.SetBrightness((int)qsr.Value);
        }

        private void slider_color_saturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider qsr = sender as SolteNix.UI.QSlider;
            if (qsr.IsMouseCaptureWithin)
                m_CGI.SetSaturation((int)qsr.Value);
        }

        private void combobox_color_awb_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                FrameworkElement fe = sender as FrameworkElement;
                CQEzumItem EzumItem = fe.Tag as CQEzumItem;
                // Sends AWE_Ver2 from m_MainUI together with the AWB item's Command.
                m_CGI.SetEzum(EzumItem.Command, m_MainUI.AWE_Ver2);
            }
        }

        /// <summary>
        /// Shutter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_optical_fixedshutter_ver2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                ComboBox cb = sender as ComboBox;
                CQEzumItem EzumItem = cb.Tag as CQEzumItem;
                // Sends the list position, matching how SetEzumData turns the item's Value into
                // SelectedIndex; choosing the fourth entry sends 3 whatever text that entry shows.
                m_CGI.SetEzum(EzumItem.Command, cb.SelectedIndex);
            }
        }

        /// <summary>
        /// AGCMax
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_noisereducation_agc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                // Like the video system combo, sends the value held in m_MainUI.AGCMax rather than
                // the sender's selection.
                m_CGI.SetAGC(m_MainUI.AGCMax);
            }
        }


        private void slider_lightingcontrol_irlevel_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SolteNix.UI.QSlider qsr = sender as SolteNix.UI.QSlider;
            if (qsr.IsMouseCaptureWithin)
            {
                // Only user drags reach SetIRlevel, and the value is truncated to an int.
                m_CGI.SetIRlevel((int)qsr.Value);
            }
        }
        #endregion


        #region IQDCCS_ControlSelect 成員
        /// <summary>
        /// 從Camera端裝入UI
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool SetEzumData(Dictionary<string, CQEzumItem> items)
        {

           
            //dayandnight
            combobox_mode_ver2.Tag = items["Day&Night"].Items["Mode"];
            // Each outer lookup on items throws KeyNotFoundException when a group such as
            // Day&Night or Optical is missing, and the controls after the failing line stay unset.
            slider_dayandnight_daytonight_ver2.Tag = items["Day&Night"].Items["Day To Night"];
            slider_dayandnight_nighttoday_ver2.Tag = items["Day&Night"].Items["Night To Day"];
            slider_dayandnight_daynightdelaytime_ver2.Tag = items["Day&Night"].Items["Day Night Delay Time"];

            //color
            combobox_color_awb_ver2.Tag = items["Color"].Items["AWB"];

            //optical
            combobox_optical_fixedshutter_ver2.Tag = items["Optical"].Items["Fix Shutter"];
            // ItemsSource is filled before SelectedIndex so that the index refers to the camera's
            // list.
            combobox_optical_fixedshutter_ver2.ItemsSource = items["Optical"].Items["Fix Shutter"].ListItem;
            // Setting SelectedIndex raises SelectionChanged; on a first load nothing is removed
            // and nothing is sent, but a later call that changes the selection passes the guard
            // and sends the loaded value back through SetEzum.
            combobox_optical_fixedshutter_ver2.SelectedIndex = items["Optical"].Items["Fix Shutter"].Value;

            ////image enhance
            combobox_imageenhance_backlight.Tag = items["Image Enhance"].Items["Back Light"];
            combobox_imageenhance_backlight.ItemsSource = items["Image Enhance"].Items["Back Light"].ListItem;
            combobox_imageenhance_backlight.SelectedIndex = items["Image Enhance"].Items["Back Light"].Value;

            // Returns true on every path that does not throw.
            return true;
        }

        #endregion

        private void combobox_imageenhance_backlight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count > 0)
            {
                ComboBox cb = sender as ComboBox;
                CQEzumItem EzumItem = cb.Tag as CQEzumItem;
                // Sends SelectedIndex with the Back Light item's Command, the same way as the
                // fixed shutter combo.
                m_CGI.SetEzum(EzumItem.Command, cb.SelectedIndex);
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //紀錄UI狀態
            m_MainUI = e.NewValue as CQMainUI;
        }

        
    }
}
