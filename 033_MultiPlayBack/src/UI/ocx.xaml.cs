/*
 * Builds a grid of playback tiles and sends play, pause, seek, step and close requests for
 * PlaybackData entries either to the tile whose index equals the entry's uID or to calls on ax.
 * Open sets the NVR mode flag, and every later call branches on that one shared flag. Results flow
 * back into the entries: tile events set CGIState through the entry stored in the tile's Param,
 * and ax's info strings are parsed into key=value pairs that update state, timeline time,
 * thumbnails and load percentages. ChangeArea must run before any Open, because opening looks up
 * its tile by uID in the list that ChangeArea fills.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AxValteNex;
using EagleEyesPlayback_Interop;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;

namespace MultiPlayBack.UI
{
    public partial class OCX : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Signature of OnSelectChanged. The index is the 0-based tile position from a tile click,
        /// or GetFocuseArea's result after a click on ax.
        /// </summary>
        public delegate void SelectChangedDelegate(int index);

        /// <summary>
        /// Layouts ChangeArea can build. They give 1, 4, 9 or 16 tiles, indexed 0 to n-1.
        /// </summary>
        public enum AreaTypes
        {
            Area1 = 0,
            Area4 = 1,
            Area9 = 2,
            Area16 = 3,
        }

        /// <summary>
        /// Pairs a tile with the entry most recently opened on it. Internal_Open caches one per uID
        /// in m_PlaybackUnits until ChangeArea clears them.
        /// </summary>
        public class CQPlaybackUnit
        {
            public UserControl2 egx { get; set; }

            public PlaybackData pd { get; set; }
        }

        /// <summary>
        /// Held by ax_OnPlaybackInfo while it parses an info string and updates entries, so two
        /// such handler calls never interleave their updates.
        /// </summary>
        private object m_ManagerPlaybackLock;
        /// <summary>
        /// Index of the highlighted tile. A tile click sets it and a non-NVR CGI close resets it to
        /// 0. GetFocuseArea reads it outside NVR mode, and Internal_Open uses it to restore the red
        /// border.
        /// </summary>
        private int m_SelectChannel;
        /// <summary>
        /// Overwritten by every Open. Pause, Play, Seek, GetFocuseArea, Internal_Open and
        /// Internal_Close all branch on it, so the last Open decides the mode for every entry.
        /// </summary>
        private bool m_NVRMode;
        /// <summary>
        /// Kept parallel to m_Borders and to the grid children: item i is the tile whose Tag is i,
        /// so one uID indexes all three.
        /// </summary>
        private List<UserControl2> m_Egxs = new List<UserControl2>();
        private List<Border> m_Borders = new List<Border>();
        /// <summary>
        /// Keyed by uID, and each unit's tile is m_Egxs[uID]. ChangeArea clears it because the
        /// cached tiles are then closed and removed from the grid.
        /// </summary>
        private Dictionary<int, CQPlaybackUnit> m_PlaybackUnits = new Dictionary<int, CQPlaybackUnit>();
        /// <summary>
        /// Base time for FileSaved names in ax_OnPlaybackInfo. The second underscore-separated part
        /// of the name is added to it as seconds.
        /// </summary>
        private DateTime m_FilSavedDateTime = new DateTime(1970, 1, 1);

        public event SelectChangedDelegate OnSelectChanged;

        /// <summary>
        /// Entries keyed by uID. Thumbnails and load percentages always go to the entry that
        /// First() returns, whichever tile or uid raised the event.
        /// </summary>
        public Dictionary<int, PlaybackData> ManagerPlayback { get; set; }

        public int TimeOut_ms { get; set; }

        public OCX()
        {
            InitializeComponent();
            m_ManagerPlaybackLock = new object();
            TimeOut_ms = int.MinValue;
        }

        /// <summary>
        /// Hands back defaulttime unchanged and reports success. The index is not consulted.
        /// </summary>
        public bool GetSystemDateTime(int index, out DateTime time, DateTime defaulttime)
        {
            time = defaulttime;
            return true;
        }

        /// <summary>
        /// Builds tile index. The tile carries index in Tag for the click handler and is appended
        /// to m_Egxs, and a Border 2 units thick is appended at the same position in m_Borders.
        /// Both sit in one Grid, with the border added second so it draws over the tile. The caller
        /// places the returned Grid at the matching grid position.
        /// </summary>
        private FrameworkElement CreateEgx(int index, bool download = false)
        {
            UserControl2 egx = new UserControl2();
            egx.IsEnableZoomFunction = false;
            egx.Tag = index;
            egx.MouseLeftButtonDown += Egx_MouseLeftButtonDown;
            egx.OnPlaybackOpened += Egx_OnPlaybackOpened;
            egx.OnPlaybackClosed += egx_OnPlaybackClosed;
            egx.OnPlaybackError += egx_OnPlaybackError;
            egx.OnPlaybackChange += egx_OnPlaybackChange;
            // Tiles created with download true, or later opened for a download, report thumbnail
            // files. ChangeArea always passes false.
            if (download)
            {
                egx.OnDownloadMessage += egx_OnDownloadMessage;
            }
            m_Egxs.Add(egx);

            Grid container = new Grid();
            container.Children.Add(egx);
            Border border = new Border();
            border.BorderThickness = new Thickness(2d);
            m_Borders.Add(border);
            container.Children.Add(border);
            return container;
        }

        /// <summary>
        /// The opened, closed and error handlers find the entry through the tile's Param, which
        /// Internal_Open sets. A tile that was never opened therefore has no entry to update.
        /// </summary>
        private void Egx_OnPlaybackOpened(object sender, RoutedEventArgs e)
        {
            UserControl2 egx = sender as UserControl2;
            if (egx != null)
            {
                PlaybackData data = egx.Param as PlaybackData;
                if (data != null)
                {
                    data.CGIState = PlaybackData.Statess.Play;
                }
            }
        }

        /// <summary>
        /// The sender is the tile itself, and its Tag holds its index. That index also addresses
        /// the tile's border because both lists are filled in the same order. All borders are
        /// cleared first so that only one tile shows red, then listeners receive the index.
        /// </summary>
        private void Egx_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = (int)(sender as FrameworkElement).Tag;
            foreach (Border border in m_Borders)
            {
                border.BorderBrush = null;
            }
            m_SelectChannel = index;
            m_Borders[index].BorderBrush = Brushes.Red;
            if (OnSelectChanged != null)
            {
                OnSelectChanged(index);
            }
        }

        /// <summary>
        /// After a close with sync false outside NVR mode, this handler is what marks the entry
        /// Closed.
        /// </summary>
        private void egx_OnPlaybackClosed(object sender, RoutedEventArgs e)
        {
            UserControl2 egx = sender as UserControl2;
            if (egx != null)
            {
                PlaybackData data = egx.Param as PlaybackData;
                if (data != null)
                {
                    data.CGIState = PlaybackData.Statess.Closed;
                }
            }
        }

        /// <summary>
        /// Only the state changes here. The Error reason is set by ax_OnPlaybackInfo alone.
        /// </summary>
        private void egx_OnPlaybackError(object sender, CQPlaybackErrorArgs e)
        {
            UserControl2 egx = sender as UserControl2;
            if (egx != null)
            {
                PlaybackData data = egx.Param as PlaybackData;
                if (data != null)
                {
                    data.CGIState = PlaybackData.Statess.Error;
                }
            }
        }

        /// <summary>
        /// Records a snapshot in the first ManagerPlayback entry, keyed by its file time, and a
        /// repeated time replaces the earlier path. The path joins ThumbnailPath and the file name
        /// by plain concatenation, so without a trailing separator the name runs into the folder
        /// name.
        /// </summary>
        private void egx_OnDownloadMessage(object sender, CQDownloadMessageEventArgs e)
        {
            PlaybackData first = ManagerPlayback.First().Value;
            if (!first.Thumbnails.ContainsKey(e.SnapshotFileTime))
            {
                first.Thumbnails.Add(e.SnapshotFileTime, first.ThumbnailPath + e.SnapshotFile);
                return;
            }
            first.Thumbnails[e.SnapshotFileTime] = first.ThumbnailPath + e.SnapshotFile;
        }

        private void egx_OnPlaybackChange(object sender, CQPlaybackChangeEventArgs e)
        {
            // Invoke runs on the UI thread and blocks until every grid child has been marked for a
            // new arrange pass, and only then is the timeline touched.
            this.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < uniformgrid_egx.Children.Count; i++)
                {
                    uniformgrid_egx.Children[i].InvalidateArrange();
                }
            }));

            UserControl2 egx = sender as UserControl2;
            if (egx != null)
            {
                PlaybackData data = egx.Param as PlaybackData;
                // While the timeline is seeking, reported times are ignored so the seek position
                // is not overwritten. The time is written through ManagerPlayback[uID], so that
                // key must exist or the lookup throws.
                if (data != null && !data.Timeline.IsSeek)
                {
                    ManagerPlayback[data.uID].Timeline.CurrentDateTime = e.CurrentTime;
                }
            }
        }

        /// <summary>
        /// Every old tile is closed with sync true, and tiles, borders, grid children and cached
        /// units are dropped together so their indexes stay aligned. Fresh tiles 0 to n-1 are then
        /// created, and any other enum value leaves the grid empty. m_SelectChannel is kept, which
        /// is why Internal_Open checks it against m_Borders.Count. Returns 0.
        /// </summary>
        public int ChangeArea(AreaTypes type)
        {
            int result = 0;
            for (int i = 0; i < m_Egxs.Count; i++)
            {
                m_Egxs[i].Close(true);
            }
            m_Egxs.Clear();
            m_Borders.Clear();
            uniformgrid_egx.Children.Clear();
            m_PlaybackUnits.Clear();

            switch (type)
            {
                case AreaTypes.Area1:
                    uniformgrid_egx.Children.Add(CreateEgx(0, false));
                    break;
                case AreaTypes.Area4:
                    for (int i = 0; i < 4; i++)
                    {
                        uniformgrid_egx.Children.Add(CreateEgx(i, false));
                    }
                    break;
                case AreaTypes.Area9:
                    for (int i = 0; i < 9; i++)
                    {
                        uniformgrid_egx.Children.Add(CreateEgx(i, false));
                    }
                    break;
                case AreaTypes.Area16:
                    for (int i = 0; i < 16; i++)
                    {
                        uniformgrid_egx.Children.Add(CreateEgx(i, false));
                    }
                    break;
            }
            return result;
        }

        public void SetFocusArea(int area)
        {
        }

        /// <summary>
        /// Outside NVR mode this is the last clicked tile. In NVR mode ax's focus channel is
        /// lowered by one, so a channel of 1 becomes area 0, matching the 0-based tile indexes.
        /// </summary>
        public int GetFocuseArea()
        {
            int area = m_SelectChannel;
            if (m_NVRMode)
            {
                area = ax.GetFocusChannel - 1;
            }
            return area;
        }

        /// <summary>
        /// In NVR mode a CGI entry is marked Pause and ax gets a control call with uID and 1 as the
        /// second argument, where Play passes 0. Download entries use a call without uID, and its
        /// result is dropped. Outside NVR mode the tile at uID pauses whatever the type, so uID
        /// must be a valid tile index.
        /// </summary>
        public int Pause(PlaybackData data)
        {
            int result = 0;
            if (m_NVRMode)
            {
                switch (data.Type)
                {
                    case PlaybackData.Types.CGI:
                        Trace.WriteLine("MultiPlayBack CGI Pause uID:" + data.uID);
                        data.CGIState = PlaybackData.Statess.Pause;
                        result = ax.get_CGIDownloadPBControl(data.uID, 1, 0, 0);
                        break;
                    case PlaybackData.Types.Download:
                        ax.get_DownloadPBControl(1, 0, 0);
                        break;
                }
            }
            else
            {
                m_Egxs[data.uID].Pause();
            }
            return result;
        }

        /// <summary>
        /// The mode flag is set first so that Internal_Open and every later call see it. Invoke
        /// synchronously shows winformhost in NVR mode and hides it otherwise. The returned value
        /// is always 0, whatever Internal_Open returned.
        /// </summary>
        public int Open(PlaybackData data, bool nvrmode = false)
        {
            int result = 0;
            m_NVRMode = nvrmode;
            this.Dispatcher.Invoke(new Action(() =>
            {
                winformhost.Visibility = m_NVRMode ? Visibility.Visible : Visibility.Hidden;
            }));
            Internal_Open(data);
            return result;
        }

        public int Play(PlaybackData data)
        {
            int result = 0;
            if (m_NVRMode)
            {
                switch (data.Type)
                {
                    case PlaybackData.Types.CGI:
                        // Only a CGI entry already playing or paused resumes, and resuming resets
                        // its direction to Forward. An entry in any other state is left alone and
                        // 0 is returned.
                        if (data.CGIState == PlaybackData.Statess.Play || data.CGIState == PlaybackData.Statess.Pause)
                        {
                            Trace.WriteLine("MultiPlayBack CGI Play uID:" + data.uID);
                            result = ax.get_CGIDownloadPBControl(data.uID, 0, 0, 0);
                            data.CGIState = PlaybackData.Statess.Play;
                            data.PlayDirection = PlaybackData.PlayDirections.Forward;
                        }
                        break;
                    case PlaybackData.Types.Download:
                        ax.get_DownloadPBControl(0, 0, 0);
                        break;
                }
            }
            else
            {
                // Outside NVR mode the tile plays with no state check, whatever the type.
                m_Egxs[data.uID].Play();
            }
            return result;
        }

        /// <summary>
        /// Moves the entry's playback to its timeline's time: a tile seeks its player; the player of NVR mode
        /// closes the entry's session and opens it again from that time.
        /// </summary>
        public int Seek(PlaybackData data)
        {
            int result = 0;
            if (m_NVRMode)
            {
                // Closing with sync true marks the entry Closed at once. For a Download entry it
                // also deletes its thumbnail and download folders before the reopen. Begin is
                // overwritten, so the reopened window starts at the timeline time.
                Internal_Close(data, true);
                data.Begin = data.Timeline.CurrentDateTime;
                result = Internal_Open(data);
            }
            else if (m_Egxs.Count > data.uID)
            {
                m_Egxs[data.uID].Seek(data.Timeline.CurrentDateTime);
            }
            return result;
        }

        public void SetDrag(bool isdrag)
        {
        }

        public int Close(PlaybackData data, bool sync = false)
        {
            return Internal_Close(data, sync);
        }

        /// <summary>
        /// Resetting the direction stops ax_OnPlaybackInfo from reapplying a rewind when the entry
        /// is reopened. The close then runs with sync false.
        /// </summary>
        public int Stop(PlaybackData data)
        {
            data.PlayDirection = PlaybackData.PlayDirections.Forward;
            return Internal_Close(data, false);
        }

        /// <summary>
        /// Only a playing CGI entry steps back: the tile at uID gets StepB in either mode. Rewind
        /// is stored as the direction so that ax_OnPlaybackInfo calls this again when a later
        /// "Playback success" arrives. Download entries, and entries in other states, return 0
        /// unchanged.
        /// </summary>
        public int Rewind(PlaybackData data)
        {
            int result = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (data.CGIState == PlaybackData.Statess.Play)
                    {
                        Trace.WriteLine("MultiPlayBack CGI Rewind uID:" + data.uID);
                        m_Egxs[data.uID].StepB();
                        data.PlayDirection = PlaybackData.PlayDirections.Rewind;
                    }
                    break;
                case PlaybackData.Types.Download:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only records the Slow direction on CGI entries. No tile or ax call is made, and Download
        /// entries are untouched.
        /// </summary>
        public int Slow(PlaybackData data)
        {
            int result = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    Trace.WriteLine("MultiPlayBack CGI Slow uID:" + data.uID);
                    data.PlayDirection = PlaybackData.PlayDirections.Slow;
                    break;
                case PlaybackData.Types.Download:
                    break;
            }
            return result;
        }

        /// <summary>
        /// CGI entries step forward through the tile at uID in any state and mode. The direction
        /// returns to Forward, so ax_OnPlaybackInfo no longer reapplies a rewind.
        /// </summary>
        public int Fast(PlaybackData data)
        {
            int result = 0;
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    Trace.WriteLine("MultiPlayBack CGI Fast uID:" + data.uID);
                    m_Egxs[data.uID].StepF();
                    data.PlayDirection = PlaybackData.PlayDirections.Forward;
                    break;
                case PlaybackData.Types.Download:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Marks the entry Opening and finds or creates the unit for uID. Its tile is m_Egxs[uID],
        /// so ChangeArea must already have made that many tiles. Connection details, the time
        /// window and the entry itself are then copied into the tile, and Param is what lets tile
        /// events find the entry later. In NVR mode a CGI entry is configured and opened through ax
        /// by uID and the last ax result is returned; otherwise the tile opens and 0 is returned.
        /// </summary>
        private int Internal_Open(PlaybackData data)
        {
            int result = 0;
            data.CGIState = PlaybackData.Statess.Opening;

            CQPlaybackUnit unit;
            if (!m_PlaybackUnits.ContainsKey(data.uID))
            {
                unit = new CQPlaybackUnit();
                unit.egx = m_Egxs[data.uID];
                m_PlaybackUnits.Add(data.uID, unit);
            }
            else
            {
                unit = m_PlaybackUnits[data.uID];
            }

            unit.pd = data;
            unit.egx.Account = data.Account;
            unit.egx.Password = data.Password;
            unit.egx.IP = data.IP;
            unit.egx.Port = data.Port;
            unit.egx.Channel = data.Channel;
            unit.egx.BeginTime = data.Begin;
            unit.egx.EndTime = data.End;
            unit.egx.Param = data;

            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (m_NVRMode)
                    {
                        Trace.WriteLine("MultiPlayBack Internal_Open CGI " + data, this.ToString());
                        // Two config calls and a mode call come before the open call, and each
                        // overwrites result, so only the open call's result is returned.
                        result = ax.get_SetDownloadPBConfig(data.uID, 0, 1, 0, 0);
                        result = ax.get_SetDownloadPBConfig(data.uID, 2, 8, 0, 0);
                        // NVR selection passes the entry's channel to the mode call; any other
                        // selection passes 1 instead.
                        if (data.PlaybackMode == MultiPlayBackUIData.SelectModes.NVR)
                        {
                            result = ax.get_SetDownloadPBMode(data.uID, 1, data.Channel);
                        }
                        else
                        {
                            result = ax.get_SetDownloadPBMode(data.uID, 0, 1);
                        }
                        result = ax.get_CGIDownloadPBOpen(data.uID, data.Account, data.Password, data.IP, data.Port, data.Channel, 255, data.BeginTime(), data.EndTime(), 1);
                    }
                    else
                    {
                        unit.egx.OpenCGI();
                        // The red border is restored on the UI thread. The index is checked
                        // because m_SelectChannel survives ChangeArea and may exceed the new tile
                        // count.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (m_SelectChannel < m_Borders.Count)
                            {
                                m_Borders[m_SelectChannel].BorderBrush = Brushes.Red;
                            }
                        }));
                    }
                    // Each CGI open, in either mode, blocks the calling thread for one second. A
                    // Seek of a CGI entry in NVR mode therefore takes at least that long.
                    Thread.Sleep(1000);
                    break;
                case PlaybackData.Types.Download:
                    // The file path is DownloadOpenSavePath, a backslash, Begin formatted as
                    // yyyyMMddHHmmss with invariant culture, then .avc, so a Begin at 08:30:05
                    // ends the name in 083005.avc whatever the machine's culture.
                    unit.egx.DownalodAVC = string.Format("{0}\\{1}.avc", data.DownloadOpenSavePath, data.Begin.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo));
                    unit.egx.Display = true;
                    unit.egx.SnapEnable = true;
                    // ThumbnailPath is also what egx_OnDownloadMessage prefixes to each reported
                    // snapshot name.
                    unit.egx.SnapFolder = data.ThumbnailPath;
                    unit.egx.SnapHeight = unit.egx.SnapWidth = 64;
                    unit.egx.SnapPrefix = "MELBETRA";
                    unit.egx.SnapInterval = 1;
                    // Removing before adding leaves exactly one subscription, even when CreateEgx
                    // or an earlier download open already subscribed the tile, so each snapshot is
                    // recorded once.
                    unit.egx.OnDownloadMessage -= egx_OnDownloadMessage;
                    unit.egx.OnDownloadMessage += egx_OnDownloadMessage;
                    unit.egx.OpenDownload();
                    break;
            }
            return result;
        }

        /// <summary>
        /// A CGI entry already Closed is skipped, so repeated closes do nothing. In NVR mode ax
        /// closes it by uID and it is marked Closed at once, whatever sync says. Outside NVR mode
        /// only sync marks it Closed and zeroes PayLoad and DataLoad here; with sync false the
        /// tile's closed event does the marking. Download entries close their tile in either mode
        /// with no state check.
        /// </summary>
        private int Internal_Close(PlaybackData data, bool sync)
        {
            int result = 0;
            Trace.WriteLine("MultiPlayBack Internal_Close 1 CGI uID:" + data.uID);
            switch (data.Type)
            {
                case PlaybackData.Types.CGI:
                    if (data.CGIState != PlaybackData.Statess.Closed)
                    {
                        Trace.WriteLine("MultiPlayBack Internal_Close 2 CGI uID:" + data.uID);
                        if (m_NVRMode)
                        {
                            result = ax.get_CGIDownloadPBClose(data.uID);
                            data.CGIState = PlaybackData.Statess.Closed;
                        }
                        else
                        {
                            if (m_Egxs.Count > data.uID)
                            {
                                m_Egxs[data.uID].Close(sync);
                                if (sync)
                                {
                                    data.CGIState = PlaybackData.Statess.Closed;
                                    data.PayLoad = data.DataLoad = 0;
                                }
                            }
                            if (m_Egxs.Count > data.uID)
                            {
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    m_Borders[data.uID].BorderBrush = null;
                                }));
                            }
                            // Selection returns to tile 0 whichever tile closed, and no border is
                            // highlighted for it here.
                            m_SelectChannel = 0;
                        }
                    }
                    break;
                case PlaybackData.Types.Download:
                    if (m_Egxs.Count > data.uID)
                    {
                        m_Egxs[data.uID].Close(sync);
                    }
                    // With sync true, both folders are deleted recursively with all their
                    // contents, so they must hold nothing that should outlive the entry. Each
                    // delete has its own try, so a failure on the thumbnail folder still lets the
                    // download folder be removed. Errors are only traced.
                    if (sync)
                    {
                        data.CGIState = PlaybackData.Statess.Closed;
                        data.PayLoad = data.DataLoad = 0;
                        try
                        {
                            if (Directory.Exists(data.ThumbnailPath))
                            {
                                Directory.Delete(data.ThumbnailPath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }
                        try
                        {
                            if (Directory.Exists(data.DownloadOpenSavePath))
                            {
                                Directory.Delete(data.DownloadOpenSavePath, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(ex.Message);
                            Trace.WriteLine(ex.StackTrace);
                        }
                    }
                    break;
            }
            return result;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A click on ax reports the focus area, which in NVR mode is ax's focus channel minus one.
        /// </summary>
        private void ax_OnLButtonUp(object sender, _IAMCCtrlEvents_OnLButtonUpEvent e)
        {
            if (OnSelectChanged != null)
            {
                OnSelectChanged(GetFocuseArea());
            }
        }

        /// <summary>
        /// Parses ax's info text into key=value pairs and records any FileSaved snapshot. It then
        /// updates the entry keyed one below the event's uid, so uid 1 updates key 0. Success,
        /// no-data and fail statuses are matched on the raw text; any other text updates time and
        /// play state by entry type. Exceptions are traced and swallowed so that a malformed string
        /// cannot escape the handler.
        /// </summary>
        private void ax_OnPlaybackInfo(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e)
        {
            lock (m_ManagerPlaybackLock)
            {
                try
                {
                    int index = e.uid - 1;
                    Dictionary<string, string> values = new Dictionary<string, string>();
                    // Separators are tried in the listed order, so "; " is matched before ";" and
                    // keys carry no leading space, and empty pieces are skipped. Example:
                    // "Status=Normal; Playback.Percent=45%" gives Status → Normal and
                    // Playback.Percent → 45%.
                    foreach (string item in e.info.Split(new string[] { "; ", ";", "\n" }, StringSplitOptions.None))
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string[] pair = item.Split(new string[] { "=" }, StringSplitOptions.None);
                            // Only pieces with exactly one '=' are kept, so a value containing '='
                            // is dropped. A repeated key keeps its last value.
                            if (pair.Length == 2)
                            {
                                if (!values.ContainsKey(pair[0]))
                                {
                                    values.Add(pair[0], pair[1]);
                                }
                                else
                                {
                                    values[pair[0]] = pair[1];
                                }
                            }
                        }
                    }

                    if (values.ContainsKey("FileSaved"))
                    {
                        // Example: a FileSaved of a_3600_b splits into a, 3600 and b, so the
                        // snapshot time is one hour after m_FilSavedDateTime. The stored path is
                        // ThumbnailPath plus the whole FileSaved text.
                        string[] parts = values["FileSaved"].Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                        int seconds;
                        if (parts.Length > 1 && int.TryParse(parts[1], out seconds))
                        {
                            DateTime savedTime = m_FilSavedDateTime.AddSeconds(seconds);
                            PlaybackData first = ManagerPlayback.First().Value;
                            if (!first.Thumbnails.ContainsKey(savedTime))
                            {
                                first.Thumbnails.Add(savedTime, first.ThumbnailPath + values["FileSaved"]);
                            }
                            else
                            {
                                first.Thumbnails[savedTime] = first.ThumbnailPath + values["FileSaved"];
                            }
                        }
                    }

                    // When uid minus one is not a key, the event changes nothing beyond the
                    // FileSaved snapshot above.
                    if (ManagerPlayback.ContainsKey(index))
                    {
                        PlaybackData playback = ManagerPlayback[index];
                        // These checks run on the raw text, and the first two include the trailing
                        // semicolon. A status that ends the string without one falls through to
                        // the type branch below.
                        if (e.info.Contains("Status=Playback success;"))
                        {
                            playback.CGIState = PlaybackData.Statess.Play;
                            // After a reopen, such as one done by Seek in NVR mode, a stored
                            // Rewind direction is applied again through Rewind, which now sees the
                            // Play state it requires.
                            if (playback.PlayDirection == PlaybackData.PlayDirections.Rewind)
                            {
                                Rewind(playback);
                            }
                        }
                        else if (e.info.Contains("Status=No record data;"))
                        {
                            playback.CGIState = PlaybackData.Statess.Error;
                            playback.Error = PlaybackData.Errors.NoRecordData;
                        }
                        else if (e.info.Contains("Playback fail"))
                        {
                            playback.CGIState = PlaybackData.Statess.Error;
                            playback.Error = PlaybackData.Errors.PlaybackFail;
                        }
                        else
                        {
                            switch (playback.Type)
                            {
                                case PlaybackData.Types.CGI:
                                    // CGI progress is taken only while the entry is playing and
                                    // not seeking, so a seek position set by the user is not
                                    // overwritten.
                                    if (playback.CGIState == PlaybackData.Statess.Play && !playback.Timeline.IsSeek)
                                    {
                                        int timeIndex = e.info.IndexOf("Time=");
                                        DateTime time;
                                        // Only the Time field's own value is parsed, so other
                                        // fields that follow do not affect the result.
                                        if (timeIndex > -1 && values.ContainsKey("Time") && DateTime.TryParse(values["Time"], DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out time))
                                        {
                                            playback.Timeline.CurrentDateTime = time;
                                        }
                                        int statusIndex = e.info.IndexOf("Status=");
                                        if (statusIndex > -1)
                                        {
                                            string status = values.ContainsKey("Status") ? values["Status"] : string.Empty;
                                            int state;
                                            // A numeric Status is cast straight to OCX_PlaySates.
                                            // A non-numeric one leaves the state as it was.
                                            if (int.TryParse(status, out state))
                                            {
                                                playback.OCX_PlaySate = (PlaybackData.OCX_PlaySates)state;
                                            }
                                        }
                                    }
                                    break;
                                case PlaybackData.Types.Download:
                                    if (!playback.Timeline.IsSeek)
                                    {
                                        DateTime time;
                                        if (values.ContainsKey("Time") && DateTime.TryParse(values["Time"], DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out time))
                                        {
                                            playback.Timeline.CurrentDateTime = time;
                                        }
                                        // Download entries take a textual Status: only Normal maps
                                        // to PLAY, and other values leave the state unchanged.
                                        if (values.ContainsKey("Status") && values["Status"] == "Normal")
                                        {
                                            playback.OCX_PlaySate = PlaybackData.OCX_PlaySates.PLAY;
                                        }
                                        int percent;
                                        // Example: Playback.Percent=45% loses its % sign and
                                        // stores 45 as the PayLoad of the first entry, not of the
                                        // entry for this uid.
                                        if (values.ContainsKey("Playback.Percent") && int.TryParse(values["Playback.Percent"].Replace("%", ""), out percent))
                                        {
                                            ManagerPlayback.First().Value.PayLoad = percent;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Uses the same key=value parsing as ax_OnPlaybackInfo but reads only Data.Percent. For
        /// example, Data.Percent=72% sets the first entry's DataLoad to 72. A missing or
        /// non-numeric percentage changes nothing.
        /// </summary>
        private void ax_OnDownloadInfo(object sender, _IAMCCtrlEvents_OnDownloadInfoEvent e)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string item in e.info.Split(new string[] { "; ", ";", "\n" }, StringSplitOptions.None))
            {
                if (!string.IsNullOrEmpty(item))
                {
                    string[] pair = item.Split(new string[] { "=" }, StringSplitOptions.None);
                    if (pair.Length == 2)
                    {
                        if (!values.ContainsKey(pair[0]))
                        {
                            values.Add(pair[0], pair[1]);
                        }
                        else
                        {
                            values[pair[0]] = pair[1];
                        }
                    }
                }
            }

            int percent;
            if (values.ContainsKey("Data.Percent") && int.TryParse(values["Data.Percent"].Replace("%", ""), out percent))
            {
                ManagerPlayback.First().Value.DataLoad = percent;
            }
        }
    }
}
