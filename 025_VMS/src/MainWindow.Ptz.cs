using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using VMS.CustomMessageBox.WPFControls;
using PTZControls = CGICommand.MELBETRA.PTZControl.PTZControls;

namespace VMS
{
    /// <summary>
    /// The PTZ panel and the selected camera (from the live list, a wall's cell or the device menu): the arrows,
    /// sliders, presets and lens buttons through the camera's PtzSender; the wall's stream, audio, talk and snapshot
    /// of that camera; its alarm output and IR LED; the hot point and DPTZ window (001); the image settings (062); its
    /// web page and remote desktop; the PTZ version kept per camera.
    /// </summary>
    public partial class MainWindow
    {
        private PtzCameras m_Ptz;
        /// <summary>
        /// The wall page the camera was selected on; 0 when not from a wall.
        /// </summary>
        private int m_PtzPage;
        private readonly HashSet<int> m_AlarmOn = new HashSet<int>();
        private readonly HashSet<int> m_AudioOn = new HashSet<int>();
        private readonly HashSet<int> m_MicOn = new HashSet<int>();
        /// <summary>
        /// The panel's values are being set by code (sliders, presets, stream, LED, PTZ version): their events send
        /// nothing.
        /// </summary>
        private bool m_SettingPtz;
        private bool m_PanDragging, m_TiltDragging;
        private bool m_PendingNewVersion;
        private DispatcherTimer m_LedTimer;
        /// <summary>
        /// The OCX player (001) started for hot point or DPTZ, and its device.
        /// </summary>
        private Process m_OcxPlayer;
        private int m_OcxDeviceId;

        private PtzCameras Ptz
        {
            get { return m_Ptz ?? (m_Ptz = new PtzCameras(m_DB)); }
        }

        private PtzDevice CurrentPtz
        {
            get { return m_Ptz == null ? null : m_Ptz.Current; }
        }

        #region selection
        /// <summary>
        /// The selection routine: the device becomes the panel's (and the joystick's) camera; its name, its abilities
        /// enabling the panel, its kept states; a PTZ camera on the new version shows its limits, position and presets
        /// when it has answered.
        /// </summary>
        private void SelectDevice(int deviceId, int page)
        {
            bool newVersion = m_Settings.NewPtzVersion.Contains(deviceId);
            PtzDevice device = Ptz.Select(deviceId, newVersion, state => Dispatcher.BeginInvoke(new Action(() => ShowPtzState(state))));
            if (device == null) return;
            m_PtzPage = page;
            ptzCameraName.Text = device.Name;
            grPTZCircle.IsEnabled = grPreset.IsEnabled = bdrPtzVersionChg.IsEnabled = device.IsPTZ;
            foreach (Button button in new[] { btnFocusNear, btnFocusFar, btnAutoFocus, btnAutoTracking })
                button.IsEnabled = device.IsPTZ;
            foreach (Button button in new[] { btnZoomIn, btnZoomOut, btnZoomMax, btnZoomMin, btnSmartZoom })
                button.IsEnabled = device.IsPTZ || device.CanZoom;
            btnPTZ_OSD.IsEnabled = device.IsOsdMenu;
            btnRemoteDesktop.IsEnabled = IsPCBased(device.GroupName);
            sliderPan.Visibility = sliderTilt.Visibility = device.IsPTZ && newVersion ? Visibility.Visible : Visibility.Collapsed;
            grDPTZOccupy.Visibility = m_OcxPlayer != null && m_OcxDeviceId == deviceId ? Visibility.Visible : Visibility.Collapsed;
            btnAlarm.IsChecked = m_AlarmOn.Contains(deviceId);
            btnAudio.IsChecked = m_AudioOn.Contains(deviceId);
            btnMic.IsChecked = m_MicOn.Contains(deviceId);
            m_SettingPtz = true;
            cbRes.SelectedIndex = -1;
            cbPreset.Items.Clear();
            if (device.IsPTZ && !newVersion)
                for (int i = 1; i <= 16; i++)
                    cbPreset.Items.Add(i.ToString());
            m_SettingPtz = false;
        }

        /// <summary>
        /// The limits and position into the sliders, the presets into cbPreset, when the camera is still the selected one.
        /// </summary>
        private void ShowPtzState(PtzState state)
        {
            if (CurrentPtz == null || CurrentPtz.DeviceId != state.DeviceId) return;
            m_SettingPtz = true;
            sliderPan.Minimum = Math.Min(state.PanLeft, state.PanRight);
            sliderPan.Maximum = Math.Max(state.PanLeft, state.PanRight);
            sliderTilt.Minimum = Math.Min(state.TiltUp, state.TiltDown);
            sliderTilt.Maximum = Math.Max(state.TiltUp, state.TiltDown);
            sliderPan.Value = state.Pan;
            sliderTilt.Value = state.Tilt;
            cbPreset.Items.Clear();
            foreach (string preset in state.Presets)
                cbPreset.Items.Add(preset);
            m_SettingPtz = false;
        }

        /// <summary>
        /// Stops the cameras' workers and closes the OCX player started here (its close resets selections.ptz).
        /// </summary>
        private void ClosePtz()
        {
            if (m_Ptz != null)
                m_Ptz.Close();
            CloseOcxPlayer(false);
        }

        private void contextSetPTZ_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row != null)
                SelectDevice(row.DeviceId, 0);
        }
        #endregion

        #region arrows, sliders, presets, lens
        private void ptzUpLeft(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.LeftUp); }
        private void ptzUp(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.Up); }
        private void ptzUpRight(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.RightUp); }
        private void ptzLeft(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.Left); }
        private void ptzRight(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.Right); }
        private void ptzDownLeft(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.LeftDown); }
        private void ptzDown(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.Down); }
        private void ptzDownRight(object sender, MouseButtonEventArgs e) { PtzMove(PTZControls.RightDown); }

        private void PtzMove(PTZControls arrow)
        {
            if (CurrentPtz != null) Ptz.CurrentSender.Move(arrow);
        }

        private void ptzStop(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPtz != null) Ptz.CurrentSender.Stop();
        }

        private void ptzAutoPan(object sender, MouseButtonEventArgs e)
        {
            PtzSend(PTZControls.AutoPan);
        }

        /// <summary>
        /// Enabled for a device with an OSD menu (privilege_device.is_osdmenu); no PTZ table holds a command to open it.
        /// </summary>
        private void ptzOsdMenu(object sender, MouseButtonEventArgs e)
        {
            if (CurrentPtz != null && CurrentPtz.IsOsdMenu)
                ShowNoCameraCommand(Text("MW:btnPTZ_OSD", "OSD"));
        }

        private void PtzSend(PTZControls control)
        {
            if (CurrentPtz != null) Ptz.CurrentSender.Send(control);
        }

        private void sliderPan_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_PanDragging) PtzSlider(PTZControls.Slider_Pan, sliderPan);
        }

        private void sliderTilt_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_TiltDragging) PtzSlider(PTZControls.Slider_Tilt, sliderTilt);
        }

        private void sliderPan_DragStarted(object sender, DragStartedEventArgs e) { m_PanDragging = true; }
        private void sliderTilt_DragStarted(object sender, DragStartedEventArgs e) { m_TiltDragging = true; }

        private void sliderPan_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            m_PanDragging = false;
            PtzSlider(PTZControls.Slider_Pan, sliderPan);
        }

        private void sliderTilt_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            m_TiltDragging = false;
            PtzSlider(PTZControls.Slider_Tilt, sliderTilt);
        }

        /// <summary>
        /// The camera to the slider's position (PTZ.cgi location), unless the value was set by code.
        /// </summary>
        private void PtzSlider(PTZControls axis, Slider slider)
        {
            if (m_SettingPtz || CurrentPtz == null) return;
            int position = (int)slider.Value;
            Ptz.CurrentSender.Post(c => c.PTZ_Slider(axis, position));
        }

        /// <summary>
        /// Goes to the chosen preset, then shows none again, so that the same one can be chosen next.
        /// </summary>
        private void cbPreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_SettingPtz || CurrentPtz == null || cbPreset.SelectedItem == null) return;
            Ptz.CurrentSender.GotoPreset(cbPreset.SelectedItem.ToString());
            m_SettingPtz = true;
            cbPreset.SelectedIndex = -1;
            m_SettingPtz = false;
        }

        private void btnFocusNear_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.FocusNear); }
        private void btnFocusFar_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.FocusFar); }
        private void btnZoomIn_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.ZoomIn); }
        private void btnZoomOut_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.ZoomOut); }
        private void btnZoomMax_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.ZoomInMax); }
        private void btnZoomMin_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.ZoomOutMax); }
        private void btnAutoFocus_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.AutoFocus); }
        private void btnAutoTracking_Click(object sender, RoutedEventArgs e) { PtzSend(PTZControls.AutoTracking); }

        /// <summary>
        /// Enabled for a camera that zooms; no part holds a smart zoom command.
        /// </summary>
        private void btnSmartZoom_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz != null)
                ShowNoCameraCommand(Text("MW:btnSmartZoom", "Smart Zoom"));
        }

        private void ShowNoCameraCommand(string button)
        {
            ShowMessage(string.Format(Text("MW:msgNoCameraCommand", "{0}: this version has no camera command for it."), button), WPFMessageBoxImage.Information);
        }
        #endregion

        #region the wall's stream, audio, talk, snapshot
        /// <summary>
        /// A command to the wall page that shows the selected camera: the page it was selected on, else the page of its
        /// slot in the layout; none when no wall shows it.
        /// </summary>
        private void SendToPtzWall(string message)
        {
            int page = m_PtzPage;
            if (page == 0 && CurrentPtz != null && m_LiveSlots.Contains(CurrentPtz.DeviceId))
                page = LiveLayout.PageOf(m_Layout, m_LiveSlots.IndexOf(CurrentPtz.DeviceId));
            if (page > 0) SendToWall(page, message);
        }

        /// <summary>
        /// The wall's stream of the camera: high (enlarged, HD), medium (back in the grid), low.
        /// </summary>
        private void cbRes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_SettingPtz || CurrentPtz == null || cbRes.SelectedIndex < 0) return;
            string[] actions = { "HighResActionByDeviceId", "MedResActionByDeviceId", "LowResActionByDeviceId" };
            SendToPtzWall(actions[cbRes.SelectedIndex] + "=" + CurrentPtz.DeviceId);
        }

        private void btnAudio_Click(object sender, RoutedEventArgs e)
        {
            WallSwitch(btnAudio, m_AudioOn, "SetAudio");
        }

        private void btnMic_Click(object sender, RoutedEventArgs e)
        {
            WallSwitch(btnMic, m_MicOn, "SetAudioOut");
        }

        /// <summary>
        /// The wall's audio or talk of the camera on or off ("SetAudio=id,1"), kept per camera.
        /// </summary>
        private void WallSwitch(ToggleButton button, HashSet<int> onDevices, string message)
        {
            if (CurrentPtz == null)
            {
                button.IsChecked = false;
                return;
            }
            bool on = button.IsChecked == true;
            if (on) onDevices.Add(CurrentPtz.DeviceId);
            else onDevices.Remove(CurrentPtz.DeviceId);
            SendToPtzWall(message + "=" + CurrentPtz.DeviceId + "," + (on ? 1 : 0));
        }

        /// <summary>
        /// The wall saves the camera's picture under the snapshot folder (remote_setting.snap_path).
        /// </summary>
        private void btnSnapshot_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz == null) return;
            string path = m_DB.GetSnapshotPath();
            if (path == "")
                ShowMessage(Text("MW:msgNoSnapshotPath", "Set the snapshot folder first."), WPFMessageBoxImage.Error);
            else
                SendToPtzWall("Snapshot=" + CurrentPtz.DeviceId + "," + path);
        }
        #endregion

        #region alarm output, LED
        private void btnAlarm_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz == null)
                btnAlarm.IsChecked = false;
            else
                SetAlarmOut(CurrentPtz.DeviceId, btnAlarm.IsChecked == true);
        }

        /// <summary>
        /// Switches the row's alarm output: on, then off at the next time.
        /// </summary>
        private void contextAlarmOut_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row == null) return;
            bool on = !m_AlarmOn.Contains(row.DeviceId);
            SetAlarmOut(row.DeviceId, on);
            if (CurrentPtz != null && CurrentPtz.DeviceId == row.DeviceId)
                btnAlarm.IsChecked = on;
        }

        private void SetAlarmOut(int deviceId, bool on)
        {
            PtzSender sender = Ptz.Sender(deviceId);
            if (sender == null) return;
            sender.SetAlarmOut(on);
            if (on) m_AlarmOn.Add(deviceId);
            else m_AlarmOn.Remove(deviceId);
        }

        /// <summary>
        /// Opens the IR LED slider under the button with the camera's level.
        /// </summary>
        private void btnLed_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz == null) return;
            popupLedSlider.IsOpen = true;
            Ptz.CurrentSender.ReadIRLevel(level => Dispatcher.BeginInvoke(new Action(() =>
            {
                m_SettingPtz = true;
                sliderLed.Value = level;
                m_SettingPtz = false;
            })));
        }

        private void btnLedMin_Click(object sender, RoutedEventArgs e)
        {
            sliderLed.Value = sliderLed.Minimum;
        }

        private void btnLedMax_Click(object sender, RoutedEventArgs e)
        {
            sliderLed.Value = sliderLed.Maximum;
        }

        /// <summary>
        /// Shows the level at once and sends it when it has settled for 300 ms, since a drag changes it many times.
        /// </summary>
        private void sliderLed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            txtLed.Text = ((int)sliderLed.Value).ToString();
            if (m_SettingPtz || CurrentPtz == null) return;
            if (m_LedTimer == null)
            {
                m_LedTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
                m_LedTimer.Tick += (s, args) =>
                {
                    m_LedTimer.Stop();
                    if (CurrentPtz != null) Ptz.CurrentSender.SetIRLevel((int)sliderLed.Value);
                };
            }
            m_LedTimer.Stop();
            m_LedTimer.Start();
        }
        #endregion

        #region hot point, DPTZ, image settings, web page, remote desktop
        private void btnHotPoint_Click(object sender, RoutedEventArgs e)
        {
            StartOcxPlayer(btnHotPoint, false);
        }

        private void btnDPTZ_Click(object sender, RoutedEventArgs e)
        {
            StartOcxPlayer(btnDPTZ, true);
        }

        /// <summary>
        /// Checked: the camera in the OCX player (001) with hot point, or DPTZ, in place of the one open; selections.ptz
        /// tells the other parts which device it shows. Unchecked: closes it.
        /// </summary>
        private void StartOcxPlayer(ToggleButton button, bool dptz)
        {
            PtzDevice device = CurrentPtz;
            CloseOcxPlayer(true);
            if (device == null || button.IsChecked != true)
            {
                button.IsChecked = false;
                return;
            }
            Point place = liveBorder.IsVisible ? liveBorder.PointToScreen(new Point(0, 0)) : new Point(0, 0);
            Process player = ProgramStarter.StartProgram("SelnoviaOCXPlayer.exe", device.IP, device.Port.ToString(), device.Account,
                device.Password, device.Name, "", device.OcxFormat, dptz ? "true" : "false", (device.IsNVR || device.IsDVR ? device.Channel : 0).ToString(),
                "", ((int)place.X).ToString(), ((int)place.Y).ToString());
            if (player == null)
            {
                button.IsChecked = false;
                ShowNotInstalled("SelnoviaOCXPlayer.exe");
                return;
            }
            m_OcxPlayer = player;
            m_OcxDeviceId = device.DeviceId;
            (dptz ? btnHotPoint : btnDPTZ).IsChecked = false;
            m_DB.SetSelection("ptz", device.DeviceId);
            grDPTZOccupy.Visibility = Visibility.Visible;
            player.EnableRaisingEvents = true;
            player.Exited += (s, args) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_OcxPlayer != player) return;
                m_OcxPlayer = null;
                btnHotPoint.IsChecked = btnDPTZ.IsChecked = false;
                grDPTZOccupy.Visibility = Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Closes the OCX player started here; with wait, until it has reset selections.ptz (before another one starts).
        /// </summary>
        private void CloseOcxPlayer(bool wait)
        {
            Process player = m_OcxPlayer;
            m_OcxPlayer = null;
            grDPTZOccupy.Visibility = Visibility.Collapsed;
            if (player == null || player.HasExited) return;
            player.CloseMainWindow();
            if (wait) player.WaitForExit(3000);
        }

        private void btnEZUM_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz != null) OpenImageSettings(CurrentPtz.DeviceId);
        }

        /// <summary>
        /// The image settings of the camera (062), on this database: its db3 file, or MySQL when given none.
        /// </summary>
        private void OpenImageSettings(int deviceId)
        {
            string[] args = m_DB.DbType == "SQLite" ? new[] { deviceId.ToString(), Path.Combine(CmsFolder, "avm600system.db3") } : new[] { deviceId.ToString() };
            if (ProgramStarter.StartProgram("WPF_QDCCST.exe", args) == null)
                ShowNotInstalled("WPF_QDCCST.exe");
        }

        private void btnDevicePage_Click(object sender, RoutedEventArgs e)
        {
            OpenDevicePage(CurrentPtz);
        }

        private void contextDevicePage_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row != null) OpenDevicePage(m_DB.GetPtzDevice(row.DeviceId));
        }

        /// <summary>
        /// The device's own web page in the browser.
        /// </summary>
        private void OpenDevicePage(PtzDevice device)
        {
            if (device == null) return;
            try
            {
                Process.Start("http://" + device.IP + ":" + device.Port + "/");
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, WPFMessageBoxImage.Error);
            }
        }

        private void btnRemoteDesktop_Click(object sender, RoutedEventArgs e)
        {
            OpenRemoteDesktop(CurrentPtz);
        }

        private void contextRemoteDesktop_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow row = MenuDevice(sender);
            if (row != null) OpenRemoteDesktop(m_DB.GetPtzDevice(row.DeviceId));
        }

        /// <summary>
        /// A PC-based recorder (a CMS PC, the group that 031 gives them) in Windows' Remote Desktop.
        /// </summary>
        private void OpenRemoteDesktop(PtzDevice device)
        {
            if (device == null) return;
            if (!IsPCBased(device.GroupName))
            {
                ShowMessage(Text("MW:msgNotPCBased", "Remote desktop opens a PC-based NVR only."), WPFMessageBoxImage.Error);
                return;
            }
            try
            {
                Process.Start("mstsc.exe", "/v:" + device.IP);
            }
            catch (Exception)
            {
                ShowNotInstalled("mstsc.exe");
            }
        }

        /// <summary>
        /// A PC-based recorder's device group, as 031 names it.
        /// </summary>
        private static bool IsPCBased(string groupName)
        {
            return groupName == "CMS (PC Base NVR)";
        }
        #endregion

        #region PTZ version
        /// <summary>
        /// Opens the PTZ version popup at its administrator's password.
        /// </summary>
        private void btnPtzVersionChg_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz == null) return;
            spAdminPass.Visibility = Visibility.Visible;
            spAdminPtzVer.Visibility = Visibility.Collapsed;
            txtAdminPtzPassword.Clear();
            popupAdminPTZ.IsOpen = true;
            txtAdminPtzPassword.Focus();
        }

        /// <summary>
        /// An administrator's password (privilege_controller_user at DataBase.AdminLevel) shows the camera's version.
        /// </summary>
        private void btnAdminPtzLogin_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentPtz == null) return;
            if (!m_DB.IsAdminPassword(txtAdminPtzPassword.Password))
            {
                ShowMessage(Text("MW:msgNotAdmin", "This is no administrator's password."), WPFMessageBoxImage.Error);
                txtAdminPtzPassword.Clear();
                return;
            }
            spAdminPass.Visibility = Visibility.Collapsed;
            spAdminPtzVer.Visibility = Visibility.Visible;
            m_PendingNewVersion = m_Settings.NewPtzVersion.Contains(CurrentPtz.DeviceId);
            m_SettingPtz = true;
            chkPtzVer.IsChecked = m_PendingNewVersion;
            m_SettingPtz = false;
        }

        private void chkPtzVer_Checked(object sender, RoutedEventArgs e)
        {
            if (!m_SettingPtz) m_PendingNewVersion = true;
        }

        private void chkPtzVer_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!m_SettingPtz) m_PendingNewVersion = false;
        }

        /// <summary>
        /// Keeps the camera's version in the settings and selects the camera again on it.
        /// </summary>
        private void btnAdminPtzOK_Click(object sender, RoutedEventArgs e)
        {
            popupAdminPTZ.IsOpen = false;
            if (CurrentPtz == null) return;
            int id = CurrentPtz.DeviceId;
            m_Settings.NewPtzVersion.Remove(id);
            if (m_PendingNewVersion) m_Settings.NewPtzVersion.Add(id);
            SaveSettings();
            SelectDevice(id, m_PtzPage);
        }

        private void btnAdminPtzCancel_Click(object sender, RoutedEventArgs e)
        {
            popupAdminPTZ.IsOpen = false;
            spAdminPass.Visibility = Visibility.Visible;
            spAdminPtzVer.Visibility = Visibility.Collapsed;
            txtAdminPtzPassword.Clear();
        }
        #endregion
    }
}
