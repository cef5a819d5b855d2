/*
 * A user control of settings panels whose handlers forward each UI change to m_CGI, reading the
 * value to send from the CQMainUI held as DataContext. The Switch_ methods show one panel at a
 * time. m_CGI must be assigned and SetEzumData called before the handlers run. Combo box handlers
 * send only when a previous selection is replaced. Slider handlers send only while the slider
 * holds mouse capture.
 */
namespace WPF_QDCCST
{
	public partial class DCCS_Control_14 : System.Windows.Controls.UserControl, IQDCCS_ControlSelect
	{
		/// <summary>
		/// Public and assigned from outside; every change handler calls it, so it must be set
		/// before the user interacts.
		/// </summary>
		public RenbeVik.CQCGI m_CGI;
		private WPF_QDCCST.UIData.CQMainUI m_MainUI;
		public DCCS_Control_14() => this.InitializeComponent();

		/// <summary>
		/// Becomes null when the new DataContext is not a CQMainUI, and the handlers that read from
		/// it then fail.
		/// </summary>
		private void UserControl_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) => m_MainUI = e.NewValue as WPF_QDCCST.UIData.CQMainUI;
		private void button__advancecondig_resetdefault_Click(object sender, System.Windows.RoutedEventArgs e) => m_CGI.ResetDefault();
		private void combobox_advancecondig_videoconfig_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// An empty RemovedItems means the first selection was made from nothing, such as an
			// initial selection, so nothing is sent then. Only a change from an earlier item sends
			// m_MainUI.VideoSystem.
			if (e.RemovedItems.Count > 0)
				m_CGI.SetVideoSystem(m_MainUI.VideoSystem);
		}

		private void combobox_advancecondig_videosystem_ver2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
				m_CGI.SetVideoSystem(m_MainUI.VideoSystem_Ver2);
		}
		/// <summary>
		/// Each Switch_ method hides every panel through AllHidden and then shows one, and always
		/// returns true.
		/// </summary>
		public bool Switch_DayNight()
		{
			this.AllHidden();
			this.grid_dayandnight_setting_ver2.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		public bool Switch_LightControl()
		{
			this.AllHidden();
			this.grid_lightingcontrol_setting_ver2.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		public bool Switch_NoiseReducation()
		{
			this.AllHidden();
			this.grid_noisereducation_setting_ver2.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		public bool Switch_Optical()
		{
			this.AllHidden();
			this.grid_optical_setting_ver2.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		public bool Switch_Color()
		{
			this.AllHidden();
			this.grid_color_setting.Visibility =System.Windows.Visibility.Visible;
			return true;
		}

		public bool Switch_ImageEnhance()
		{
			this.AllHidden();
			this.grid_imageenhance_setting_ver2.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		/// <summary>
		/// Leaves every panel hidden and shows none.
		/// </summary>
		public bool Switch_Zoom()
		{
			this.AllHidden();
			return true;
		}

		public bool Switch_AdvanceConfig()
		{
			this.AllHidden();
			this.grid_advanceconfig_setting.Visibility = System.Windows.Visibility.Visible;
			return true;
		}

		/// <summary>
		/// Hidden, unlike Collapsed, keeps each panel's layout space, so the panels stay in place
		/// while they are invisible.
		/// </summary>
		public bool AllHidden()
		{
			this.grid_advanceconfig_setting.Visibility = System.Windows.Visibility.Hidden;
			this.grid_color_setting.Visibility = System.Windows.Visibility.Hidden;
			this.grid_dayandnight_setting_ver2.Visibility = System.Windows.Visibility.Hidden;
			this.grid_imageenhance_setting_ver2.Visibility = System.Windows.Visibility.Hidden;
			this.grid_lightingcontrol_setting_ver2.Visibility = System.Windows.Visibility.Hidden;
			this.grid_noisereducation_setting_ver2.Visibility = System.Windows.Visibility.Hidden;

			this.grid_optical_setting_ver2.Visibility = System.Windows.Visibility.Hidden;
			return true;
		}

		private void combobox_color_awb_ver2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
			{
				var combobox = sender as System.Windows.FrameworkElement;
				// The Tag is the CQEzumItem assigned in SetEzumData, and its Command selects what
				// SetEzum changes; before SetEzumData runs, the Tag is null.
				var item = combobox.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, m_MainUI.AWE_Ver2);
			}
		}

		private void combobox_mode_ver2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
			{
				var combobox = sender as System.Windows.FrameworkElement;
				var item = combobox.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, m_MainUI.Mode_Ver2);
			}
		}

		private void combobox_noisereducation_agc_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
				m_CGI.SetAGC(m_MainUI.AGCMax);
		}

		private void combobox_optical_fixedshutter_ver2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
			{
				var combobox = sender as System.Windows.Controls.ComboBox;
				var item = combobox.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, m_MainUI.FixedShutter_Ver2);
			}
		}

		private void combobox_optical_flickless_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.RemovedItems.Count > 0)
				m_CGI.SetExposureControl(m_MainUI.Flickless);
		}

		private void slider_dayandnight_daytonight_ver2_OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			// Only changes made while the slider holds mouse capture, that is a user drag, are
			// sent. Values set by code or arrived at without capture are not. The cast truncates,
			// so 12.7 is sent as 12.
			if (qslider.IsMouseCaptureWithin)
			{
				var item = qslider.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, (int)qslider.Value);
			}
		}

		private void slider_dayandnight_nighttoday_ver2_OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
			{
				var item = qslider.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, (int)qslider.Value);
			}
		}

		private void slider_dayandnight_daynightdelaytime_ver2_OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
			{
				var item = qslider.Tag as RenbeVik.CQEzumItem;
				m_CGI.SetEzum(item.Command, (int)qslider.Value);
			}
		}

		private void slider_lightingcontrol_irlevel_OnValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			// Same capture rule as the sliders above, but sent through a dedicated setter rather
			// than a CQEzumItem command.
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetIRlevel((int)qslider.Value);
		}

		private void slider_color_brightness_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetBrightness((int)qslider.Value);
		}

		private void slider_color_contrast_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetContrast((int)qslider.Value);
		}

		private void slider_color_saturation_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetSaturation((int)qslider.Value);
		}

		private void slider_color_hue_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetHue((int)qslider.Value);
		}

		private void slider_color_sharpness_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			var qslider = sender as SolteNix.UI.QSlider;
			if (qslider.IsMouseCaptureWithin)
				m_CGI.SetSharpness( (int)qslider.Value);
		}


		private void checkbox_imageenhance_blc_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var checkbox = sender as System.Windows.FrameworkElement;
			var item = checkbox.Tag as RenbeVik.CQEzumItem;
			// The bool from m_MainUI is sent as 1 for true and 0 for false.
			m_CGI.SetEzum(item.Command, m_MainUI.BLC ? 1 : 0);
		}

		private void checkbox_imageenhance_hlc_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var checkbox = sender as System.Windows.FrameworkElement;
			var item = checkbox.Tag as RenbeVik.CQEzumItem;
			m_CGI.SetEzum(item.Command, m_MainUI.HLC ? 1 : 0);
		}

		/// <summary>
		/// Sends m_MainUI.Flip as read in the Click handler, without the 1 and 0 conversion used
		/// for BLC and HLC.
		/// </summary>
		private void checkbox_advancecondig_flip_Click(object sender, System.Windows.RoutedEventArgs e) => m_CGI.SetFlip(m_MainUI.Flip);

		private void checkbox__advancecondig_mirror_Click(object sender, System.Windows.RoutedEventArgs e) => m_CGI.SetMirror(m_MainUI.Mirror);

		/// <summary>
		/// Binds each control to its CQEzumItem by group and name through Tag, which the SetEzum
		/// handlers later read. The outer dictionary's indexer throws KeyNotFoundException if a
		/// group is missing. The method always returns true.
		/// </summary>
		public bool SetEzumData(System.Collections.Generic.Dictionary<string, RenbeVik.CQEzumItem> items)
		{
			combobox_optical_fixedshutter_ver2.Tag = items["Optical"].Items["Fix Shutter"];
			combobox_mode_ver2.Tag = items["Day&Night"].Items["Mode"];
			slider_dayandnight_daytonight_ver2.Tag = items["Day&Night"].Items["Day To Night"];
			slider_dayandnight_nighttoday_ver2.Tag = items["Day&Night"].Items["Night To Day"];
			slider_dayandnight_daynightdelaytime_ver2.Tag = items["Day&Night"].Items["Day Night Delay Time"];
			combobox_color_awb_ver2.Tag = items["Color"].Items["AWB"];
			checkbox_imageenhance_blc.Tag = items["Image Enhance"].Items["BLC"];
			checkbox_imageenhance_hlc.Tag = items["Image Enhance"].Items["HLC"];
			return true;
		}

	}
}
