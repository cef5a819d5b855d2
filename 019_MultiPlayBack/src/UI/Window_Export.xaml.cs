/*
 * Backs the export dialog by writing the user's choices into a Window_ExportUIData taken from
 * DataContext. Radio buttons set the format and resolution, and the folder button stores the path
 * picked in a folder browser. When the window loads, it hides the selection checkbox column for a
 * single device and enables Export only if some device is ready. Export and Cancel set
 * DialogResult, which ends a ShowDialog call with true or false so the caller can read the chosen
 * settings. If DataContext is not that type, every data handler does nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MultiPlayBackCommon.Define;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using MultiPlayBackCommon.UI;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// Interaction logic for Window_Export.xaml
    /// </summary>
    public partial class Window_Export : Window
    {
        #region Constructor
        public Window_Export()
        {
            InitializeComponent();
        }
        #endregion

        #region Event
        #region Button Click

        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

        }

        #endregion
        #region Radio Button Click
        private void radiobutton_avi_Click(object sender, RoutedEventArgs e)
        {
            // The as cast gives null when DataContext is unset or of another type, so the click is
            // then ignored instead of throwing.
            Window_ExportUIData data = DataContext as Window_ExportUIData;
            if (data != null)
            {
                data.ExportFormat = ExportData.ExportFormats.AVI;

            }
        }

        private void radiobutton_avc_Click(object sender, RoutedEventArgs e)
        {
            Window_ExportUIData data = DataContext as Window_ExportUIData;
            if (data != null)
            {
                data.ExportFormat = ExportData.ExportFormats.AVC;
            }
        }
        #endregion
        #region Select Folder Button Click
        private void button_selectavepath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog browser = new System.Windows.Forms.FolderBrowserDialog();
            // SavePath is written only when the user confirms with OK; cancelling the browser
            // leaves the previous path in place.
            if (browser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Window_ExportUIData data = DataContext as Window_ExportUIData;
                if (data != null)
                {
                    // SavePath raises PropertyChanged, so a control bound to it shows the new
                    // folder at once.
                    data.SavePath = browser.SelectedPath;
                }
            }
        }

        private void ui_folder_OnOK(object sender, RoutedEventArgs e)
        {

        }
        private void ui_folder_OnCancel(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        private void radiobutton_exportresolution_1080p_Click(object sender, RoutedEventArgs e)
        {
            Window_ExportUIData data = DataContext as Window_ExportUIData;
            if (data != null)
            {
                data.ExportResolution = ExportData.ExportResolutions.HD1080P;
            }
        }

        private void radiobutton_exportresolution_d1_Click(object sender, RoutedEventArgs e)
        {
            Window_ExportUIData data = DataContext as Window_ExportUIData;
            if (data != null)
            {
                data.ExportResolution = ExportData.ExportResolutions.D1;
            }
        }

        private void border_title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are filtered out
            // first.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window_ExportUIData data = DataContext as Window_ExportUIData;
            if (data != null)
            {
                if (data.DeviceList.Count == 1)
                {
                    // With one device there is nothing to choose between, so the checkbox column
                    // is hidden by giving it zero width.
                    gridviewcolumn_checkbox_isselected.Width = 0;
                }

                // For example, three devices with one in state OK enable Export, and none in OK
                // disables it; this is checked only once, at load.
                int enableCount = data.DeviceList.Count(x => x.StateType == IPDeviceItemExport.StateTypes.OK);
                button_export.IsEnabled = (enableCount > 0) ? true : false;
            }
        }
        #endregion

    }
}
