/*
 * Builds a WPF playback panel. On first load it reads every device row from the database, groups
 * the rows by IP into a main item with Sub items, and orders the sites by their numeric address. A
 * device is picked through the list button, the device dialog, or the public SetSignalPlayback and
 * SetMultiPlayback calls. Each of these sets m_PlayMode, m_PlayChannel and m_CurrentIPDeviceItem
 * and then calls Open, which asks ax for one hour starting at SeekDateTime. Status text arriving
 * in ax_OnPlaybackInfo enables the controls, updates PlayTime or queues a warning on the one-shot
 * error timer, while backup polls its progress on a second timer and shares Closebackup as its
 * teardown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using AllinOnePlayBack.DB;
using System.Windows.Markup;
using AllinOnePlayBack.Define;
using System.Diagnostics;
using System.Windows.Interop;
using AllinOnePlayBack.UIData;

namespace AllinOnePlayBack.UI
{
    public partial class AllinOnePlayback : UserControl
    {
        /// <summary>
        /// Open and button_ok_Click branch on this mode: Singal treats m_PlayChannel as one channel
        /// number, and Multi treats it as a count of channels.
        /// </summary>
        private enum PlayModes
        {
            Singal, Multi
        }

        /// <summary>
        /// The change callback only fires when the value actually changes, which is why
        /// UserControl_Loaded also applies the default value once.
        /// </summary>
        public static readonly DependencyProperty IsShowDevieListProperty = DependencyProperty.Register("IsShowDevieList"
                , typeof(bool), typeof(AllinOnePlayback), new PropertyMetadata(default(bool), IsShowDevieListPropertyChange));

        public delegate void CloseDelegate();

        /// <summary>
        /// Backing delegate for OnClose. It is replaced as a whole by the compare-exchange loops
        /// below rather than changed in place.
        /// </summary>
        private CloseDelegate InCloseDelegate;

        private DB.DataBase m_DB;
        private AllinOnePlaybackUIData m_AllinOnePlaybackUIData;

        private IPDeviceItem m_CurrentIPDeviceItem = null;

        private System.Windows.Threading.DispatcherTimer m_TimerError;
        private string m_ErrorMessgae;
        private bool m_IsShowDeviceList = false;

        /// <summary>
        /// In Singal mode this holds a 1-based channel number. In Multi mode it holds how many
        /// channels to request. Open passes it to ax either way.
        /// </summary>
        private int m_PlayChannel = 1;

        private PlayModes m_PlayMode = PlayModes.Multi;

        /// <summary>
        /// Started only by a "Status=Backup success" message. It ticks every second until the
        /// progress reaches 100 or Closebackup stops it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_BackupTimer;
        private bool m_IsSetSkipKeyDowm = false;

        public bool IsShowDevieList
        {
            get
            {
                return (bool)GetValue(IsShowDevieListProperty);
            }
            set
            {
                SetValue(IsShowDevieListProperty, value);
            }
        }

        /// <summary>
        /// Static callback from the dependency property system. It forwards to the instance so that
        /// both buttons follow the new value.
        /// </summary>
        private static void IsShowDevieListPropertyChange( DependencyObject obj,  DependencyPropertyChangedEventArgs args)
        {
            AllinOnePlayback playback = obj as AllinOnePlayback;
            if(playback != null)
            {
                playback.UpdateIsShowDevieList();
            }
        }

        /// <summary>
        /// The add and remove accessors retry until Interlocked.CompareExchange finds the delegate
        /// unchanged since it was read, so concurrent subscribers cannot overwrite each other's
        /// change.
        /// </summary>
        public event CloseDelegate OnClose
        {
            add
            {
                CloseDelegate oldHandler, curHandler;
                do
                {
                    oldHandler = this.InCloseDelegate;
                    CloseDelegate  newHandler = (CloseDelegate)Delegate.Combine(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<CloseDelegate>(ref InCloseDelegate, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
            remove
            {
                CloseDelegate oldHandler, curHandler;
                do
                {
                    oldHandler = this.InCloseDelegate;
                    CloseDelegate newHandler = (CloseDelegate)Delegate.Remove(oldHandler, value);
                    curHandler = System.Threading.Interlocked.CompareExchange<CloseDelegate>(ref InCloseDelegate, newHandler, oldHandler);
                }
                while (curHandler != oldHandler);
            }
        }

        /// <summary>
        /// Passed to m_DB.Init during the first Loaded event, so it must be set before the control
        /// is shown.
        /// </summary>
        public string MySQLIP
        {
            get; set;
        }

        /// <summary>
        /// Read only when Open runs in Singal mode, where its width and height are truncated to int
        /// for ax.get_SetDownloadPBConfig.
        /// </summary>
        public System.Windows.Size RecordResolution
        {
            get; set;
        }

        public System.Windows.Size LiveResolution
        {
            get; set;
        }

        /// <summary>
        /// Both timers are DispatcherTimers, so their ticks run on the UI thread. m_TimerError
        /// fires one second after an error status is seen.
        /// </summary>
        public AllinOnePlayback()
        {
            m_BackupTimer = new System.Windows.Threading.DispatcherTimer();
            m_BackupTimer.Interval = TimeSpan.FromMilliseconds(1000);
            m_BackupTimer.Tick += m_BackupTimer_Tick;
            RecordResolution = new System.Windows.Size(1920,1080);
            LiveResolution = new System.Windows.Size(720, 480);

            m_PlayMode = PlayModes.Multi;

            this.InitializeComponent();

            m_DB = new AllinOnePlayBack.DB.DataBase();
            m_TimerError = new System.Windows.Threading.DispatcherTimer();
            m_TimerError.Interval = TimeSpan.FromSeconds(1);
            m_TimerError.Tick += m_TimerError_Tick;
        }

        #region BackupTimer

        /// <summary>
        /// Copies ax.get_BackupDataPercent(0) into Progress. Only an exact value of 100 ends the
        /// backup; any other value leaves the timer running.
        /// </summary>
        private void m_BackupTimer_Tick(object sender, EventArgs e)
        {
            m_AllinOnePlaybackUIData.BackupUIData.Progress = ax.get_BackupDataPercent(0);
            if(m_AllinOnePlaybackUIData.BackupUIData.Progress == 100)
            {
                Closebackup();
            }
        }
        #endregion BackupTimer

        /// <summary>
        /// Both the NVR-select button and the stop button are collapsed rather than hidden, so they
        /// give up their layout space when the list is off.
        /// </summary>
        private void UpdateIsShowDevieList()
        {
            this.button_selectnvr.Visibility = IsShowDevieList ? Visibility.Visible : Visibility.Collapsed;
            this.qimagebutton_stop.Visibility = IsShowDevieList ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Expects UserControl_Loaded to have run, because it reads the device list built there.
        /// The backup list is reset to the single entry "CH n" for the chosen channel.
        /// </summary>
        public bool SetSignalPlayback(int deviceid,  int channel) { 
            bool result = true;
            m_PlayMode = PlayModes.Singal;
            m_PlayChannel = channel;
            m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Clear();
            m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Add(new CQBackupChannelData(string.Format("CH {0}", m_PlayChannel), true));

            var temp = m_AllinOnePlaybackUIData.AllinOneDeviceList.Where(x => x.DeviceID == deviceid);

            // Only Sub items are searched, never the main item of a site. The first match opens
            // playback and ends the loop.
            foreach(var site in m_AllinOnePlaybackUIData.AllinOneDeviceList)
            {
                var found = site.Sub.Where(x => x.DeviceID == deviceid);
                if(found.Count() > 0)
                {
                    result = true;
                    m_CurrentIPDeviceItem = new IPDeviceItem(found.First());
                    Open();
                    break;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }


        /// <summary>
        /// The backup list is rebuilt as "CH 1" through "CH n", all checked. For example, channels
        /// = 4 gives four entries.
        /// </summary>
        public bool SetMultiPlayback(int deviceid, int channels)
        {
                bool result = true;
            m_PlayMode = PlayModes.Multi;
            m_PlayChannel = channels;
            m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Clear();
            for (int i = 0; i < m_PlayChannel; i++)
            {
                m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Add(new CQBackupChannelData(string.Format("CH {0}", i+1), true));
            }
            // The match is looked up among the main items from a fresh database read, and the key
            // that matches becomes the current device.
            var matches = GetDeviceList().Keys.Where(x => x.DeviceID == deviceid);
            if (matches.Count() > 0)
            {
                m_CurrentIPDeviceItem = matches.First();
                Open();
            }
            else
            {
                result = false;
            }

            return result;
        }
        
        /// <summary>
        /// Acts as a one-shot timer because it stops itself on its first tick. It closes playback
        /// and backup, then shows the message saved in m_ErrorMessgae.
        /// </summary>
        private void m_TimerError_Tick(object sender, EventArgs e)
        {
            m_TimerError.Stop();
            ax.get_CGIDownloadPBClose(0);
            Closebackup();
            if(!string .IsNullOrEmpty(m_ErrorMessgae))
            {
                System.Windows.MessageBox.Show(m_ErrorMessgae, "Warning");
            }
        }

        /// <summary>
        /// The null check makes the database setup run only on the first Loaded event, even if the
        /// control is unloaded and loaded again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_AllinOnePlaybackUIData == null)
            {
                var sortedDeviceList = new List<CQSortedIPDeviceItem>();
                m_AllinOnePlaybackUIData = new AllinOnePlaybackUIData();
                m_DB.Init(this.MySQLIP);

                List<IPDevice> deviceList;
                m_DB.GetAllDevice(out deviceList);
                // GroupBy never yields an empty group, so site.First() and RemoveAt(0) always have
                // a row to use.
                var devicesByIP = deviceList.GroupBy(p => p.IP )
                                        .Select(g => g);
                foreach (var site in devicesByIP)
                {
                    // The lowest channel row is dropped from the sorted list, and the rows left
                    // become Sub items of a main item made from the group's first row.
                    var sortedRows = site.OrderBy(x => x.Channel).ToList();
                    var mainDevice = new IPDeviceItem(site.First());
                    sortedRows.RemoveAt(0);
                    foreach (var sub in sortedRows)
                    {
                        mainDevice.Sub.Add(new IPDeviceItem(sub));
                    }
                    var sortedItem = new CQSortedIPDeviceItem();
                    sortedItem.Item = mainDevice;
                    sortedItem.Index = Ip2Decimal(mainDevice.IP);
                    sortedDeviceList.Add(sortedItem);
                    // Sorting by the numeric IP key orders sites as addresses rather than as text.
                    // Any host that fails to convert has key -1 and sorts first.
                    sortedDeviceList = sortedDeviceList.OrderBy(x => x.Index).ToList();
                }

                foreach(var item in sortedDeviceList)
                {
                    m_AllinOnePlaybackUIData.AllinOneDeviceList.Add(item.Item);
                }

                // Setting DataContext here binds the XAML to the freshly built data only after the
                // device list is filled.
                this.DataContext = m_AllinOnePlaybackUIData;

                UpdateIsShowDevieList();
            }
        }

        /// <summary>
        /// Queries the database again on every call instead of reusing AllinOneDeviceList. Each key
        /// is built from the lowest channel row of its IP, and its list holds the remaining rows in
        /// channel order.
        /// </summary>
        private Dictionary<IPDeviceItem, List<IPDeviceItem>> GetDeviceList()
        {
            Dictionary<IPDeviceItem, List<IPDeviceItem>> result = new Dictionary<IPDeviceItem, List<IPDeviceItem>>();

            List<IPDevice> deviceList;
            m_DB.GetAllDevice(out deviceList);
            var devicesByIP = deviceList.GroupBy(p => p.IP)
                                   .Select(g => g);

            foreach( var site in devicesByIP)
            {
                var sortedRows = site.OrderBy(x => x.Channel).ToList();
                IPDeviceItem mainDevice = null;
                for(int i = 0; i < sortedRows.Count; ++i)
                {
                    if( i == 0)
                    {
                        mainDevice = new IPDeviceItem(sortedRows[i]);
                        result.Add(mainDevice, new List<IPDeviceItem>());
                    }
                    else
                    {
                        result[mainDevice].Add(new IPDeviceItem(sortedRows[i]));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pairs a site's main item with its numeric IP so that UserControl_Loaded can order the
        /// sites.
        /// </summary>
        public class CQSortedIPDeviceItem{

            public IPDeviceItem Item
            {
                get; set;
            }

            public long Index
            {
                get; set;
            }
        }
        private long Ip2Decimal(string ip)
        {
            long result = -1;
            try
            {
                // not an IP address: resolve it as a host name
                IPAddress parseResult = null;
                if (!IPAddress.TryParse(ip, out parseResult))
                {
                    IPHostEntry hostEntry = System.Net.Dns.GetHostEntry(ip);
                    parseResult = hostEntry.AddressList[0];
                    ip = parseResult.ToString();
                }

                string[] octets = ip.Split('.');
                result = (long.Parse(octets[3]) +
                        long.Parse(octets[2]) * 256L +
                        long.Parse(octets[1]) * 256L * 256L +
                        long.Parse(octets[0]) * 256L * 256L * 256L);
            }
            catch (Exception ex)
            {
                // Failures are only traced, so a bad host name or address never stops the device
                // list from loading.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// The clicked row's DataContext supplies the device. Playing in Multi mode with Sub.Count
        /// channels counts only the extra rows of that site, not its main row.
        /// </summary>
        private void button_open_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                m_CurrentIPDeviceItem = btn.DataContext as IPDeviceItem;

                m_PlayMode = PlayModes.Multi;
                m_PlayChannel = m_CurrentIPDeviceItem.Sub.Count;
                Open();

            }

        }

        /// <summary>
        /// Every open starts by closing the previous session and then blocks the calling thread for
        /// one second before configuring again. It does nothing further when no device has been
        /// chosen yet.
        /// </summary>
        private void Open()
        {
            ax.get_CGIDownloadPBClose(0);
            System.Threading.Thread.Sleep(1000);
            if (m_CurrentIPDeviceItem != null)
            {
                this.ax.get_SetDownloadPBConfig(0, 0, 1, 0, 0);
                this.ax.get_SetDownloadPBConfig(0, 2, 8, 0, 0);
                // Only Singal mode sends the record resolution. The two modes pass different
                // second arguments to get_SetDownloadPBMode together with m_PlayChannel.
                if (m_PlayMode == PlayModes.Singal)
                {
                    ax.get_SetDownloadPBConfig(0, 1, (int)RecordResolution.Width, (int)RecordResolution.Height, 0);
                    ax.get_SetDownloadPBMode(0, 0, m_PlayChannel);
                }
                else
                {
                    ax.get_SetDownloadPBMode(0, 1, m_PlayChannel);
                }
                // The requested window always starts at SeekDateTime and ends one hour later, with
                // both ends formatted by GenTimestr.
                ax.get_CGIDownloadPBOpen(0, m_CurrentIPDeviceItem.Account, m_CurrentIPDeviceItem.Password,
                                    m_CurrentIPDeviceItem.IP, m_CurrentIPDeviceItem.Port, m_PlayChannel, 255, GenTimestr(m_AllinOnePlaybackUIData.SeekDateTime),
                                    GenTimestr(m_AllinOnePlaybackUIData.SeekDateTime.AddHours(1)), 1);
            }
        }

        /// <summary>
        /// Uses the invariant culture, so the '/' and ':' separators stay literal on every system
        /// locale, and HH gives a 24-hour clock.
        /// </summary>
        private string GenTimestr(DateTime datetime)
        {
            return datetime.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Each status string is checked against two separate chains, one for playback and one for
        /// backup, so one message can affect both.
        /// </summary>
        private void ax_OnPlaybackInfo(object sender, AxValteNex._IAMCCtrlEvents_OnPlaybackInfoEvent e)
        {
            if (e.info.Contains("Status=Playback success"))
            {
                m_AllinOnePlaybackUIData.CanUsePlaybackOperate = true;
                m_AllinOnePlaybackUIData.CanSeek = true;
                // The play/pause toggle is set through Dispatcher.BeginInvoke, while the two flags
                // above are set directly.
                this.Dispatcher.BeginInvoke(new Action(() => { this.qimagetogglebutton_playpause.IsChecked = true; }));
                
            }
            else if( e.info.Contains("Status=No record data"))
            {
                // The IsEnabled check keeps a message already waiting from being replaced while
                // the timer is still running.
                if( !m_TimerError.IsEnabled)
                {
                    m_ErrorMessgae = "No record data";
                    m_TimerError.Start();
                }
                m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
                m_AllinOnePlaybackUIData.CanSeek = true;
            }
            else if( e.info.Contains("Status=Playback fail"))
            {
                if( !m_TimerError.IsEnabled)
                {
                    m_ErrorMessgae = "Playback fail";
                    m_TimerError.Start();
                }

                m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
                m_AllinOnePlaybackUIData.CanSeek = false;
            }
            else
            {
                // Takes everything after "Time=" up to the end of the text. If DateTime.TryParse
                // rejects it under the current culture, PlayTime keeps its old value.
                string time = "Time=";
                int timeIndex = e.info.IndexOf(time);
                string timestr = e.info.Substring(timeIndex + time.Length, e.info.Length - (timeIndex + time.Length));

                DateTime tempTime;
                if( DateTime.TryParse(timestr, out tempTime))
                {
                    m_AllinOnePlaybackUIData.PlayTime = tempTime;
                }
            }

            // A backup success only starts progress polling. The backup failure branches set the
            // message and start the error timer without the IsEnabled check used above.
            if (e.info.Contains("Status=Backup success"))
            {
                this.m_BackupTimer.Start();
            }
            else if( e.info.Contains("Status=Backup No record data"))
            {
                m_ErrorMessgae = "Backup No record data";
                m_TimerError.Start();
            }
            else if( e.info.Contains("Status=Backup fail"))
            {
                m_ErrorMessgae = "Backup fail";
                m_TimerError.Start();
            }
        }

        #region skin

        /// <summary>
        /// Closing tears down playback and backup before raising OnClose. Any exception is traced
        /// and its stack trace is shown in a message box.
        /// </summary>
        private void qimagebutton_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ax.get_CGIDownloadPBClose(0);    
                m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
                m_AllinOnePlaybackUIData.CanSeek = false;
                Closebackup();
                if (InCloseDelegate != null)
                {
                    InCloseDelegate();
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine( ex.Message);
                System.Windows.MessageBox.Show( ex.StackTrace,"qimagebutton_close_Click");
            }

           
        }

        /// <summary>
        /// The five transport buttons each call get_CGIDownloadPBControl with their own second
        /// argument. The play/pause toggle reuses the play and pause values.
        /// </summary>
        private void qimagebutton_rewind_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBControl(0, 3, 0, 0);
        }

        private void qimagebutton_fast_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBControl(0, 2, 0, 0);
        }

        private void qimagebutton_slow_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBControl(0, 5, 0, 0);
        }

        private void qimagebutton_play_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBControl(0, 0, 0, 0);
        }

        private void qimagebutton_pause_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBControl(0, 1, 0, 0);
        }

        /// <summary>
        /// Clears the toggle and both flags before closing, so the controls show playback as
        /// stopped.
        /// </summary>
        private void qimagebutton_stop_Click(object sender, RoutedEventArgs e)
        {
            this.qimagetogglebutton_playpause.IsChecked = false;
            m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
            m_AllinOnePlaybackUIData.CanSeek = false;
            ax.get_CGIDownloadPBClose(0);
        }

        /// <summary>
        /// Reopens at the SeekDateTime currently bound, using the device and mode already chosen.
        /// </summary>
        private void button_setseek_Click(object sender, RoutedEventArgs e)
        {
            Open();
        }

        /// <summary>
        /// Marks right-button releases on the date picker as handled so they go no further.
        /// </summary>
        private void datetimeupdown_seekdatetime_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// While m_IsSetSkipKeyDowm is false, each press hooks track_PreviewKeyDown onto the
        /// template part PART_TextBox. If that part is missing, tb is null and the exception is
        /// only traced.
        /// </summary>
        private void datetimeupdown_seekdatetime_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!m_IsSetSkipKeyDowm)
            {
                try
                {
                    var tb = this.datetimeupdown_seekdatetime.Template.FindName("PART_TextBox", this.datetimeupdown_seekdatetime) as TextBox;
                    tb.PreviewKeyDown += track_PreviewKeyDown;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("PlayBack " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Swallows every key press in the date text box, so the seek time cannot be typed in.
        /// </summary>
        void track_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The dialog shares this control's data object. Playback only changes when the dialog
        /// returns true and an item is selected.
        /// </summary>
        private void button_selectnvr_Click(object sender, RoutedEventArgs e)
        {
            AllinOnePlayBack.UI.Window_DeviceList window = new AllinOnePlayBack.UI.Window_DeviceList();
            window.DataContext = m_AllinOnePlaybackUIData;
            bool? result = window.ShowDialog();
            if(result != null && result.Value && window.listbox_devicelist.SelectedItem != null)
            {
                m_CurrentIPDeviceItem = window.listbox_devicelist.SelectedItem as IPDeviceItem;

                m_PlayMode = PlayModes.Multi;
                m_PlayChannel = m_CurrentIPDeviceItem.Sub.Count;
                Open();
            }
        }

        /// <summary>
        /// A null IsChecked counts as unchecked and sends the same call as the pause button.
        /// </summary>
        private void qimagetogglebutton_playpause_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked != null && toggle.IsChecked.Value)
                {
                    ax.get_CGIDownloadPBControl(0, 0, 0, 0);
                }
                else
                {
                    ax.get_CGIDownloadPBControl(0, 1, 0, 0);
                }
            }
        }

        /// <summary>
        /// Playback is closed and winformhost is hidden before the backup window opens, and only
        /// the close handlers of the backup window make it visible again.
        /// </summary>
        private void qimagebutton_backup_Click(object sender, RoutedEventArgs e)
        {
            ax.get_CGIDownloadPBClose(0);

            m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
            Closebackup();
            this.winformhost.Visibility = System.Windows.Visibility.Hidden;

            // Sets the default range to ten minutes centred on the last reported PlayTime. For
            // example, 10:30:00 gives 10:25:00 to 10:35:00.
            m_AllinOnePlaybackUIData.BackupUIData.Begin = m_AllinOnePlaybackUIData.PlayTime.AddMinutes(-5);
            m_AllinOnePlaybackUIData.BackupUIData.End = m_AllinOnePlaybackUIData.PlayTime.AddMinutes(5);
            this.childwindow_backup.Show();
        }

#endregion skin

#region backup
        /// <summary>
        /// Save changes only when the dialog is confirmed, so cancelling keeps the earlier path.
        /// </summary>
        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "MelbeTra Video (.avc)|*.avc";
            bool? result = dlg.ShowDialog();
            if (result != null && result.Value)
            {
                m_AllinOnePlaybackUIData.BackupUIData.Save = dlg.FileName;
            }
        }

        /// <summary>
        /// Starts a backup for the current device, using the checked channels and the chosen range
        /// and file.
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            int backupChannel = 0;
            for (int i = 0; i < m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Count; ++i)
            {
                if (m_AllinOnePlaybackUIData.BackupUIData.BackupChannels[i].IsBackup)
                {
                    // Each checked channel with number n adds 2^(n-1), so the channels form a bit
                    // mask. For example, CH 1 and CH 3 checked gives 1 + 4 = 5. With nothing
                    // checked the mask stays 0 and the check below starts no backup.
                    int channelBit = (int)Math.Pow(2, m_PlayMode == PlayModes.Singal ? m_PlayChannel - 1 : i);
                    backupChannel += channelBit;
                }
            }

            // A backup starts only with at least one channel checked and a save path chosen;
            // otherwise the click does nothing.
            if (backupChannel > 0 && !string.IsNullOrEmpty( m_AllinOnePlaybackUIData.BackupUIData.Save))
            {
                m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
                Closebackup();
                // FileInfo splits the chosen path, and the directory is passed with a trailing
                // backslash separately from the file name.
                System.IO.FileInfo finfo = new System.IO.FileInfo(m_AllinOnePlaybackUIData.BackupUIData.Save);
                this.ax.get_SetFilePathName(0, 3, finfo.DirectoryName + "\\", finfo.Name);
                ax.get_SetDownloadPBConfig(0, 1, 2952, 1944, 0);
                ax.get_BackupDataOpen(0, m_CurrentIPDeviceItem.Account, m_CurrentIPDeviceItem.Password,
                                   m_CurrentIPDeviceItem.IP, m_CurrentIPDeviceItem.Port, backupChannel, 255, GenTimestr(m_AllinOnePlaybackUIData.BackupUIData.Begin),
                                   GenTimestr(m_AllinOnePlaybackUIData.BackupUIData.End), 0);


                // While the backup runs, the child window's close button stays collapsed until
                // Closebackup restores it.
                m_AllinOnePlaybackUIData.BackupUIData.IsBackuping = true;
                this.childwindow_backup.CloseButtonVisibility = System.Windows.Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Stops the backup but leaves the backup window open, so the user can adjust it and start
        /// again.
        /// </summary>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Closebackup();
            this.childwindow_backup.CloseButtonVisibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Shared teardown for every backup exit path. It stops polling, calls
        /// ax.get_BackupDataClose(0), clears IsBackuping and shows the close button again.
        /// </summary>
        private void Closebackup()
        {
            m_BackupTimer.Stop();
            this.ax.get_BackupDataClose(0);
            m_AllinOnePlaybackUIData.BackupUIData.IsBackuping = false;
            this.childwindow_backup.CloseButtonVisibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Resets Progress after the teardown so the next backup window opens at zero.
        /// </summary>
        private void childwindow_backup_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Closebackup();
            m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
            this.winformhost.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Also disables playback controls, because playback was closed when the backup window
        /// opened and must be opened again.
        /// </summary>
        private void childwindow_backup_Closed(object sender, EventArgs e)
        {
            Closebackup();
            m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
            this.winformhost.Visibility = System.Windows.Visibility.Visible;
            m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
            m_AllinOnePlaybackUIData.CanSeek = false;
        }
#endregion backup


    }
}
