using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CGICommand;
using LayoutSetupWindow;
using QMelbetraDeviceSearch;
using QMelbetraDeviceSearch.Define;
using VMS.CustomMessageBox.WPFControls;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace VMS
{
    /// <summary>
    /// The device table: the user's devices (m_DeviceRows) in pages, the search, the device menu and the device popups
    /// (edit, login, the login prompt, the snapshot folder).
    /// A device pressed in the table is selected (SelectDevice) and its drag to the live wall starts here:
    /// m_DraggedDeviceId holds its id while the left button holds it, popupDragHelper shows its name
    /// (txtDraggedDevice) and the cursor is ScrollAll; the move and the drop (grVMS_MouseMove, grVMS_MouseLeftButtonUp)
    /// end it, as 018's LayoutSetup does.
    /// A device-menu entry finds its device with MenuDevice(sender): the row the menu was opened on, else the selected
    /// row (a toolbar button sharing the handler).
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The device dragged from the table, 0 when none.
        /// </summary>
        private int m_DraggedDeviceId;

        private int m_DevicePage = 1;
        private string m_DeviceFilter = "";
        /// <summary>
        /// The device of the edit popups (popupRenameDevice, popupUpdateLogin).
        /// </summary>
        private DeviceRow m_EditedDevice;
        /// <summary>
        /// The device whose refused login popupLoginPrompt tells of.
        /// </summary>
        private DeviceRow m_PromptDevice;

        #region device table
        /// <summary>
        /// Reads the user's devices into m_DeviceRows (their record and connection state kept) and shows the current
        /// page; the groups too.
        /// </summary>
        private void LoadDeviceTable()
        {
            List<DeviceRow> rows = m_DB.GetDevices(m_UserId);
            foreach (DeviceRow row in rows)
            {
                DeviceRow old = FindDevice(row.DeviceId);
                if (old == null) continue;
                row.Record = old.Record;
                row.Status = old.Status;
            }
            m_DeviceRows = rows;
            ShowDevicePage(m_DevicePage);
            LoadGroups();
        }

        private void ShowDevicePage(int page)
        {
            int pages;
            dgDeviceTable.ItemsSource = DB.DataBase.DevicePage(m_DeviceRows, m_DeviceFilter, ref page, out pages);
            m_DevicePage = page;
            txtPage.Text = page.ToString();
            txtTotalPages.Text = pages.ToString();
            btnFirstPage.IsEnabled = btnPrevPage.IsEnabled = page > 1;
            btnNextPage.IsEnabled = btnLastPage.IsEnabled = page < pages;
        }

        private List<DeviceRow> SelectedDevices()
        {
            return dgDeviceTable.SelectedItems.OfType<DeviceRow>().ToList();
        }

        private DeviceRow MenuDevice(object sender)
        {
            return MenuTarget(sender) as DeviceRow ?? dgDeviceTable.SelectedItem as DeviceRow;
        }

        /// <summary>
        /// The item that a shared menu's entry was opened on (the DataContext of the menu's placement target).
        /// </summary>
        private static object MenuTarget(object sender)
        {
            MenuItem item = sender as MenuItem;
            ContextMenu menu = item == null ? null : item.Parent as ContextMenu;
            FrameworkElement target = menu == null ? null : menu.PlacementTarget as FrameworkElement;
            return target == null ? null : target.DataContext;
        }

        private DeviceRow RowAt(MouseButtonEventArgs e, out DataGridRow row)
        {
            row = dgDeviceTable.TryFindFromPoint<DataGridRow>(e.GetPosition(dgDeviceTable));
            return row == null ? null : row.Item as DeviceRow;
        }

        /// <summary>
        /// The devices tab shows its first page.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == tabsDevices && tabsDevices.SelectedItem == tabDeviceTable && m_UserId != 0)
                ShowDevicePage(1);
        }

        /// <summary>
        /// The devices tab's header: chooses the tab, or reads the devices again when it is chosen already.
        /// </summary>
        private void tabDeviceTable_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (tabsDevices.SelectedItem != tabDeviceTable)
                tabsDevices.SelectedItem = tabDeviceTable;
            else if (m_UserId != 0)
                LoadDeviceTable();
        }

        /// <summary>
        /// The table comes into view (the window, or the tab chosen again): the devices are read again.
        /// </summary>
        private void dgDeviceTable_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_UserId != 0)
                LoadDeviceTable();
        }

        /// <summary>
        /// Selects the device pressed and starts its drag, but for a fisheye or a device without live right.
        /// </summary>
        private void dgDeviceTable_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row;
            DeviceRow device = RowAt(e, out row);
            if (device == null) return;
            SelectDevice(device.DeviceId, 0);
            string model = device.DeviceModelName.ToLower();
            if (model.Contains("fish") || model.Contains("mag") || !device.CanLive) return;
            m_DraggedDeviceId = device.DeviceId;
            txtDraggedDevice.Text = device.DeviceName;
            popupDragHelper.IsOpen = true;
            Mouse.OverrideCursor = Cursors.ScrollAll;
        }

        /// <summary>
        /// Opens the device menu on the row (selected, unless it is among the selected rows), each entry enabled when
        /// the device and the user's rights allow it (entries by index, InitContextMenus).
        /// </summary>
        private void dgDeviceTable_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row;
            DeviceRow device = RowAt(e, out row);
            if (device == null) return;
            if (!dgDeviceTable.SelectedItems.Contains(device))
                dgDeviceTable.SelectedItem = device;
            bool recorder = device.SourceCh == "/ch0";
            bool[] enabled = { device.CanLive, device.CanPlayback, device.CanLive, true, device.IsDVR, device.CanPlayback, device.CanBackup, true,
                device.IsPTZ, recorder && (device.IsDVR || device.IsNVR), true, true, true, IsPCBased(device.GroupName), !recorder, true };
            ContextMenu menu = (ContextMenu)Resources["DeviceContextMenu"];
            for (int i = 0; i < menu.Items.Count; i++)
                ((MenuItem)menu.Items[i]).IsEnabled = enabled[i];
            menu.PlacementTarget = row;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
            e.Handled = true;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            ShowDevicePage(1);
        }

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            ShowDevicePage(m_DevicePage - 1);
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            ShowDevicePage(m_DevicePage + 1);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            ShowDevicePage(int.MaxValue);
        }

        /// <summary>
        /// Enter shows the page typed (the current one again when it is no number).
        /// </summary>
        private void txtPage_KeyUp(object sender, KeyEventArgs e)
        {
            int page;
            if (e.Key == Key.Enter)
                ShowDevicePage(int.TryParse(txtPage.Text, out page) ? page : m_DevicePage);
        }

        /// <summary>
        /// Enter searches, Escape clears the search; typing hides the watermark.
        /// </summary>
        private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                btnSearchDevice_Click(btnSearchDevice, e);
            else if (e.Key == Key.Escape)
                btnClearSearch_Click(btnClearSearch, e);
            else
                txtBlockSearchDeviceWatermark.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the devices whose name holds the text searched, from the first page.
        /// </summary>
        private void btnSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            m_DeviceFilter = txtSearchDevice.Text.Trim();
            txtBlockSearchDeviceWatermark.Visibility = txtSearchDevice.Text == "" ? Visibility.Visible : Visibility.Collapsed;
            ShowDevicePage(1);
        }

        private void btnClearSearch_Click(object sender, RoutedEventArgs e)
        {
            txtSearchDevice.Text = "";
            btnSearchDevice_Click(btnSearchDevice, e);
        }

        /// <summary>
        /// Refreshes the record and connection state of the devices, and asks for the login of a device that refuses
        /// its own (its login page answers 401), unless the user declined that for good.
        /// </summary>
        private void btnRefreshStatus_Click(object sender, RoutedEventArgs e)
        {
            RefreshRecordStatus();
            List<DeviceRow> devices = m_DeviceRows.Where(d => !m_Settings.NeverPrompt.Contains(d.DeviceId)).ToList();
            DeviceRow refused = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, a) => refused = devices.FirstOrDefault(LoginRefused);
            worker.RunWorkerCompleted += (s, a) =>
            {
                if (refused == null) return;
                m_PromptDevice = refused;
                txtLoginPrompt.Text = refused.DeviceName + ": " + Text("MW:txtLoginPrompt", "The device refused its login. Update its login now?");
                popupLoginPrompt.IsOpen = true;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The device's login page (Login.cgi, as 043 reads it) refuses its account.
        /// </summary>
        private static bool LoginRefused(DeviceRow device)
        {
            CGI cgi = new CGI { Account = device.Account, Password = device.Password, TimeOut = 2000 };
            string reply = "";
            if (cgi.HTTP_Get("http://" + device.DeviceIP + ":" + device.DevicePort + "/cgi-bin/guest/Login.cgi", "", ref reply))
                return false;
            WebException error = cgi.Error as WebException;
            HttpWebResponse response = error == null ? null : error.Response as HttpWebResponse;
            return response != null && response.StatusCode == HttpStatusCode.Unauthorized;
        }

        /// <summary>
        /// A device is added from the scan tab (found or typed).
        /// </summary>
        private void btnAddNewDevice_Click(object sender, RoutedEventArgs e)
        {
            tabsDevices.SelectedItem = tabScannedDevice;
            txtDeviceName.Focus();
        }
        #endregion

        #region device menu
        /// <summary>
        /// A recorder's channel devices that are missing are added.
        /// </summary>
        private void contextAddChannel_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = MenuDevice(sender);
            if (device == null) return;
            int added = m_DB.AddChannels(device.DeviceId);
            LoadDeviceTable();
            ShowMessage(string.Format(Text("MW:msgChannelsAdded", "{0} channels added."), added), WPFMessageBoxImage.Information);
        }

        private void contextRenameDevice_Click(object sender, RoutedEventArgs e)
        {
            m_EditedDevice = MenuDevice(sender);
            if (m_EditedDevice == null) return;
            txtRename.Text = m_EditedDevice.DeviceName;
            txtReIp.Text = m_EditedDevice.DeviceIP;
            txtRePort.Text = m_EditedDevice.DevicePort;
            txtReUser.Text = txtReLogin.Text = m_EditedDevice.Account;
            txtRePass.Password = m_EditedDevice.Password;
            txtReModel.Text = m_EditedDevice.DeviceModelName;
            chkMulticast.IsChecked = m_EditedDevice.IsMulticast;
            popupRenameDevice.IsOpen = true;
        }

        /// <summary>
        /// Deletes the device (a recorder with its channels) and all its rows once the user confirms; the live walls
        /// close it.
        /// </summary>
        private void contextDeleteDevice_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = MenuDevice(sender);
            if (device == null || !Confirm(string.Format(Text("MW:msgDeleteDevice", "Delete {0}?"), device.DeviceName))) return;
            foreach (int id in m_DB.DeleteDevice(device.DeviceId))
                SendToAllWalls("CloseChannelByDeviceId=" + id);
            LoadDeviceTable();
            ReloadRecorder();
        }

        private void contextDeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = MenuDevice(sender);
            if (device != null) OpenImageSettings(device.DeviceId);
        }

        /// <summary>
        /// No firmware tool is in the product's files.
        /// </summary>
        private void contextDeviceFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (MenuDevice(sender) != null)
                ShowNotInstalled(Text("MW:msgFirmwareTool", "The firmware tool"));
        }

        private void contextSnapshotPath_Click(object sender, RoutedEventArgs e)
        {
            txtSnapshotDir.Text = m_DB.GetSnapshotPath();
            popupSnapshotDir.IsOpen = true;
        }

        private void txtSnapshotDir_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrowseFolder(txtSnapshotDir);
        }

        private void btnOkSnapshotDir_Click(object sender, RoutedEventArgs e)
        {
            if (!m_DB.SetSnapshotPath(txtSnapshotDir.Text))
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
            else
                popupSnapshotDir.IsOpen = false;
        }

        private void btnCancelSnapshotDir_Click(object sender, RoutedEventArgs e)
        {
            popupSnapshotDir.IsOpen = false;
        }
        #endregion

        #region device popups
        /// <summary>
        /// Saves the device's name, address and login; the live walls show the new name.
        /// </summary>
        private void btnOkRename_Click(object sender, RoutedEventArgs e)
        {
            string name = txtRename.Text.Trim(), ip = txtReIp.Text.Trim();
            int port;
            string error = null;
            if (name == "")
                error = Text("MW:msgNoDeviceName", "Enter the device name.");
            else if (!IsHost(ip))
                error = Text("MW:msgBadIp", "The IP address is not valid.");
            else if (!int.TryParse(txtRePort.Text.Trim(), out port) || port < 1 || port > 65535)
                error = Text("MW:msgBadPort", "The port must be a number from 1 to 65535.");
            else if (!m_DB.EditDevice(m_EditedDevice.DeviceId, name, ip, port, txtReUser.Text, txtRePass.Password))
                error = Text("MW:msgNotSaved", "Not saved.");
            if (error != null)
            {
                ShowMessage(error, WPFMessageBoxImage.Error);
                return;
            }
            if (name != m_EditedDevice.DeviceName)
                SendToAllWalls("RenameChannelByDeviceId=" + m_EditedDevice.DeviceId + "," + name);
            popupRenameDevice.IsOpen = popupUpdateLogin.IsOpen = false;
            LoadDeviceTable();
            ReloadRecorder();
        }

        private void btnCancelRename_Click(object sender, RoutedEventArgs e)
        {
            popupRenameDevice.IsOpen = popupUpdateLogin.IsOpen = false;
        }

        /// <summary>
        /// The device's streams are multicast or not, at once.
        /// </summary>
        private void chkMulticast_Click(object sender, RoutedEventArgs e)
        {
            if (m_DB.SetMulticast(m_EditedDevice.DeviceId, chkMulticast.IsChecked == true))
                m_EditedDevice.IsMulticast = chkMulticast.IsChecked == true;
            else
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
        }

        /// <summary>
        /// The device's stream source back to what it was added with, once the user confirms.
        /// </summary>
        private void btnReinitialize_Click(object sender, RoutedEventArgs e)
        {
            if (!Confirm(string.Format(Text("MW:msgReinitialize", "Set the streams of {0} back to their defaults?"), m_EditedDevice.DeviceName))) return;
            bool ok = m_DB.ReinitializeDevice(m_EditedDevice.DeviceId);
            ShowMessage(ok ? Text("RS:msgSaved", "Saved.") : Text("MW:msgNotSaved", "Not saved."), ok ? WPFMessageBoxImage.Tick : WPFMessageBoxImage.Error);
        }

        /// <summary>
        /// Reads the device's model again from a search of the network (014) and its channel count from its login
        /// page, and keeps them.
        /// </summary>
        private void contextUpdateDevice_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = m_EditedDevice;
            string model = device.DeviceModelName;
            int channels = device.DeviceChannels;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, a) =>
            {
                CQSearhDevice search = new CQSearhDevice();
                CQIPScanResultData found;
                if (search.Search(DeviceScan.SearchTime) && search.Devices.TryGetValue(device.DeviceIP, out found))
                    model = found.Type;
                CGI cgi = new CGI { Account = device.Account, Password = device.Password };
                string reply = "";
                if (cgi.HTTP_Get("http://" + device.DeviceIP + ":" + device.DevicePort + "/cgi-bin/guest/Login.cgi", "", ref reply))
                    cgi.GetItemValue(reply, "Video-NbrOfSources", ref channels);
            };
            worker.RunWorkerCompleted += (s, a) =>
            {
                ShowBusy(false);
                if (!m_DB.SetDeviceModel(device.DeviceId, model, channels)) return;
                txtReModel.Text = model;
                LoadDeviceTable();
            };
            ShowBusy(true);
            worker.RunWorkerAsync();
        }

        private void btnUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            txtUpdateUser.Text = m_EditedDevice.Account;
            txtUpdatePass.Password = m_EditedDevice.Password;
            popupUpdateLogin.IsOpen = true;
        }

        /// <summary>
        /// The login of the device's address (every channel of a recorder).
        /// </summary>
        private void btnOkUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            int port;
            int.TryParse(m_EditedDevice.DevicePort, out port);
            if (!m_DB.UpdateLogin(m_EditedDevice.DeviceIP, port, txtUpdateUser.Text, txtUpdatePass.Password))
            {
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
                return;
            }
            txtReUser.Text = txtReLogin.Text = m_EditedDevice.Account = txtUpdateUser.Text;
            txtRePass.Password = m_EditedDevice.Password = txtUpdatePass.Password;
            popupUpdateLogin.IsOpen = false;
            LoadDeviceTable();
            ReloadRecorder();
        }

        private void btnCancelUpdateLogin_Click(object sender, RoutedEventArgs e)
        {
            popupUpdateLogin.IsOpen = false;
        }

        /// <summary>
        /// The login prompt: update the device's login now.
        /// </summary>
        private void btnPromptNow_Click(object sender, RoutedEventArgs e)
        {
            popupLoginPrompt.IsOpen = false;
            m_EditedDevice = m_PromptDevice;
            btnUpdateLogin_Click(btnUpdateLogin, e);
        }

        /// <summary>
        /// Asked again at the next refresh.
        /// </summary>
        private void btnPromptLater_Click(object sender, RoutedEventArgs e)
        {
            popupLoginPrompt.IsOpen = false;
        }

        /// <summary>
        /// Never asked again for this device.
        /// </summary>
        private void btnPromptNever_Click(object sender, RoutedEventArgs e)
        {
            popupLoginPrompt.IsOpen = false;
            m_Settings.NeverPrompt.Add(m_PromptDevice.DeviceId);
            SaveSettings();
        }
        #endregion
    }
}
