using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LayoutSetupWindow;
using MelbeTra.Interop;
using QMelbetraDeviceSearch.Define;
using VMS.CustomMessageBox.WPFControls;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace VMS
{
    /// <summary>
    /// The scan tab: the devices found on the network (014's search), grouped by model; a found device's new network
    /// settings sent to it (012's SetDeviceInfo); found devices and one typed into the form added to the CMS.
    /// </summary>
    public partial class MainWindow
    {
        private readonly ObservableCollection<CQIPScanResultData> m_Scanned = new ObservableCollection<CQIPScanResultData>();
        private bool m_ScanBusy;
        private string[] m_ScanEditValues;
        private readonly ToolTip m_AddressHint = new ToolTip();

        private void tabScannedDevice_Clicked(object sender, MouseButtonEventArgs e)
        {
            tabsDevices.SelectedItem = tabScannedDevice;
        }

        /// <summary>
        /// The scan grid's columns share its width.
        /// </summary>
        private void tabScannedDevice_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            foreach (var column in dgScannedDevice.Columns)
                column.Width = new DataGridLength(Math.Max(40, (e.NewSize.Width - 30) / dgScannedDevice.Columns.Count));
        }

        private void btnExpand_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (Expander expander in dgScannedDevice.GetVisualChildren<Expander>())
                expander.IsExpanded = true;
        }

        private void btnCollapse_Click(object sender, MouseButtonEventArgs e)
        {
            foreach (Expander expander in dgScannedDevice.GetVisualChildren<Expander>())
                expander.IsExpanded = false;
        }

        /// <summary>
        /// The first time the scan tab shows: the found devices grouped by model, each group in an expander, the
        /// scan's progress over the grid; then the first scan.
        /// </summary>
        private void dgScannedDevice_Loaded(object sender, RoutedEventArgs e)
        {
            if (dgScannedDevice.ItemsSource != null) return;
            ListCollectionView view = new ListCollectionView(m_Scanned);
            view.GroupDescriptions.Add(new PropertyGroupDescription("Type"));
            FrameworkElementFactory expander = new FrameworkElementFactory(typeof(Expander));
            expander.SetValue(Expander.IsExpandedProperty, true);
            expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Name"));
            expander.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Style container = new Style(typeof(GroupItem));
            container.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = expander }));
            dgScannedDevice.GroupStyle.Add(new GroupStyle { ContainerStyle = container });
            dgScannedDevice.SelectionMode = DataGridSelectionMode.Extended;
            dgScannedDevice.ItemsSource = view;
            acScan.AdornerContent = new TextBlock { Text = Text("MW:msgScanning", "Scanning..."), Background = Brushes.WhiteSmoke,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            btnEditIp.IsEnabled = btnAddScanned.IsEnabled = btnAddManually.IsEnabled = false;
            Rescan();
        }

        /// <summary>
        /// A plain click adds the row to the selection or takes it out, so that several found devices are added at once.
        /// </summary>
        private void dgScannedDevice_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1 || Keyboard.Modifiers != ModifierKeys.None) return;
            DataGridRow row = dgScannedDevice.TryFindFromPoint<DataGridRow>(e.GetPosition(dgScannedDevice));
            if (row == null || row.IsEditing) return;
            row.IsSelected = !row.IsSelected;
            e.Handled = true;
        }

        /// <summary>
        /// The address, port and gateway of a found device may be edited (to be sent with Set IP); its old values are kept.
        /// </summary>
        private void dgScannedDevice_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            CQIPScanResultData found = (CQIPScanResultData)e.Row.Item;
            e.Cancel = e.Column == ModelColumn;
            m_ScanEditValues = new[] { found.IP, found.Port.ToString(), found.Gateway };
        }

        /// <summary>
        /// An edited address, port and gateway go into the form when they are valid; else the old ones come back.
        /// </summary>
        private void dgScannedDevice_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            CQIPScanResultData found = (CQIPScanResultData)e.Row.Item;
            if (e.EditAction == DataGridEditAction.Cancel || m_ScanEditValues == null) return;
            if (!IsIPv4(found.IP) || !IsIPv4(found.Gateway) || found.Port < 1 || found.Port > 65535)
            {
                found.IP = m_ScanEditValues[0];
                found.Port = int.Parse(m_ScanEditValues[1]);
                found.Gateway = m_ScanEditValues[2];
                ShowMessage(Text("MW:msgBadAddress", "The address, port or gateway is not valid."), WPFMessageBoxImage.Error);
            }
            FillScanForm(found);
        }

        private void dgScannedDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (dgScannedDevice.SelectedItem != null)
                FillScanForm((CQIPScanResultData)dgScannedDevice.SelectedItem);
            CheckScanForm();
        }

        private void FillScanForm(CQIPScanResultData found)
        {
            txtDeviceName.Text = txtDevicePrefix.Text + found.IP;
            txtIPAddress.Text = found.IP;
            txtPort.Text = found.Port.ToString();
            txtSubnetMask.Text = found.Netmask;
            txtGateway.Text = found.Gateway;
        }

        private void txtDeviceName_KeyUp(object sender, KeyEventArgs e)
        {
            CheckScanForm();
            if (e.Key == Key.Enter && btnAddManually.IsEnabled)
                btnAddManually_Click(btnAddManually, e);
        }

        /// <summary>
        /// The box that changed is marked when its value is wrong: a port 1 to 65535, an address (the device's may
        /// also be a host name).
        /// </summary>
        private void txtAddress_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox box = (TextBox)sender;
            bool ok = box == txtPort ? IsPort(box.Text) : box == txtIPAddress ? IsHost(box.Text) : IsIPv4(box.Text);
            box.Foreground = ok ? Brushes.Black : Brushes.Red;
            CheckScanForm();
        }

        private void txtAddress_MouseEnter(object sender, MouseEventArgs e)
        {
            m_AddressHint.Content = Text("MW:msgAddressHint", "An IPv4 address (four numbers 0-255 with dots) or a host name");
            m_AddressHint.PlacementTarget = txtIPAddress;
            m_AddressHint.IsOpen = true;
        }

        private void txtAddress_MouseLeave(object sender, MouseEventArgs e)
        {
            m_AddressHint.IsOpen = false;
        }

        private void txtPassword_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtPassword.SelectAll();
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            CheckScanForm();
            if (e.Key == Key.Enter && btnAddManually.IsEnabled)
                btnAddManually_Click(btnAddManually, e);
        }

        /// <summary>
        /// The prefix names the found devices: the form shows the selected one's name; Enter adds the selected ones.
        /// </summary>
        private void txtDevicePrefix_KeyUp(object sender, KeyEventArgs e)
        {
            if (dgScannedDevice.SelectedItem != null)
                txtDeviceName.Text = txtDevicePrefix.Text + ((CQIPScanResultData)dgScannedDevice.SelectedItem).IP;
            if (e.Key == Key.Enter && btnAddScanned.IsEnabled)
                btnAddScanned_Click(btnAddScanned, e);
        }

        /// <summary>
        /// Add takes a new name and a valid address and port; Set IP a selected found device and valid settings.
        /// </summary>
        private void CheckScanForm()
        {
            string name = txtDeviceName.Text.Trim();
            bool address = IsHost(txtIPAddress.Text) && IsPort(txtPort.Text);
            btnAddManually.IsEnabled = address && name != "" && !m_DeviceRows.Any(d => d.DeviceName == name);
            btnEditIp.IsEnabled = !m_ScanBusy && dgScannedDevice.SelectedItems.Count == 1 && IsIPv4(txtIPAddress.Text) && IsPort(txtPort.Text)
                && IsIPv4(txtSubnetMask.Text) && IsIPv4(txtGateway.Text);
            btnAddScanned.IsEnabled = dgScannedDevice.SelectedItems.Count > 0;
        }

        private static bool IsIPv4(string text)
        {
            IPAddress address;
            return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out address);
        }

        private static bool IsHost(string text)
        {
            return IsIPv4(text) || Uri.CheckHostName(text) == UriHostNameType.Dns;
        }

        private static bool IsPort(string text)
        {
            int port;
            return int.TryParse(text, out port) && port >= 1 && port <= 65535;
        }

        private void btnRescan_Click(object sender, RoutedEventArgs e)
        {
            Rescan();
        }

        /// <summary>
        /// Searches the network in the background (the search and Set IP share the reply port, so one at a time) and
        /// lists the devices found.
        /// </summary>
        private void Rescan()
        {
            if (m_ScanBusy) return;
            SetScanBusy(true);
            string error = null;
            List<CQIPScanResultData> found = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => found = DeviceScan.Search(out error);
            worker.RunWorkerCompleted += (s, e) =>
            {
                SetScanBusy(false);
                m_Scanned.Clear();
                foreach (CQIPScanResultData device in found ?? new List<CQIPScanResultData>())
                    m_Scanned.Add(device);
                if (error != null || e.Error != null)
                    ShowMessage(string.Format(Text("MW:msgScanFailed", "The network scan failed: {0}"), error ?? e.Error.Message), WPFMessageBoxImage.Error);
            };
            worker.RunWorkerAsync();
        }

        private void SetScanBusy(bool busy)
        {
            m_ScanBusy = busy;
            acScan.IsAdornerVisible = busy;
            btnRescan.IsEnabled = !busy;
            CheckScanForm();
        }

        /// <summary>
        /// Sends the form's address, mask, gateway and port to the selected found device (known by its MAC), with the
        /// account and password it asks for, then scans again.
        /// </summary>
        private void btnEditIp_Click(object sender, RoutedEventArgs e)
        {
            CQIPScanResultData found = (CQIPScanResultData)dgScannedDevice.SelectedItem;
            if (found == null || m_ScanBusy) return;
            DEVICE_INFO info = new DEVICE_INFO { chMAC = found.MAC, chIPAddress = txtIPAddress.Text.Trim(), chNetMask = txtSubnetMask.Text.Trim(),
                chGateWay = txtGateway.Text.Trim(), chDNS = found.DNS, nPortNumber = int.Parse(txtPort.Text) };
            string account = txtAccount.Text, password = txtPassword.Password;
            int result = -1;
            SetScanBusy(true);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, a) =>
            {
                using (SearchDevice search = new SearchDevice())
                    result = search.SetDeviceInfo(info, account, password);
            };
            worker.RunWorkerCompleted += (s, a) =>
            {
                SetScanBusy(false);
                if (result == 1)
                    Rescan();
                else
                    ShowMessage(result == 0 ? Text("MW:msgSetIpRefused", "The device refused the account or the password.")
                        : Text("MW:msgSetIpNoReply", "The device did not answer."), WPFMessageBoxImage.Error);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Adds the device typed into the form (model IP Camera; its channels as its login page reports them).
        /// </summary>
        private void btnAddManually_Click(object sender, RoutedEventArgs e)
        {
            CheckScanForm();
            if (!btnAddManually.IsEnabled) return;
            DeviceScan device = new DeviceScan { Name = txtDeviceName.Text.Trim(), Model = "IP Camera", IP = txtIPAddress.Text.Trim(),
                Port = int.Parse(txtPort.Text), Account = txtAccount.Text, Password = txtPassword.Password, MAC = "" };
            AddDevices(new List<DeviceScan> { device });
        }

        /// <summary>
        /// Adds the selected found devices, named by the prefix and their address.
        /// </summary>
        private void btnAddScanned_Click(object sender, RoutedEventArgs e)
        {
            List<DeviceScan> devices = new List<DeviceScan>();
            foreach (CQIPScanResultData found in dgScannedDevice.SelectedItems.OfType<CQIPScanResultData>())
                devices.Add(DeviceScan.Found(found, txtDevicePrefix.Text, txtAccount.Text, txtPassword.Password));
            AddDevices(devices);
        }

        /// <summary>
        /// Adds the devices that the CMS does not have yet (the same address and port) in the background, then shows the
        /// device table again and tells what was not added.
        /// </summary>
        private void AddDevices(List<DeviceScan> devices)
        {
            List<string> known = devices.Where(d => m_DeviceRows.Any(r => r.DeviceIP == d.IP && r.DevicePort == d.Port.ToString())).Select(d => d.Name).ToList();
            devices = devices.Where(d => !known.Contains(d.Name)).ToList();
            List<string> failed = new List<string>();
            ShowBusy(true);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                foreach (DeviceScan device in devices)
                    if (device.Add(m_DB) == 0) failed.Add(device.Name);
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                ShowBusy(false);
                LoadDeviceTable();
                CheckScanForm();
                if (known.Count > 0)
                    ShowMessage(string.Format(Text("MW:msgDeviceKnown", "Already in the CMS: {0}"), string.Join(", ", known)), WPFMessageBoxImage.Information);
                if (failed.Count > 0 || e.Error != null)
                    ShowMessage(string.Format(Text("MW:msgAddDeviceFailed", "Not added: {0}"), string.Join(", ", failed)), WPFMessageBoxImage.Error);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// EZ Connect is its own program beside the CMS (QEZ_Connect.exe), not among the product's files.
        /// </summary>
        private void btnEZ_Click(object sender, RoutedEventArgs e)
        {
            TimeLog.QEZ_Write("btnEZ_Click", "QEZ_Connect.exe");
            if (ProgramStarter.StartProgram("QEZ_Connect.exe") == null)
                ShowNotInstalled("QEZ_Connect.exe");
        }
    }
}
