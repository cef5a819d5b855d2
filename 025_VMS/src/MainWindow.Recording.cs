using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QEagleEyesPlayback;
using QRecordService.Define;
using QRecordUIDB.Define;
using VMS.CustomMessageBox.WPFControls;

namespace VMS
{
    /// <summary>
    /// Recording and playback: the recording server hosted in the window (040's UserControl1, whose Loaded starts it),
    /// recording of the chosen devices or of a group through its CGIs, its disks, its settings (041), record folder and
    /// overwrite drives; the device's playback timeline (043) in the live area's lower row, the EagleEyes playback (047)
    /// and the backup (043) in windows of their own, the local playback (022).
    /// </summary>
    public partial class MainWindow
    {
        private const double GB = 1 << 30;

        /// <summary>
        /// The recording server: in the tree (not shown) so that its Loaded starts it.
        /// </summary>
        private readonly QRecordUI_CMS.UserControl1 m_RecordServer = new QRecordUI_CMS.UserControl1 { Visibility = Visibility.Collapsed };
        private PlayBack.Timeline m_Timeline;
        private bool m_FillingGroups;

        #region recording
        /// <summary>
        /// The Record and Status columns: whether the recorder records each device and the state of its stream; both
        /// empty for a device that is no camera of the recorder, or when the recorder does not answer.
        /// </summary>
        private void RefreshRecordStatus()
        {
            AskRecorder(r => r.GetAllRecordStatus(), status =>
            {
                foreach (DeviceRow row in m_DeviceRows)
                {
                    CameraRecordStatus camera = status == null ? null : status.RecordStatus.FirstOrDefault(x => x.ID == row.DeviceId);
                    CameraStreamRecordStatus stream = camera == null ? null : camera.StreamStatus.FirstOrDefault();
                    bool recording = stream != null && (stream.Status == RecordStatuss.Record || stream.Status == RecordStatuss.Recording);
                    row.Record = stream == null ? "" : recording ? Text("MW:msgRecording", "Recording") : Text("MW:msgNotRecording", "Stopped");
                    row.Status = stream == null ? "" : stream.Status.ToString();
                }
            });
        }

        /// <summary>
        /// Opens the record popup: the selected devices, or the devices of a group.
        /// </summary>
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            m_FillingGroups = true;
            cbFolderGroup.ItemsSource = m_DeviceRows.Where(x => x.CanRecord && !string.IsNullOrEmpty(x.GroupName))
                .Select(x => x.GroupName).Distinct().ToList();
            cbFolderGroup.SelectedIndex = -1;
            m_FillingGroups = false;
            txtCbFolderGroup.Visibility = Visibility.Visible;
            popupRecord.IsOpen = !popupRecord.IsOpen;
        }

        private void btnStartRecSel_Click(object sender, RoutedEventArgs e)
        {
            StartRecording(SelectedDevices());
        }

        private void cbFolderGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_FillingGroups || cbFolderGroup.SelectedItem == null) return;
            txtCbFolderGroup.Visibility = Visibility.Collapsed;
            string group = cbFolderGroup.SelectedItem.ToString();
            StartRecording(m_DeviceRows.Where(x => x.GroupName == group).ToList());
        }

        /// <summary>
        /// Starts recording of the devices the user may record that are cameras of the recorder (assigned to its
        /// channels in Record Setting); names the others.
        /// </summary>
        private void StartRecording(List<DeviceRow> rows)
        {
            popupRecord.IsOpen = false;
            List<DeviceRow> allowed = rows.Where(x => x.CanRecord).ToList();
            if (allowed.Count == 0)
            {
                ShowMessage(Text("MW:msgChooseRecord", "Choose the devices to record."), WPFMessageBoxImage.Information);
                return;
            }
            AskRecorder(r =>
            {
                CameraRecordStatuss status = r.GetAllRecordStatus();
                if (status == null) return null;
                List<DeviceRow> cameras = allowed.Where(x => status.RecordStatus.Any(c => c.ID == x.DeviceId)).ToList();
                if (cameras.Count > 0 && !r.StartRecord(cameras.Select(x => x.DeviceId))) return null;
                return allowed.Except(cameras).Select(x => x.DeviceName).ToList();
            }, others =>
            {
                if (others == null)
                    ShowMessage(Text("MW:msgNoRecorder", "The recording server does not answer."), WPFMessageBoxImage.Error);
                else if (others.Count > 0)
                    ShowMessage(string.Format(Text("MW:msgNotOnRecorder", "Not cameras of the recording server (assign them in Record Setting): {0}"),
                        string.Join(", ", others)), WPFMessageBoxImage.Information);
                RefreshRecordStatus();
            });
        }

        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            List<int> ids = SelectedDevices().Where(x => x.CanRecord).Select(x => x.DeviceId).ToList();
            if (ids.Count == 0) return;
            AskRecorder(r => r.StopRecord(ids), ok =>
            {
                if (!ok) ShowMessage(Text("MW:msgNoRecorder", "The recording server does not answer."), WPFMessageBoxImage.Error);
                RefreshRecordStatus();
            });
        }

        /// <summary>
        /// Opens or closes the recorder's disks: name, free and total space, state.
        /// </summary>
        private void btnHDD_Click(object sender, RoutedEventArgs e)
        {
            if (popupHDD.IsOpen)
            {
                popupHDD.IsOpen = false;
                return;
            }
            AskRecorder(r => r.GetHDDStatus(), hdd =>
            {
                panelHDD.Children.Clear();
                if (hdd == null)
                    panelHDD.Children.Add(new TextBlock { Text = Text("MW:msgNoRecorder", "The recording server does not answer.") });
                else
                    foreach (CQHDDStatusChange_PushData disk in hdd.HDDs)
                        panelHDD.Children.Add(new TextBlock { Text = string.Format(Text("MW:msgHDD", "{0}  {1:0.0} GB free of {2:0.0} GB  {3}"),
                            disk.Name, disk.Free / GB, disk.Total / GB, disk.HDDState) });
                popupHDD.IsOpen = true;
            });
        }

        /// <summary>
        /// The record settings (041, in RecordSetting\); once they are closed the recorder reads them again.
        /// </summary>
        private void btnRecordSetting_Click(object sender, RoutedEventArgs e)
        {
            Process process = ProgramStarter.StartProgram(Path.Combine("RecordSetting", "RecordSetting.exe"), m_UserId.ToString(),
                m_DB.DbType == "MySQL" ? "pro" : "lite", m_DB.DbType, m_Settings.Language);
            if (process == null)
            {
                ShowNotInstalled("RecordSetting.exe");
                return;
            }
            process.EnableRaisingEvents = true;
            process.Exited += (s, a) => Dispatcher.BeginInvoke(new Action(ReloadRecorder));
        }

        /// <summary>
        /// The record folder and overwrite drives (opened from the settings): the folder under which the recorder keeps
        /// its recordings, and the ready fixed and removable drives, checked where it may overwrite.
        /// </summary>
        private void ShowRecordDir()
        {
            txtRecDir.Text = m_DB.GetRecordFolder();
            List<string> overwrite = m_DB.GetOverwriteDrives();
            panelPartitionOverwrite.Children.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(x => x.IsReady && (x.DriveType == DriveType.Fixed || x.DriveType == DriveType.Removable)))
                panelPartitionOverwrite.Children.Add(new CheckBox { Content = drive.Name, IsChecked = overwrite.Contains(drive.Name) });
            popupRecordDir.IsOpen = true;
        }

        private void txtRecDir_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BrowseFolder(txtRecDir);
        }

        private void btnOkRecDir_Click(object sender, RoutedEventArgs e)
        {
            List<string> drives = panelPartitionOverwrite.Children.OfType<CheckBox>().Where(x => x.IsChecked == true).Select(x => x.Content.ToString()).ToList();
            if (!m_DB.SetOverwriteDrives(drives) | !m_DB.SetRecordFolder(txtRecDir.Text.Trim()))
            {
                ShowMessage(Text("MW:msgNotSaved", "Not saved."), WPFMessageBoxImage.Error);
                return;
            }
            popupRecordDir.IsOpen = false;
            ReloadRecorder();
        }

        private void btnCancelRecDir_Click(object sender, RoutedEventArgs e)
        {
            popupRecordDir.IsOpen = false;
        }

        /// <summary>
        /// The recorder reads its cameras, folder and drives again.
        /// </summary>
        private void ReloadRecorder()
        {
            AskRecorder(r => r.Reload(), ok => RefreshRecordStatus());
        }

        /// <summary>
        /// Sends a request to the recorder of record_remote off the window's thread, and hands its answer (default when
        /// it failed) back on the window's thread.
        /// </summary>
        private void AskRecorder<T>(Func<RecorderClient, T> request, Action<T> done)
        {
            string ip;
            int port;
            m_DB.GetRecordServer(out ip, out port);
            RecorderClient client = new RecorderClient(ip, port);
            Task.Run(() => request(client)).ContinueWith(t => done(t.IsFaulted ? default(T) : t.Result), TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region playback
        /// <summary>
        /// The device's playback timeline (043) in the live area's lower row: made once for the user (before it loads),
        /// given the device once loaded; hidden when closed without a download running.
        /// </summary>
        private void btnPlayback_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = MenuDevice(sender);
            if (device == null) return;
            if (m_Timeline != null)
            {
                m_Timeline.Visibility = Visibility.Visible;
                m_Timeline.ExpandTimeline();
                m_Timeline.SetDeviceID(device.DeviceId);
                return;
            }
            m_Timeline = new PlayBack.Timeline();
            m_Timeline.SetUserLevel(m_UserId);
            m_Timeline.OnCloseTimeline += (s, a) =>
            {
                if (!a.IsDownloading) m_Timeline.Visibility = Visibility.Collapsed;
            };
            RoutedEventHandler loaded = null;
            loaded = (s, a) =>
            {
                m_Timeline.Loaded -= loaded;
                popupInitPB.IsOpen = false;
                m_Timeline.SetDeviceID(device.DeviceId);
            };
            m_Timeline.Loaded += loaded;
            popupInitPB.IsOpen = true;
            Place(grMiddle, m_Timeline, 1, 0);
        }

        /// <summary>
        /// The EagleEyes playback (047) of the storage devices the user may play back.
        /// </summary>
        private void btnEEPlayback_Click(object sender, RoutedEventArgs e)
        {
            bool mysql = m_DB.DbType == "MySQL";
            ShowHosted(Text("MW:btnEEPlayback", "Playback"), new EagleEyesPlayback
            {
                SQLiteDB = mysql ? "" : Path.Combine(CmsFolder, "avm600system.db3"),
                UserID = m_UserId,
                PlaybackTarget = EagleEyesPlayback.PlaybackTargets.MELBETRA_Storage,
                CMSVersion = mysql ? EagleEyesPlayback.CMSVersions.Pro : EagleEyesPlayback.CMSVersions.Lite
            });
        }

        /// <summary>
        /// The multi-channel playback of this PC's recorder (022) for the user.
        /// </summary>
        private void btnLocalPlayback_Click(object sender, RoutedEventArgs e)
        {
            if (ProgramStarter.StartProgram("TorlaVo.exe", m_UserId.ToString(), m_DB.DbType) == null)
                ShowNotInstalled("TorlaVo.exe");
        }

        /// <summary>
        /// The backup of a device's recordings (043's Backup_1): the menu's device or the first selected one, when the
        /// user may back it up; a recorder's channel from its source (/chN), a camera's channel 1.
        /// </summary>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            DeviceRow device = sender is MenuItem ? MenuDevice(sender) : SelectedDevices().FirstOrDefault();
            if (device == null) return;
            if (!device.CanBackup)
            {
                ShowMessage(Text("MW:msgNoBackup", "You may not back up this device."), WPFMessageBoxImage.Information);
                return;
            }
            bool recorder = device.IsNVR || device.IsDVR;
            int channel, port;
            if (!recorder || !int.TryParse((device.SourceCh ?? "").Replace("/ch", ""), out channel)) channel = 1;
            int.TryParse(device.DevicePort, out port);
            PlayBack.CGI.CGIFunction cgi = new PlayBack.CGI.CGIFunction
            {
                IP = device.DeviceIP, Port = port, Username = device.Account, Password = device.Password, Channel = channel
            };
            PlayBack.Backup_1 backup = new PlayBack.Backup_1 { DataContext = new PlayBack.UIData.Backup_1UI(), DefaultBackupDir = m_DB.GetBackupPath() };
            ShowHosted(device.DeviceName, backup);
            backup.SetAddress(cgi, recorder, DateTime.Now);
        }

        /// <summary>
        /// A window of the CMS holding a part's control.
        /// </summary>
        private void ShowHosted(string title, UIElement content)
        {
            new Window { Title = title, Content = content, Owner = this, Width = 1024, Height = 720 }.Show();
        }
        #endregion
    }
}
