using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using EventMonitorCommon.DB;
using EventMonitorCommon.Define;
using LayoutSetupWindow;
using VMS.CustomMessageBox.WPFControls;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;

namespace VMS
{
    /// <summary>
    /// The event tab: the event log read through 029's event database, the newest first, new events added as they come
    /// (with the event sound and, for the chosen types, the event tip, as the Plus settings say); a click shows an
    /// event's picture, a drag onto the playback area (the middle) plays its recording through 060's QuickPlay.
    /// </summary>
    public partial class MainWindow
    {
        private const int MaxEvents = 100;
        private EventMonitorCommon.DB.DataBase m_EventDB;
        private Dictionary<int, DB_Trigger_Type> m_EventTypes;
        private readonly ObservableCollection<EventData> m_Events = new ObservableCollection<EventData>();
        private long m_LastEventRowid;
        private DispatcherTimer m_EventTimer;
        private DispatcherTimer m_EventTipTimer;
        private EventData m_PressedEvent;
        private System.Windows.Controls.DataGridColumn m_PressedEventColumn;
        private Point m_EventPress;
        private QuickPlay.Play m_QuickPlay;
        private static ImageSource s_RecordEventImage;

        /// <summary>
        /// After the login: the user tab's groups, and the event list, the latest events and then every new one.
        /// </summary>
        private void StartEvents()
        {
            LoadUserGroups();
            if (m_EventDB == null)
            {
                m_EventDB = new EventMonitorCommon.DB.DataBase();
                if (m_DB.DbType.Contains("MySQL"))
                    m_EventDB.Init_MySQL(new DataAccessLibrary.MySQL_DataAccess().strDBHost_);
                else
                    m_EventDB.Init_SQLite(Path.Combine(CmsFolder, "avm600system.db3"));
                m_EventDB.GetTriggerImage(out m_EventTypes);
                dgEvent.ItemsSource = m_Events;
                m_EventTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                m_EventTimer.Tick += (s, e) => ReadNewEvents();
                m_EventTipTimer = new DispatcherTimer();
                m_EventTipTimer.Tick += (s, e) => btnCloseEventTip_Click(btnCloseEventTip, null);
            }
            List<EventData> latest = new List<EventData>();
            m_EventDB.GetNewEvent(ref latest);
            m_Events.Clear();
            foreach (EventData ev in latest)
                m_Events.Add(PrepareEvent(ev));
            m_LastEventRowid = latest.Count > 0 ? latest.Max(ev => ev.Rowid) : 0;
            m_EventTimer.Start();
        }

        /// <summary>
        /// The event's type icon (trigger_type's picture, else the recorder event's) and whether the user may play back
        /// its device.
        /// </summary>
        private EventData PrepareEvent(EventData ev)
        {
            DB_Trigger_Type type;
            if (s_RecordEventImage == null)
                s_RecordEventImage = new BitmapImage(new Uri("pack://application:,,,/CMS;component/Resources/recevent.png"));
            ev.EventTypeImage = m_EventTypes != null && m_EventTypes.TryGetValue(ev.EventTypeID, out type) ? type.Image : s_RecordEventImage;
            DeviceRow device = FindDevice(ev.DeviceID);
            ev.CanPlayback = device != null && device.CanPlayback;
            return ev;
        }

        /// <summary>
        /// When events came after the last one shown: they go on top (the list keeps the latest MaxEvents), and are told of.
        /// </summary>
        private void ReadNewEvents()
        {
            List<VMS.DB.EventRow> rows = m_DB.GetNewEvents(m_LastEventRowid, MaxEvents);
            if (rows.Count == 0) return;
            List<EventData> events = new List<EventData>();
            if (!m_EventDB.GetNewEvent(ref events, m_LastEventRowid, MaxEvents) || events.Count == 0) return;
            foreach (EventData ev in events.OrderBy(ev => ev.Rowid))
            {
                m_Events.Insert(0, PrepareEvent(ev));
                m_LastEventRowid = Math.Max(m_LastEventRowid, ev.Rowid);
            }
            while (m_Events.Count > MaxEvents)
                m_Events.RemoveAt(m_Events.Count - 1);
            TellOfEvents(rows);
        }

        /// <summary>
        /// The event sound, when it is on; the event tip with the latest event of a chosen type (FlashEventTypes: "all",
        /// or the trigger type ids joined by commas), for FlashBoxTime seconds, when it is on.
        /// </summary>
        private void TellOfEvents(List<VMS.DB.EventRow> rows)
        {
            PlusConfiguration plus = m_Settings.PlusConfig;
            if (plus.IsEventSoundOn)
                SystemSounds.Exclamation.Play();
            string types = plus.FlashEventTypes ?? "";
            VMS.DB.EventRow shown = rows.LastOrDefault(r => types == "all" || types.Split(',').Contains(r.EventTypeId.ToString()));
            if (!plus.IsShowLiveFlashBox || shown == null) return;
            lblEventTip.Text = string.Format("{0}  {1}  {2:yyyy/MM/dd HH:mm:ss}", shown.EventName, shown.DeviceName, shown.EventTime);
            borderEventTip.Visibility = Visibility.Visible;
            m_EventTipTimer.Stop();
            m_EventTipTimer.Interval = TimeSpan.FromSeconds(Math.Max(1, plus.FlashBoxTime));
            m_EventTipTimer.Start();
        }

        private void btnCloseEventTip_Click(object sender, RoutedEventArgs e)
        {
            m_EventTipTimer.Stop();
            borderEventTip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Keeps the event and the cell pressed (the drag helper's text is the event), so that the release tells a click
        /// from a drag.
        /// </summary>
        private void dgEvent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_EventPress = e.GetPosition(grVMS);
            DataGridRow row = dgEvent.TryFindFromPoint<DataGridRow>(e.GetPosition(dgEvent));
            DataGridCell cell = dgEvent.TryFindFromPoint<DataGridCell>(e.GetPosition(dgEvent));
            m_PressedEvent = row == null ? null : row.Item as EventData;
            m_PressedEventColumn = cell == null ? null : cell.Column;
            if (m_PressedEvent != null)
                txtDraggedEvent.Text = m_PressedEvent.EventName + " " + m_PressedEvent.DeviceName;
        }

        /// <summary>
        /// A click shows the event's picture (its playback cell plays it); a drag let go over the playback area plays it.
        /// </summary>
        private void dgEvent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EventData ev = m_PressedEvent;
            m_PressedEvent = null;
            popupDragEventHelper.IsOpen = false;
            if (ev == null) return;
            Point at = e.GetPosition(grVMS);
            if (Math.Abs(at.X - m_EventPress.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(at.Y - m_EventPress.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                if (m_PressedEventColumn == EventPlaybackColumn && ev.CanPlayback)
                    PlayEvent(ev);
                else
                    ShowEvent(ev);
                return;
            }
            Point middle = e.GetPosition(grMiddle);
            if (middle.X >= 0 && middle.Y >= 0 && middle.X < grMiddle.ActualWidth && middle.Y < grMiddle.ActualHeight)
                PlayEvent(ev);
        }

        /// <summary>
        /// The event's picture (av_status_log.media_path) in the event popup.
        /// </summary>
        private void ShowEvent(EventData ev)
        {
            string path;
            if (!m_EventDB.GetEventImage((int)ev.Rowid, out path) || !File.Exists(path))
            {
                ShowMessage(Text("MW:msgNoEventPicture", "The event has no picture."), WPFMessageBoxImage.Information);
                return;
            }
            imgEventSnapshot.Source = new BitmapImage(new Uri(Path.GetFullPath(path)));
            imgEventSnapshot.Tag = path;
            imgEventSnapshot.MaxWidth = 640;
            popupEvent.IsOpen = true;
        }

        /// <summary>
        /// The picture in the picture viewer, at its size; the popup closes.
        /// </summary>
        private void imageEventSnapshot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupEvent.IsOpen = false;
            if (imgEventSnapshot.Tag != null)
                Process.Start(imgEventSnapshot.Tag.ToString());
        }

        /// <summary>
        /// Plays the half minute either side of the event from the CMS's recording server, which logged it, in a QuickPlay
        /// below the live area (closed by its own close button).
        /// </summary>
        private void PlayEvent(EventData ev)
        {
            string ip;
            int port;
            m_DB.GetRecordServer(out ip, out port);
            if (!ev.CanPlayback)
            {
                ShowMessage(Text("MW:msgNoEventPlayback", "The event cannot be played back."), WPFMessageBoxImage.Error);
                return;
            }
            // One event plays at a time, each in a new QuickPlay.
            if (m_QuickPlay != null && m_QuickPlay.Parent != null)
            {
                ShowMessage(Text("MW:msgEventPlaying", "Close the event playing first."), WPFMessageBoxImage.Information);
                return;
            }
            QuickPlay.Play play = new QuickPlay.Play { SQLiteFile = m_DB.DbType.Contains("MySQL") ? "" : Path.Combine(CmsFolder, "avm600system.db3") };
            play.OnCloseTimeline += (s, a) => grMiddle.Children.Remove(play);
            Grid.SetRow(play, 1);
            grMiddle.Children.Add(play);
            m_QuickPlay = play;
            // The recorder knows the camera by its id (Key); the channel is only shown.
            play.Start(ev.DeviceName, ip, port, ev.DeviceID, "admin", "admin", 1, ev.EventTime.AddSeconds(-30), ev.EventTime.AddSeconds(30));
        }
    }
}
