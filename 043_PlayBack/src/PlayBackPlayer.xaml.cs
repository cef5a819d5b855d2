using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using AVC2AVI_Interop;
using AxValteNex;
using PlayBack.Define;
using PlayBack.UIData;
using TimelineLibrary;

namespace PlayBack
{
    /// <summary>
    /// The timeline's player around the AMCCtrl control (one playback, uid 0). Preview: the recorder's playback from a
    /// time (Remote_*), its status and clock handed on through OnRemoteOpenResult; in HD the same at full resolution in
    /// full view. Quick play: a range of an IP camera. Backup: a range the user sets is downloaded by the control to
    /// Backupcontent.Savepath as .avc, then made an AVI (with the device's name drawn on it when checkbox_osd is
    /// checked). High-quality clip: a range around a time downloaded to a temporary file, made an AVI and played here.
    /// Download and conversion report their percent through OnDownloadPercent.
    /// </summary>
    public partial class PlayBackPlayer : UserControl
    {
        private const int UID = 0;
        public delegate bool DownloadPercentEventHandler(object sender, DownloadEventArgs e);
        public delegate bool RemoteOpenResultDelegate(int uid, Dictionary<string, string> info, string infostr);

        public event DownloadPercentEventHandler OnDownloadPercent;
        public event EventHandler OnOpenPlayerError;
        public event EventHandler OnBackupingClose;
        public event RemoteOpenResultDelegate OnRemoteOpenResult;

        private readonly DispatcherTimer m_TimerDownload = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
        private readonly HighQulityPlayData m_HighQulity = new HighQulityPlayData();
        private readonly List<string> m_BackupFiles = new List<string>();
        private PreViewContent m_Preview;
        private QuickPlayContent m_DownloadSource;
        private Action m_Downloaded;

        public PlayBackPlayer()
        {
            InitializeComponent();
            PlaybackUI = new PlayBackUI();
            DataContext = PlaybackUI;
            QuickPlaycontent = new QuickPlayContent();
            Backupcontent = new BackupContent();
            ClientPlaybackAVI = new ClientPlaybackAVI();
            Clientplayback = new ClientPlayback();
            m_TimerDownload.Tick += m_TimerDownload_Tick;
            LocaLization lang = LocaLization.Create();
            textblock_begin.Text = lang.Backup_TextBlcok_StartTime;
            textblock_end.Text = lang.Backup_TextBlcok_EndTime;
            button_download.ToolTip = lang.Backup_Button_Dwonload_Tooltip;
            button_cancel.ToolTip = lang.BackupingPlayBack_Button_Cancel_Tooltip;
            button_close.ToolTip = lang.PlayBack_Button_Close_Tooltip;
        }

        public PlayBackUI PlaybackUI { get; set; }
        public QuickPlayContent QuickPlaycontent { get; set; }
        public BackupContent Backupcontent { get; set; }
        public ClientPlaybackAVI ClientPlaybackAVI { get; set; }
        public ClientPlayback Clientplayback { get; set; }
        public Exception m_PlayerError;
        public bool IsIPCam { get; set; }
        public bool IsNVR { get; set; }
        public bool IsNVRBackup { get; set; }
        /// <summary>
        /// Plays the preview at full resolution in full view.
        /// </summary>
        public bool IsRemotePlaybackHD { get; set; }
        /// <summary>
        /// The control draws its clock on the picture.
        /// </summary>
        public bool IsShowPreviewOCXTime { get; set; }
        public bool OCXAutoSize { get; set; }

        #region Remote
        /// <summary>
        /// Opens the content's recording from StartTime to EndTime, or, when it is open, plays on at normal speed.
        /// </summary>
        public void Remote_Play(PreViewContent content)
        {
            m_Preview = content;
            if (content.IsLoad)
                ax.get_CGIDownloadPBControl(UID, 0, 0, 0);
            else
                Open(content.IP, content.Port, content.Channel, content.Username, content.Password, content.StartTime, content.EndTime);
        }

        public void Remote_Pause()
        {
            ax.get_CGIDownloadPBControl(UID, 1, 0, 0);
        }

        /// <summary>
        /// Opens the preview's recording again from that time.
        /// </summary>
        public void Remote_Seek(DateTime time)
        {
            if (m_Preview == null)
                return;
            m_Preview.StartTime = time;
            Open(m_Preview.IP, m_Preview.Port, m_Preview.Channel, m_Preview.Username, m_Preview.Password, time, m_Preview.EndTime);
        }

        public void Remote_Close()
        {
            ax.get_CGIDownloadPBClose(UID);
        }

        /// <summary>
        /// Fast forward, or slow play for false.
        /// </summary>
        public void Remote_Fastfoward(bool fast)
        {
            ax.get_CGIDownloadPBControl(UID, fast ? 2 : 5, 0, 0);
        }

        /// <summary>
        /// Plays backwards, or forwards again for false.
        /// </summary>
        public void Remote_Rewind(bool rewind)
        {
            ax.get_CGIDownloadPBControl(UID, rewind ? 3 : 0, 0, 0);
        }

        private void Open(string ip, int port, int channel, string user, string password, DateTime begin, DateTime end)
        {
            try
            {
                ax.get_CGIDownloadPBClose(UID);
                ax.get_SetOverlayFlag(IsShowPreviewOCXTime ? 1 : 0);
                ax.get_SetDownloadPBConfig(UID, 1, IsRemotePlaybackHD ? 1920 : 704, IsRemotePlaybackHD ? 1080 : 480, 0);
                ax.get_SetDownloadPBMode(UID, 1, channel);
                ax.get_CGIDownloadPBOpen(UID, user, password, ip, port, channel, 255, Time(begin), Time(end), 1);
            }
            catch (Exception ex)
            {
                m_PlayerError = ex;
                if (OnOpenPlayerError != null)
                    OnOpenPlayerError(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The control's reports ("Status=...;", "Time=yyyy/MM/dd HH:mm:ss") as key and value: a download's start,
        /// else handed to OnRemoteOpenResult.
        /// </summary>
        private void ax_OnPlaybackInfo(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e)
        {
            Dictionary<string, string> info = new Dictionary<string, string>();
            foreach (string item in e.info.Split(';'))
            {
                int i = item.IndexOf('=');
                if (i > 0)
                    info[item.Substring(0, i).Trim()] = item.Substring(i + 1);
            }
            string status;
            info.TryGetValue("Status", out status);
            if (m_Downloaded != null)
            {
                if (status == "Backup success" || status == "Backup No record data")
                    m_TimerDownload.Start();
                else if (status == "Backup fail")
                {
                    StopDownload();
                    if (PlaybackUI.Mode == PlayBackUI.EnumMode.Backuping)
                        PlaybackUI.Mode = PlayBackUI.EnumMode.Backup;
                    MessageBox.Show(status);
                }
            }
            else if (OnRemoteOpenResult != null)
                OnRemoteOpenResult(e.uid, info, e.info);
        }
        #endregion

        #region Switch
        /// <summary>
        /// Back to the preview; in HD it opens the preview's recording at full resolution here.
        /// </summary>
        public void SwitchToPreview()
        {
            StopLocal();
            PlaybackUI.Mode = PlayBackUI.EnumMode.Preview;
            if (IsRemotePlaybackHD && m_Preview != null)
            {
                Visibility = Visibility.Visible;
                Open(m_Preview.IP, m_Preview.Port, m_Preview.Channel, m_Preview.Username, m_Preview.Password, m_Preview.StartTime, m_Preview.EndTime);
            }
        }

        /// <summary>
        /// Shows the backup of the recording at that time (the device of its recording, which may be a backup
        /// recorder's): five minutes from it, which the user may change. A running backup is only shown.
        /// </summary>
        public void SwitchToBackup(DateTime time, int channel, SortedDictionary<DateTime, List<TimelineEvent>> records)
        {
            Visibility = Visibility.Visible;
            if (PlaybackUI.Mode == PlayBackUI.EnumMode.Backuping)
                return;
            StopLocal();
            ax.get_CGIDownloadPBClose(UID);
            Backupcontent.QuickPlaycontent.Channel = channel;
            Take(Backupcontent.QuickPlaycontent, records, time);
            PlaybackUI.Begin = time;
            PlaybackUI.End = time.AddMinutes(5);
            PlaybackUI.Percent = 0;
            PlaybackUI.Mode = PlayBackUI.EnumMode.Backup;
        }

        /// <summary>
        /// Plays the content's device from begin to end (an IP camera's alarm).
        /// </summary>
        public void SwitchToQuickPlay(PreViewContent content, DateTime begin, DateTime end)
        {
            StopLocal();
            m_Preview = content;
            PlaybackUI.Mode = PlayBackUI.EnumMode.QuickPlay;
            Visibility = Visibility.Visible;
            Open(content.IP, content.Port, content.Channel, content.Username, content.Password, begin, end);
        }

        /// <summary>
        /// The high-quality clip from presec before the time to postsec after it: downloaded, made an AVI and played
        /// here.
        /// </summary>
        public void SwitchToQuickPlay(DateTime time, SortedDictionary<DateTime, List<TimelineEvent>> records, int presec, int postsec)
        {
            StopLocal();
            DeleteHightQulityTemp();
            Take(QuickPlaycontent, records, time);
            string name = Path.Combine(Path.GetTempPath(), "PlayBack_HQ_" + DateTime.Now.Ticks);
            m_HighQulity.SetOCXFile(name);
            m_HighQulity.State = HighQulityPlayData.States.OCX_Download;
            PlaybackUI.Mode = PlayBackUI.EnumMode.QuickPlay;
            Visibility = Visibility.Visible;
            Download(QuickPlaycontent, time.AddSeconds(-presec), time.AddSeconds(postsec), name, () =>
            {
                m_HighQulity.State = HighQulityPlayData.States.Transform;
                Transform(name, false, ok =>
                {
                    m_HighQulity.State = ok ? HighQulityPlayData.States.LocalPlay : HighQulityPlayData.States.None;
                    if (ok)
                        PlayLocal(name + ".avi");
                });
            });
        }

        /// <summary>
        /// Takes the address, account and channel of the recording at that time, where one is loaded.
        /// </summary>
        private static void Take(QuickPlayContent content, SortedDictionary<DateTime, List<TimelineEvent>> records, DateTime time)
        {
            List<TimelineEvent> day;
            TimelineEvent te = records.TryGetValue(time.Date, out day) ? day.LastOrDefault(x => x.StartDate <= time) : null;
            if (te == null)
                return;
            content.IP = te.IP;
            content.Port = te.Port;
            content.Channel = te.Channel;
            content.UserName = te.Account;
            content.Password = te.Password;
        }
        #endregion

        #region Backup
        private void button_download_Click(object sender, RoutedEventArgs e)
        {
            if (PlaybackUI.Mode != PlayBackUI.EnumMode.Backup || PlaybackUI.End <= PlaybackUI.Begin)
                return;
            string name = string.Format("{0}{1}_{2}_{3}", Backupcontent.Savepath, Backupcontent.DeviceName,
                PlaybackUI.Begin.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture), PlaybackUI.End.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            bool osd = checkbox_osd.IsChecked == true;
            m_BackupFiles.Add(name);
            PlaybackUI.Mode = PlayBackUI.EnumMode.Backuping;
            Download(Backupcontent.QuickPlaycontent, PlaybackUI.Begin, PlaybackUI.End, name, () =>
            {
                Backupcontent.Is2AVI = true;
                Transform(name, osd, ok =>
                {
                    Backupcontent.Is2AVI = false;
                    PlaybackUI.Mode = PlayBackUI.EnumMode.Backup;
                });
            });
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            if (m_Downloaded == null)
                return;
            StopDownload();
            PlaybackUI.Mode = PlayBackUI.EnumMode.Backup;
        }

        /// <summary>
        /// Closing while a backup runs leaves it running and tells the timeline (OnBackupingClose); else the player
        /// stops and hides, and the preview is no longer loaded.
        /// </summary>
        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            if (PlaybackUI.Mode == PlayBackUI.EnumMode.Backuping)
            {
                Visibility = Visibility.Hidden;
                if (OnBackupingClose != null)
                    OnBackupingClose(this, EventArgs.Empty);
                return;
            }
            StopDownload();
            StopLocal();
            ax.get_CGIDownloadPBClose(UID);
            if (m_Preview != null)
                m_Preview.IsLoad = m_Preview.IsPreviewPlay = false;
            PlaybackUI.Mode = PlayBackUI.EnumMode.Preview;
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The control saves the range of the source's channel to name.avc; its percent is polled each second once it
        /// reports the backup started, and done runs when it reaches 100.
        /// </summary>
        private void Download(QuickPlayContent source, DateTime begin, DateTime end, string name, Action done)
        {
            FileInfo file = new FileInfo(name + ".avc");
            ax.get_CGIDownloadPBClose(UID);
            m_DownloadSource = source;
            m_Downloaded = done;
            source.IsDownload = true;
            PlaybackUI.Percent = 0;
            ax.get_SetFilePathName(UID, 3, file.DirectoryName + "\\", file.Name);
            ax.get_SetDownloadPBConfig(UID, 1, 1920, 1080, 0);
            ax.get_BackupDataOpen(UID, source.UserName, source.Password, source.IP, source.Port, (int)Math.Pow(2, source.Channel - 1), 0xFF, Time(begin), Time(end), 0);
        }

        private void m_TimerDownload_Tick(object sender, EventArgs e)
        {
            int percent = ax.get_BackupDataPercent(UID);
            m_HighQulity.OCXDownloadPrgress = percent;
            Report(percent);
            if (percent < 100)
                return;
            Action done = m_Downloaded;
            StopDownload();
            done();
        }

        private void StopDownload()
        {
            m_TimerDownload.Stop();
            if (m_Downloaded != null)
                ax.get_BackupDataClose(UID);
            m_Downloaded = null;
            if (m_DownloadSource != null)
                m_DownloadSource.IsDownload = false;
        }

        /// <summary>
        /// Makes name.avc into name.avi with the converters of AVC2AVI_Interop on a worker; done runs here after.
        /// </summary>
        private void Transform(string name, bool osd, Action<bool> done)
        {
            BackgroundWorker worker = new BackgroundWorker();
            string device = Backupcontent.DeviceName;
            worker.DoWork += (s, e) =>
            {
                AVC2AVI avi = new AVC2AVI();
                avi.OnProgress += p => { Dispatcher.BeginInvoke((Action)(() => { m_HighQulity.TransformProgress = p; Report(p); })); return true; };
                CQAVITestODS job = new CQAVITestODS() { OutputAVI = name + ".avi", TempAVI = name + "_temp.avi" };
                job.AVCs.Add(name + ".avc");
                if (osd)
                    job.OSDs.Add(new OSDData() { OSD = device, OSDType = OSDData.OSDTypes.OSD, Pos = 0 });
                e.Result = osd ? avi.TransfomeAVI_OSD(job, null, TimeSpan.FromMinutes(30)) : avi.TransfomeAVI_NoOSD(job, null, TimeSpan.FromMinutes(30));
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                    MessageBox.Show(e.Error.Message);
                done(e.Error == null && (bool)e.Result);
            };
            worker.RunWorkerAsync();
        }

        private void Report(double percent)
        {
            PlaybackUI.Percent = percent;
            if (OnDownloadPercent != null)
                OnDownloadPercent(this, new DownloadEventArgs(percent));
        }
        #endregion

        #region Local
        private void PlayLocal(string file)
        {
            ClientPlaybackAVI.FileName = file;
            ClientPlaybackAVI.IsOpen = true;
            winformhost.Visibility = Visibility.Collapsed;
            mediaelement_local.Visibility = Visibility.Visible;
            mediaelement_local.Source = new Uri(file);
            mediaelement_local.Play();
        }

        private void StopLocal()
        {
            if (!ClientPlaybackAVI.IsOpen)
                return;
            mediaelement_local.Close();
            mediaelement_local.Visibility = Visibility.Collapsed;
            winformhost.Visibility = Visibility.Visible;
            ClientPlaybackAVI.IsOpen = false;
        }

        /// <summary>
        /// Removes what the control downloaded for the backups (their .avc, .grp and .idx; the AVIs stay).
        /// </summary>
        public void DeleteBackupTemp()
        {
            foreach (string name in m_BackupFiles)
                Delete(name + ".avc", name + ".grp", name + ".idx", name + "_temp.avi");
            m_BackupFiles.Clear();
        }

        /// <summary>
        /// Removes the high-quality clip's files.
        /// </summary>
        public void DeleteHightQulityTemp()
        {
            StopLocal();
            if (m_HighQulity.OCXFile_avc != null)
            {
                string name = Path.ChangeExtension(m_HighQulity.OCXFile_avc, null);
                Delete(m_HighQulity.OCXFile_avc, m_HighQulity.OCXFile_grp, m_HighQulity.OCXFile_idx, name + ".avi", name + "_temp.avi");
            }
        }

        private static void Delete(params string[] files)
        {
            foreach (string file in files)
            {
                try
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
                catch (IOException) { }
            }
        }
        #endregion

        private static string Time(DateTime time)
        {
            return time.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(double percent)
        {
            Percent = percent;
        }

        public double Percent { get; set; }
    }
}
