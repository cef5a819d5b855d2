/*
 * Builds a list of recording devices from the database when the control first loads. It then lets
 * the user play back one device's recordings and export a time range of them, driving both through
 * calls on ax. A device can be chosen by an Open button in the list, by the device-list dialog, or
 * by SetSignalPlayback and SetMultiPlayback; each sets m_CurrentIPDeviceItem, m_PlayMode and
 * m_PlayChannel and, once a device is found, calls Open. Status strings arriving in
 * ax_OnPlaybackInfo update the bound AllinOnePlaybackUIData flags and play time, and failures are
 * reported one second later by m_TimerError. An export runs under m_BackupID: button_ok_Click
 * starts it, m_BackupTimer polls it every second, and Closebackup ends it.
 */
using AllinOnePlayBack.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Threading;
using AxValteNex;
using System.Windows.Threading;

namespace AllinOnePlayBack.UI
{
    using AllinOnePlayBack.UIData;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// AllinOnePlayback.xaml 的互動邏輯
    /// </summary>
    public partial class AllinOnePlayback : UserControl
    {
        /// <summary>
        /// True until the play/pause toggle first opens playback. The close and backup buttons set
        /// it back to true, so the next press of play goes through Open instead of sending the
        /// resume code.
        /// </summary>
        private bool m_IsFirstOpen = true;
        /// <summary>
        /// Every export call passes this as its first argument, while playback calls pass 0. This
        /// keeps Closebackup, the percentage poll and button_ok_Click all addressing the same
        /// export session.
        /// </summary>
        private int m_BackupID = 3;

        #region Dependency Properties

        /// <summary>
        /// Identifies the IsShowDevieList dependency property.
        /// </summary>
        public static readonly DependencyProperty IsShowDevieListProperty =
            DependencyProperty.Register("IsShowDevieList", typeof(bool), typeof(AllinOnePlayback), new PropertyMetadata(false, new PropertyChangedCallback(IsShowDevieListPropertyChange)));

        /// <summary>
        /// Raised last in qimagebutton_close_Click, after playback and any export have been closed.
        /// It is null-checked there, so subscribing is optional.
        /// </summary>
        public event CloseDelegate OnClose;

        public delegate void CloseDelegate();

        /// <summary>
        /// Defaults to false through the property metadata. Every change runs
        /// IsShowDevieListPropertyChange, so visibility follows the value whether it is set from
        /// code, XAML or a binding.
        /// </summary>
        public bool IsShowDevieList
        {
            get { return (bool)GetValue(IsShowDevieListProperty); }

            set { SetValue(IsShowDevieListProperty, value); }
        }
        /// <summary>
        /// The cast guards against an owner of another type. For a playback control, the new value
        /// is applied to the two buttons straight away.
        /// </summary>
        private static void IsShowDevieListPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            AllinOnePlayback playback = obj as AllinOnePlayback;
            if (playback!= null)
            {
                playback.UpdateIsShowDevieList();               
            }
        }
        #endregion

        /// <summary>
        /// Handed to m_DB.Init during the first Loaded, so it must be assigned before the control
        /// is shown.
        /// </summary>
        public string MySQLIP { get; set; }


        /// <summary>
        /// Singal is selected only by SetSignalPlayback; the list button, the device dialog and
        /// SetMultiPlayback all select Multi, and the constructor starts in Multi.
        /// </summary>
        enum PlayModes
        { 
            Singal,
            Multi,
        }

        /// <summary>
        /// Both playback configuration calls in Open send this size, with width and height
        /// truncated to int. The constructor sets it to 1920 by 1080.
        /// </summary>
        public Size RecordResolution { get; set; }

        public Size LiveResolution { get; set; }

        /// <summary>
        /// Both timers are created here but only started by status handling. Neither ticks before
        /// playback or an export reports back.
        /// </summary>
        public AllinOnePlayback()
        {
            m_BackupTimer = new DispatcherTimer();
            m_BackupTimer.Interval = TimeSpan.FromMilliseconds(1000);
            m_BackupTimer.Tick += new EventHandler(m_BackupTimer_Tick);

            RecordResolution = new Size(1920, 1080);
            LiveResolution = new Size(720, 480);
            m_PlayMode = PlayModes.Multi;

            InitializeComponent();
            m_TimerError = new DispatcherTimer();
            m_TimerError.Interval = TimeSpan.FromSeconds(1);
            m_TimerError.Tick += new EventHandler(m_TimerError_Tick);
        }

        /// <summary>
        /// Runs once a second while an export is in progress. It copies the reported percentage
        /// into the bound Progress; a reading of 97 leaves the export running, while exactly 100
        /// calls Closebackup, which stops this timer and resets Progress to 0.
        /// </summary>
        void m_BackupTimer_Tick(object sender, EventArgs e)
        {
            m_AllinOnePlaybackUIData.BackupUIData.Progress = ax.get_BackupDataPercent(m_BackupID);

            if (m_AllinOnePlaybackUIData.BackupUIData.Progress == 100)
            {
                Closebackup();
            }
        }

        /// <summary>
        /// A false value collapses both buttons, so they take no layout space at all.
        /// </summary>
        private void UpdateIsShowDevieList()
        {
            button_selectnvr.Visibility = IsShowDevieList ? Visibility.Visible : Visibility.Collapsed;
            qimagebutton_stop.Visibility = IsShowDevieList ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Created from SQLiteDB on the first Loaded. GetDeviceList reads it too, so
        /// SetMultiPlayback needs Loaded to have run first.
        /// </summary>
        private DataBase m_DB;
        /// <summary>
        /// Null until the first Loaded, which uses that null as its run-once guard. Once built, it
        /// is also the control's DataContext, so every flag written here reaches the bindings.
        /// </summary>
        private AllinOnePlayBack.UIData.AllinOnePlaybackUIData m_AllinOnePlaybackUIData;
        /// <summary>
        /// Supplies the account, password, address and port for both Open and button_ok_Click.
        /// </summary>
        private AllinOnePlayBack.Define.IPDeviceItem m_CurrentIPDeviceItem;

        /// <summary>
        /// Used as a one-shot timer: its tick handler stops it first, so each Start gives exactly
        /// one report.
        /// </summary>
        private DispatcherTimer m_TimerError;
        /// <summary>
        /// Text shown by m_TimerError_Tick. Each failure status overwrites it.
        /// </summary>
        private String m_ErrorMessgae;
        private bool m_IsShowDeviceList;
        /// <summary>
        /// Holds a channel number in single mode and a channel count in multi mode.
        /// </summary>
        private int m_PlayChannel;
        private PlayModes m_PlayMode;
        private DispatcherTimer m_BackupTimer;

        #region For AllinOnePlaybackController
        /// <summary>
        /// Resets the export list to a single checked entry, "CH n", for the requested channel.
        /// Only the Sub lists of AllinOneDeviceList are searched; the first match is wrapped in a
        /// new IPDeviceItem and opened. The result is true after a match and false once a group has
        /// been checked without one. With an empty device list the loop never runs, and true is
        /// returned with nothing opened.
        /// </summary>
        public bool SetSignalPlayback(int deviceid, int channel)
        {
            bool res = true;
                m_PlayMode = PlayModes.Singal;
                m_PlayChannel = channel;
                m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Clear();
                m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Add(new Define.CQBackupChannelData(string.Format("CH {0}", m_PlayChannel), true));

                var list = m_AllinOnePlaybackUIData.AllinOneDeviceList.Where(x => x.DeviceID == deviceid);

                foreach (var one in m_AllinOnePlaybackUIData.AllinOneDeviceList)
                {
                    var matches = one.Sub.Where(x => x.DeviceID == deviceid);
                    if (matches.Count() > 0)
                    {                        
                        res = true;
                        m_CurrentIPDeviceItem = new Define.IPDeviceItem(matches.First());
			            Open();
                        break;
                    }
                    else
                    {
                        res = false;
                    }
                }
            return res;
        }
        /// <summary>
        /// Builds one checked export entry per channel, so channels = 4 gives CH 1 to CH 4, and 0
        /// leaves the list empty. The database is read again through GetDeviceList, and only the
        /// group heads (the keys) are matched. Returns false without opening anything when no head
        /// has the id.
        /// </summary>
        public bool SetMultiPlayback(int deviceid, int channels)
        {
            bool res = true;
                m_PlayMode = PlayModes.Multi;
                m_PlayChannel = channels;
                m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Clear();
                for (int i = 0; i < m_PlayChannel; i++)
                {
                    m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Add(new Define.CQBackupChannelData(string.Format("CH {0}", i+1), true));
                }

                var matches = GetDeviceList().Keys.Where(x => x.DeviceID == deviceid);
                if (matches.Count() > 0)
                {
                    m_CurrentIPDeviceItem = matches.First();
                    Open();
                }
                else
                {
                    res = false;
                }
            return res;
        }
        #endregion

        /// <summary>
        /// Stopping first keeps this to one run per Start. Playback session 0 and any export are
        /// closed before the warning appears; the MessageBox is modal and runs on the UI thread.
        /// </summary>
        void m_TimerError_Tick(object sender, EventArgs e)
        {
            m_TimerError.Stop();

            ax.get_CGIDownloadPBClose(0);
            Closebackup();

            if (!string.IsNullOrEmpty(m_ErrorMessgae))
            {
                MessageBox.Show(m_ErrorMessgae, "Warning");
            }
        }

        /// <summary>
        /// Path passed to the DataBase constructor on the first Loaded.
        /// </summary>
        public string SQLiteDB
        {
            get;
            set;
        }

        private bool m_IsSetSkipKeyDowm = false;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(m_AllinOnePlaybackUIData == null)
            {
                m_DB = new DataBase(SQLiteDB);
                List<CQSortedIPDeviceItem> SortedNVRList = new List<CQSortedIPDeviceItem>();

                m_AllinOnePlaybackUIData = new UIData.AllinOnePlaybackUIData();
                m_DB.Init(this.MySQLIP);

                List<Define.IPDevice> deviceList;
                m_DB.GetAllDevice(out deviceList);

                var devicesByIP = from p in deviceList
                            group p by p.IP into g
                            select g;

                foreach (var item in devicesByIP)
                {
                    // Ordering by channel decides which device becomes the group head.
                    var devs = item.OrderBy(x => x.Channel).ToList();

                    Define.IPDeviceItem ipitem = new Define.IPDeviceItem(devs[0]);
                    // The head is removed so that it is not added to its own Sub list.
                    devs.RemoveAt(0);
                    foreach (var dev in devs)
                    {
                        ipitem.Sub.Add(new Define.IPDeviceItem(dev));
                    }

                    CQSortedIPDeviceItem sortedItem = new CQSortedIPDeviceItem();
                    sortedItem.Item = ipitem;
                    sortedItem.Index = Ip2Decimal(ipitem.IP);

                    SortedNVRList.Add(sortedItem);

                    // The list is re-sorted after each add, so it is ascending by Index once the
                    // loop ends. OrderBy is stable, so groups with equal Index keep the order in
                    // which they were grouped.
                    SortedNVRList = SortedNVRList.OrderBy(x => x.Index).ToList();
                }

                foreach (var item in SortedNVRList)
                {
                    m_AllinOnePlaybackUIData.AllinOneDeviceList.Add(item.Item);
                }
                               

                this.DataContext = m_AllinOnePlaybackUIData;
                // Applies the current IsShowDevieList value now that the data is in place.
                UpdateIsShowDevieList();
            }
        }

        /// <summary>
        /// Unlike Loaded, this groups by IP and Port, so one IP with two ports gives two keys. It
        /// reads the database and creates new items on every call.
        /// </summary>
        private Dictionary<Define.IPDeviceItem, List<Define.IPDeviceItem>> GetDeviceList()
        {
            Dictionary<Define.IPDeviceItem, List<Define.IPDeviceItem>> deviceitems = new Dictionary<Define.IPDeviceItem, List<Define.IPDeviceItem>>();

            List<Define.IPDevice> deviceList;
            m_DB.GetAllDevice(out deviceList);

            var devicesByAddress = from p in deviceList
                    group p by new { p.IP, p.Port } into g
                    select g;

            foreach (var item in devicesByAddress)
            {
                var devs = item.OrderBy(x => x.Channel).ToList();

                Define.IPDeviceItem ipitem = null;
                for (int i = 0; i < devs.Count; i++)
                {
                    // The first device of each group, which is the lowest channel, becomes a key
                    // with an empty list; the later devices are appended to that key's list.
                    if (i == 0)
                    {
                        ipitem = new Define.IPDeviceItem(devs[i]);
                        deviceitems.Add(ipitem, new List<Define.IPDeviceItem>());
                    }
                    else
                    {
                        deviceitems[ipitem].Add(new Define.IPDeviceItem(devs[i]));
                    }
                }
            }

            return deviceitems;
        }

        /// <summary>
        /// Pairs a device group with its numeric address, used only as the sort key in Loaded.
        /// </summary>
        public class CQSortedIPDeviceItem
        {
            public Define.IPDeviceItem Item { get; set; }

            public long Index { get; set; }

        }

        private long Ip2Decimal(string ip)
        {
            long lIP = -1;
            try
            {
                IPAddress address;

                //Check to see if it is a valid IP address, or a costume name
                if (!IPAddress.TryParse(ip, out address))
                {
                    //if it is not valid, try resolving the address

                    //Get all the information about the IP Address from its hostname or DNS name

                    IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(ip);
                    //Select the first address in the list since there could also be several domains that are the same ip e.g., www.microsoft.com and microsoft.com
                    address = ipEntry.AddressList[0];

                    //Format the IP address back into a "true" ip address string value
                    ip = address.ToString();
                }
                string[] ipArray = ip.Split('.');
                lIP = long.Parse(ipArray[3]) + 256 * (long.Parse(ipArray[2]) + 256 * (long.Parse(ipArray[1]) + 256 * long.Parse(ipArray[0])));
            }
            catch (Exception innerException)
            {
                System.Diagnostics.Trace.WriteLine(innerException.Message);
            }
            return lIP;
        }
        
        /// <summary>
        /// The button's DataContext is the device group it shows. m_PlayChannel becomes the number
        /// of Sub items, not counting the head. Unlike the device dialog, this path leaves the
        /// export channel list as it was.
        /// </summary>
        private void button_open_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                m_CurrentIPDeviceItem = btn.DataContext as AllinOnePlayBack.Define.IPDeviceItem;
                m_PlayMode = PlayModes.Multi;
                m_PlayChannel = m_CurrentIPDeviceItem.Sub.Count;
                Open();
            }
        }

        /// <summary>
        /// Always closes session 0 first, then sleeps one second on the calling thread, which is
        /// the UI thread for every button handler, before configuring and opening again. With no
        /// device selected, only the close takes effect. The requested window starts at
        /// SeekDateTime and lasts one hour, so a seek time of 23:30:00 ends at 00:30:00 on the next
        /// day.
        /// </summary>
        private void Open()
        {
            winformhost.Visibility = Visibility.Visible;
            ax.get_CGIDownloadPBClose(0);
            Thread.Sleep(1000);
            if (m_CurrentIPDeviceItem != null)
            {
                ax.get_SetDownloadPBConfig(0, 0, (int)RecordResolution.Width, (int)RecordResolution.Height, 0);
                ax.get_SetDownloadPBConfig(0, 1, (int)RecordResolution.Width, (int)RecordResolution.Height, 0);
                ax.get_SetDownloadPBConfig(0, 2, 8, 0, 0);

                // Multi mode passes 1 with the channel count; single mode passes 0 with the
                // channel number (the numbers of 033's NVR and channel modes).
                if (m_PlayMode == PlayModes.Multi)
                {
                    ax.get_SetDownloadPBMode(0, 1, m_PlayChannel);
                }
                else
                {
                    ax.get_SetDownloadPBMode(0, 0, m_PlayChannel);
                }

                ax.get_CGIDownloadPBOpen(0, m_CurrentIPDeviceItem.Account, m_CurrentIPDeviceItem.Password,
                    m_CurrentIPDeviceItem.IP, m_CurrentIPDeviceItem.Port, m_PlayChannel, 255,
                    GenTimestr(m_AllinOnePlaybackUIData.SeekDateTime),
                    GenTimestr(m_AllinOnePlaybackUIData.SeekDateTime.AddHours(1)),
                    1);
            }
        }

        /// <summary>
        /// Invariant culture keeps the "/" and ":" in the pattern literal. Under the current
        /// culture they would become that culture's date and time separators. HH gives the hour on
        /// a 24-hour clock.
        /// </summary>
        private string GenTimestr(DateTime datetime)
        {
            return datetime.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Two independent checks run on every message: first the playback statuses or a play time,
        /// then the export statuses. Any message that is not one of the three playback statuses,
        /// export statuses included, falls through to the time parsing.
        /// </summary>
        private void ax_OnPlaybackInfo(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e)
        {
            if (e.info.Contains("Status=Playback success"))
            {
                m_AllinOnePlaybackUIData.OpenPlay = m_AllinOnePlaybackUIData.CanUsePlaybackOperate = true;
                m_AllinOnePlaybackUIData.CanSeek = true;

                // The event can arrive off the UI thread, so the toggle is updated through the
                // Dispatcher.
                this.Dispatcher.BeginInvoke((Action)(() => { 
                    qimagetogglebutton_playpause.IsChecked = true;
                }));
            }
            else if (e.info.Contains("Status=No record data"))
            {
                // The timer is started only if it is not already running, so a burst of failures
                // gives one warning. No record data leaves seeking enabled so that another time
                // can be chosen.
                if (!m_TimerError.IsEnabled)
                {
                    m_ErrorMessgae = "No record data";
                    m_TimerError.Start();
                }

                m_AllinOnePlaybackUIData.OpenPlay = m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
                m_AllinOnePlaybackUIData.CanSeek = true;
            }
            else if (e.info.Contains("Status=Playback fail"))
            {
                // Unlike no-record, a playback failure also disables seeking.
                if (!m_TimerError.IsEnabled)
                {
                    m_ErrorMessgae = "Playback fail";
                    m_TimerError.Start();
                }

                m_AllinOnePlaybackUIData.OpenPlay = m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
                m_AllinOnePlaybackUIData.CanSeek = false;
            }
            else
            {
                // If "Time=" is missing, nIdx is -1 and the substring starts at index 4. TryParse
                // then decides whether PlayTime changes; on failure the old value stays.
                var strTag = "Time=";
                int nIdx = e.info.IndexOf(strTag);

                string strTime = e.info.Substring(nIdx + strTag.Length, e.info.Length - (nIdx + strTag.Length));
                DateTime newPlaytime;

                if (DateTime.TryParse(strTime, out newPlaytime))         // "2010/06/25 10:37:49"
                {
                    m_AllinOnePlaybackUIData.PlayTime = newPlaytime;
                }
            }
            // Only a successful export starts the percentage polling.
            if (e.info.Contains("Status=Backup success"))
            {
                m_AllinOnePlaybackUIData.BackupUIData.IsCanBackupStop = true;
                m_BackupTimer.Start();
            }
            else if (e.info.Contains("Status=Backup No record data"))
            {
                // Export failures skip the IsEnabled check, so their message replaces any pending
                // playback message. Stop is enabled again so the user can clear the export.
                m_ErrorMessgae = "Backup No record data";
                m_TimerError.Start();
                m_AllinOnePlaybackUIData.BackupUIData.IsCanBackupStop = true;
            }
            else if (e.info.Contains("Status=Backup fail"))
            {
                m_ErrorMessgae = "Backup fail";
                m_TimerError.Start();
                m_AllinOnePlaybackUIData.BackupUIData.IsCanBackupStop = true;
            }            
        }

        /// <summary>
        /// Order matters: playback is closed, the bound flags are cleared and any export is closed
        /// before OnClose is raised, so a subscriber sees the control already idle. Any exception
        /// is traced, and its stack trace is shown.
        /// </summary>
        private void qimagebutton_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 1");
                m_IsFirstOpen = true;

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 2");
                ax.get_CGIDownloadPBClose(0);

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 3");
                m_AllinOnePlaybackUIData.OpenPlay = m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 4");
                m_AllinOnePlaybackUIData.CanSeek = false;

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 5");
                Closebackup();

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 6");
                if (OnClose != null)
                {
                    System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 7");
                    OnClose();
                    System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 8");
                }

                System.Diagnostics.Trace.WriteLine("qimagebutton_close_Click 9");
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                MessageBox.Show(ex.StackTrace, "qimagebutton_close_Click");
            }
        }
        #region Playbkac Control
        /// <summary>
        /// The rewind, fast and slow buttons differ only in the second argument: 3, 2 and 5. The
        /// play/pause toggle uses 0 and 1.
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
        
        /// <summary>
        /// m_IsFirstOpen is not reset here. Pressing play again therefore sends the resume code
        /// instead of reopening through Open.
        /// </summary>
        private void qimagebutton_stop_Click(object sender, RoutedEventArgs e)
        {
            qimagetogglebutton_playpause.IsChecked = false;

            m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
            m_AllinOnePlaybackUIData.CanSeek = false;
            ax.get_CGIDownloadPBClose(0);
        }
        #endregion

        /// <summary>
        /// Reopens from the currently chosen SeekDateTime, including the close and the one-second
        /// wait in Open.
        /// </summary>
        private void button_setseek_Click(object sender, RoutedEventArgs e)
        {
            Open();
        }       

        /// <summary>
        /// Marking the right-button release handled keeps it from reaching the date control.
        /// </summary>
        private void datetimeupdown_seekdatetime_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Hooks the template's PART_TextBox so typed keys are swallowed and the seek time can only
        /// be changed with the mouse. If the part is not found, the exception is caught and traced.
        /// </summary>
        private void datetimeupdown_seekdatetime_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!m_IsSetSkipKeyDowm)
            {
                try
                {
                    var track = this.datetimeupdown_seekdatetime.Template.FindName("PART_TextBox", this.datetimeupdown_seekdatetime) as TextBox;
                    track.PreviewKeyDown += new KeyEventHandler(track_PreviewKeyDown);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("PlayBack " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Swallows every key press in the date text box.
        /// </summary>
        void track_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The dialog shares this control's data, so its list shows the same device groups. Only an
        /// OK result with a selection changes anything. The export list is rebuilt with one entry
        /// per Sub item before the device is opened.
        /// </summary>
        private void button_selectnvr_Click(object sender, RoutedEventArgs e)
        {
            Window_DeviceList window = new Window_DeviceList();
            window.DataContext = m_AllinOnePlaybackUIData;
            bool? result = window.ShowDialog();

            if (result == true)
            {
                if (window.listbox_devicelist.SelectedItem != null)
                {
                    m_CurrentIPDeviceItem = window.listbox_devicelist.SelectedItem as AllinOnePlayBack.Define.IPDeviceItem;
                    m_PlayMode = PlayModes.Multi;
                    m_PlayChannel = m_CurrentIPDeviceItem.Sub.Count;
                    m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Clear();
                    for (int i = 0; i < m_PlayChannel; i++)
                    {
                        m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Add(new Define.CQBackupChannelData(string.Format("CH {0}", (i+1)), true));
                    }
                    Open();
                }
            }
        }

        /// <summary>
        /// Checking the toggle opens playback on the first press and sends code 0 after that;
        /// unchecking it sends code 1.
        /// </summary>
        private void qimagetogglebutton_playpause_Click(object sender, RoutedEventArgs e)
        {
            QEagleEyesPlaybackCommon.UI.QImageToogleButton btn = sender as QEagleEyesPlaybackCommon.UI.QImageToogleButton;
            if (btn != null)
            {
                if (btn.IsChecked == true)
                {
                    if (m_IsFirstOpen)
                    {
                        m_IsFirstOpen = false;
                        winformhost.Visibility = Visibility.Visible;
                        Open();
                    }
                    else
                    {
                        ax.get_CGIDownloadPBControl(0, 0, 0, 0);
                    }
                }
                else
                {
                    ax.get_CGIDownloadPBControl(0, 1, 0, 0);
                }
            }
        }        

        /// <summary>
        /// Playback is closed and the video host is hidden while the export window is open. The
        /// range is set to five minutes on either side of PlayTime, so 10:37:49 gives 10:32:49 to
        /// 10:42:49. While an export is running, the range is left unchanged.
        /// </summary>
        private void qimagebutton_backup_Click(object sender, RoutedEventArgs e)
        {
            m_IsFirstOpen = true;
            ax.get_CGIDownloadPBClose(0);
            m_AllinOnePlaybackUIData.CanUsePlaybackOperate = false;
            m_AllinOnePlaybackUIData.OpenPlay = true;
            m_AllinOnePlaybackUIData.IsPlaying = false;
            winformhost.Visibility = Visibility.Collapsed;

            if (!m_AllinOnePlaybackUIData.BackupUIData.IsBackuping)
            {
                m_AllinOnePlaybackUIData.BackupUIData.Begin = m_AllinOnePlaybackUIData.PlayTime.AddMinutes(-5);
                m_AllinOnePlaybackUIData.BackupUIData.End = m_AllinOnePlaybackUIData.PlayTime.AddMinutes(5);
            }
            childwindow_backup.Show();
        }

        /// <summary>
        /// The path changes only when the dialog is confirmed; cancelling keeps the previous one.
        /// </summary>
        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "MelbeTra Video (.avc)|*.avc";            

            if (dialog.ShowDialog() == true)
            {
                m_AllinOnePlaybackUIData.BackupUIData.Save = dialog.FileName;                
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // In single mode the mask is always 1 and the checkboxes are ignored; the channel
            // itself goes through m_PlayChannel. In multi mode the checked channels' mask is sent.
            byte channelMask = 0;
            // Bit i stands for export entry i. With entries one and three checked (i = 0 and 2),
            // the mask is 1 + 4 = 5. Nothing starts unless the mask is non-zero and a save path is
            // set.
            if (m_PlayMode == PlayModes.Singal)
            {
                channelMask = 1;
            }
            else if (m_PlayMode == PlayModes.Multi)
            {
                for (int i = 0; i < m_AllinOnePlaybackUIData.BackupUIData.BackupChannels.Count; i++)
                {
                    if (m_AllinOnePlaybackUIData.BackupUIData.BackupChannels[i].IsBackup)
                    {
                        int channelBit = (int)Math.Pow(2, i);
                        channelMask += (byte)channelBit;
                    }
                }
            }

            if (channelMask > 0 && string.IsNullOrEmpty(m_AllinOnePlaybackUIData.BackupUIData.Save) == false)
            {
                m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
                // Any previous export session is closed and its state reset before the new one
                // opens.
                Closebackup();

                FileInfo fi = new FileInfo(m_AllinOnePlaybackUIData.BackupUIData.Save);
                // Directory and file name are passed separately, and the directory gets a trailing
                // backslash.
                ax.get_SetFilePathName(m_BackupID, 3, fi.DirectoryName + @"\", fi.Name);

                ax.get_SetDownloadPBConfig(m_BackupID, 0, 2952, 1944, 0);
                ax.get_SetDownloadPBConfig(m_BackupID, 1, 2952, 1944, 0);
                ax.get_SetDownloadPBConfig(m_BackupID, 2, 8, 0, 0);

                if (m_PlayMode == PlayModes.Multi)
                {
                    ax.get_SetDownloadPBMode(m_BackupID, 1, m_PlayChannel);
                }
                else
                {
                    ax.get_SetDownloadPBMode(m_BackupID, 0, m_PlayChannel);
                }

                // Multi mode sends the mask built above, while single mode sends m_PlayChannel.
                // The time range comes from the Begin and End fields bound to the export window.
                ax.get_BackupDataOpen(m_BackupID, m_CurrentIPDeviceItem.Account, m_CurrentIPDeviceItem.Password,
                            m_CurrentIPDeviceItem.IP, m_CurrentIPDeviceItem.Port, m_PlayMode == PlayModes.Multi ? channelMask : m_PlayChannel, 255,
                            GenTimestr(m_AllinOnePlaybackUIData.BackupUIData.Begin),
                            GenTimestr(m_AllinOnePlaybackUIData.BackupUIData.End),
                            0);

                // Stop stays disabled until an export status arrives, which sets IsCanBackupStop
                // again.
                m_AllinOnePlaybackUIData.BackupUIData.IsBackuping = true;
                m_AllinOnePlaybackUIData.BackupUIData.IsCanBackupStop = false;
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Closebackup();
        }
        
        /// <summary>
        /// Called from many places whether or not an export is running. It stops the polling,
        /// closes session m_BackupID and resets the three bound export fields.
        /// </summary>
        private void Closebackup()
        {
            m_BackupTimer.Stop();
            ax.get_BackupDataClose(m_BackupID);
            m_AllinOnePlaybackUIData.BackupUIData.IsBackuping = false;
            m_AllinOnePlaybackUIData.BackupUIData.IsCanBackupStop = false;
            m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
        }

        /// <summary>
        /// After clearing the export, the video host hidden by the backup button is shown again.
        /// </summary>
        private void childwindow_backup_CloseButtonClicked(object sender, RoutedEventArgs e)
        {
            Closebackup();
            m_AllinOnePlaybackUIData.BackupUIData.Progress = 0;
            winformhost.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Whichever way the export window closes, seeking stays disabled until playback reports
        /// again.
        /// </summary>
        private void childwindow_backup_Closed(object sender, EventArgs e)
        {
            m_AllinOnePlaybackUIData.CanSeek = false;
        }
    }
}
