/*
 * Borderless live-view form that builds a grid of video decoder cells from a stored layout,
 * streams each device, and keeps the grid in step with the database. The constructor reads
 * command-line arguments and loads device tables and settings. Load builds the grid, starts every
 * channel on pool threads, connects the named-pipe message service and starts a one-second timer.
 * Each tick, under syncRoot, repaints the hover border, plays new status-log events in event
 * cells, switches channels between origin and backup devices, and replays the flagged ones. A
 * double-click enlarges one cell, either through a separate HD proxy stream or by moving the
 * cell's panel over the form and asking the device for a higher stream, and tells the front end.
 */
using AxVideoDecoderLib;
using CMSMessageInterface;
using DataAccessLibrary;
using FixedMonitor.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;

namespace FixedMonitor
{
    public partial class FixedVDPlayer : Form
    {
        /// <summary>
        /// Cells that play a configured device. The layout builders fill it; it is replayed,
        /// searched by device id, and released on close. It is created in DoPlayPreSettingDevice,
        /// so members that use it must run after Load has called that method.
        /// </summary>
        List<ChannelVDPlay> lstVDChannelPlay;
        /// <summary>
        /// Event-monitor cells, built from layout rows whose device_id is -1. DoCheckEventMonitor
        /// uses them in round-robin order.
        /// </summary>
        List<ChannelVDPlay> lstVDEventPlay;

        /// <summary>
        /// A WinForms timer, so each tick runs on the UI thread. It ticks every 1000 ms once Load
        /// starts it, which makes the event display timeout count in seconds.
        /// </summary>
        Timer tCheckEMAP;

        /// <summary>
        /// Keyed by device_id. A key with a null value means the device was looked up and has no
        /// proxy, so callers test both ContainsKey and null before using an entry.
        /// </summary>
        private Dictionary<string, Proxy> DictProxy = new Dictionary<string, Proxy>();
        /// <summary>
        /// Held by the timer tick and by the layout rebuild so that the two do not interleave
        /// across threads.
        /// </summary>
        private object syncRoot = new Object();
        
        // 可使用外部 property 來檢查是否建立
        public bool bIsShow = false;
        /// <summary>
        /// DoPlayPreSettingDevice sets this to the total device count of all areas, and
        /// GetSingleDeviceInfo sets it to the number of sibling channels. DoPlayTargetVD wires
        /// double-click only when it exceeds 1.
        /// </summary>
        public int iChannels_ = 0;

        // OSD 區域
        // Line 1
        private Color colorFont;
        private Color colorTopGradient;
        private Color colorBottomGradient;
        // Line 2
        private int iTime = 1;
        /// <summary>
        /// Display flags parsed as integers from display_config by GetOsdSetting. They start at 1
        /// and keep that value when the user has no row.
        /// </summary>
        private int iRate = 1;
        private int iResolution = 1;
        // Line 3
        private Color colorFontPTZ;
        private Color colorTopGradientPTZ;
        private Color colorBottomGradientPTZ;
        private int iTimePTZ = 1;
        private int iRatePTZ = 1;
        private int iResolutionPTZ = 1;

        private string strRootPath;

        DataAccess DA;
        SQLite_DataAccess LDA;

        private IMessageService messageService;
        private MessageCallback messageCallback;
        private InstanceContext instanceContext;
        private DuplexChannelFactory<IMessageService> pipeFactory;

        // Hover
        private string strPreHoverDeviceId = "0";
        /// <summary>
        /// Selections read from the local selections table, where "0" means none. The Pre values
        /// hold the last tick's reading so that GetCurrentSelections can detect changes.
        /// </summary>
        private string strPrePTZId = "0";
        private string strCurrentHoverDeviceId = "0";
        private string strCurrentPTZId = "0";

        #region "Global Argument"
        private string strUserId_ = "0";
        private int iScreenId = 0;
        private bool bIsRemote_ = false;
        // Multicast: "MULTICAST"
        // UDP: "UDP"
        // TCP: "TCP
        private string ConnectionType_ = "MULTICAST";
        /// <summary>
        /// Transport for the HD decoder. DoPlayHighRes sets it to TCP for non-multicast rows or to
        /// the row's StreamingState; otherwise the previous value stays.
        /// </summary>
        private string ConnectionHighType_ = "MULTICAST_STANDARD";

        // Check if system version is VM
        private System.Reflection.PropertyInfo _PropertyInfo = null;

        /// <summary>
        /// True, the default, fills the chosen screen borderless and maximized; false gives a
        /// normal sizable window.
        /// </summary>
        private bool bIsFull_ = true;
        /// <summary>
        /// Layout id used to select the nvr_setting and nvr_camera_mapping rows.
        /// </summary>
        private int iNVRid = 0;
        /// <summary>
        /// Saved window geometry as "x,y,width,height". An empty value makes Load centre the form.
        /// </summary>
        private string strWindowPos = "";

        private string strSelectionIp_ = "127.0.0.1";
        private string strSelectionPort_ = "3306";

        #endregion

        private bool bIsTopMost = true;
        /// <summary>
        /// Special template name taken from nvr_info, for example "1-5". DoSetLayoutByPreSetting
        /// clears it when it names no known template.
        /// </summary>
        private string strLayoutInfo = "";

        /// <summary>
        /// Set by GetVideoSetting; true when use_ms_stream is 1.
        /// </summary>
        private bool isMediaServer = false;
        private bool isSoftwareDecoding = false;

        // 取得事件監看最新一筆的 Row Id
        private int iEventRowId = 0;
        /// <summary>
        /// Index of the event cell that receives the next event. It wraps to 0 after the last cell.
        /// </summary>
        private int iCuurentPlayId = 0;
        // List of backup channels playing
        private List<ChannelVDPlay> lstBackupPlayCh = new List<ChannelVDPlay>();
        /// <summary>
        /// Cells that must switch from backup back to their origin device. DoPlayTargetVD removes a
        /// cell when it plays the origin, so the tick stops replaying it.
        /// </summary>
        private List<ChannelVDPlay> lstNeedGoBack = new List<ChannelVDPlay>();
        /// <summary>
        /// Keeps DoCheckBackupMappingLive from starting a pass while another is still running.
        /// </summary>
        private bool bIsCheckingMappCh = false;

        /// <summary>
        /// True once the enlarged cell's HD stream has shown and its D1 decoder was hidden.
        /// vdobjHigh_OnLiveInfo checks it, and RemoveHighResStream clears it.
        /// </summary>
        private bool bIsFullHD = false;
        private string strCurrentHDDeviceId = "0";
        /// <summary>
        /// True while one cell fills the whole form instead of the grid.
        /// </summary>
        private bool bIsOne = false;

        private int iTotalChs = 0;

        // 所有設備類
        DataTable dtAllDevice;
        // 直接與僅直接顯示
        DataTable dtDirectDevice = new DataTable();
        // 存放布局內所有分割設備
        List<DataTable> lstPlayAreaDevices = new List<DataTable>();
        // 存放所有分割的 Panel
        List<TableLayoutPanel> lstSubPanel = new List<TableLayoutPanel>();

        /// <summary>
        /// Maps "ip:port" to the cover-show flag from CheckifNeedCover, so each host is asked once
        /// for the life of the form.
        /// </summary>
        Hashtable htCheckedUriStatus = new Hashtable();

        private string strSnapshotRootPath_ = "";

        /// <summary>
        /// Arguments by position: 0 screen index, 1 layout id, 2 user id, 3 remote, 4 full screen,
        /// 5 saved geometry, 6 topmost, 7 database type (default SQLite). The user id is parsed as
        /// a 64-bit number, so a non-numeric value throws. With no arguments nothing here is
        /// initialized; with only one or two, reading the missing index throws.
        /// </summary>
        public FixedVDPlayer(string[] arr)
        {
            // 禁止 VideoDecoder Update
            System.Net.WebRequest.DefaultWebProxy = null;

            this.KeyPreview = true;

            string strDBType = "SQLite";

            strRootPath = Application.StartupPath;

            if (arr.Length != 0)
            {
                iScreenId = Convert.ToInt32(arr[0]);
                iNVRid = Convert.ToInt32(arr[1]);
                strUserId_ = Convert.ToInt64(arr[2]).ToString();

                if (arr.Length > 7)
                    strDBType = arr[7];

                DA = new DataAccess(strDBType, "");
                LDA = new SQLite_DataAccess();

                // A layout with no mapped cameras closes the form without building controls,
                // device tables or the timer.
                if (GetLayoutCameraCounts() > 0)
                {
                    if (arr.Length > 3)
                        bIsRemote_ = Convert.ToBoolean(arr[3]);

                    if (arr.Length > 4)
                        bIsFull_ = Convert.ToBoolean(arr[4]);

                    if (arr.Length > 5)
                        strWindowPos = arr[5];

                    if (arr.Length > 6)
                        bIsTopMost = Convert.ToBoolean(arr[6]);

                    InitializeComponent();

                    this.Text = "Custom Live Layout";

                    // Full-screen mode moves the form to the chosen screen and blanks this user's
                    // saved layout_pos.
                    if (bIsFull_)
                    {
                        SetWindowPosition(iScreenId);
                        ResetPosSize();
                    }
                    else
                    {
                        this.FormBorderStyle = FormBorderStyle.Sizable;
                        this.WindowState = FormWindowState.Normal;
                    }

                    // Both transports start as TCP. DoPlayTargetVD and DoPlayHighRes then read and
                    // rewrite these fields.
                    ConnectionType_ = "TCP";
                    ConnectionHighType_ = "TCP";

                    // 取得設備完整資訊
                    GetAllDeviceInfo();
                    // Sets iEventRowId to the newest rowid, so events logged before start are
                    // never played and only later rows are.
                    GetLastRowId();
                    // 直接只顯示設備
                    GetDirectDevices();
                    // OSD
                    GetOsdSetting();
                    // 取得 是否使用 Media Server
                    GetVideoSetting();

                    // Created here but started only at the end of Load, after the layout and the
                    // cell lists exist.
                    tCheckEMAP = new Timer();
                    tCheckEMAP.Interval = 1000;
                    tCheckEMAP.Tick += new EventHandler(tCheckEMAP_Tick);
                }
                else
                {
                    Close();
                }
            }
        }

        private void OpenAsTVWall(string strMonitorIDs)
        {
            int top, left, width, height;
            width = 0;
            height = 0;
            top = 0;
            left = 0;

            Rectangle screenRectangle = this.RectangleToScreen(this.ClientRectangle);
            int titleHeight = screenRectangle.Top - this.Top;
            this.Height = height - titleHeight;
            this.Left = left;
            this.Top = top;
            this.Width = width;
        }

        /// <summary>
        /// The order matters. Hover comes first, then new events, then the backup scan, which fills
        /// lstBackupPlayCh and lstNeedGoBack just before both lists are replayed. Each replay runs
        /// on the thread pool, so the tick returns before those plays finish. An exception in any
        /// step is logged and the remaining steps wait for the next tick.
        /// </summary>
        void tCheckEMAP_Tick(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                try
                {
                    DoCheckLive();
                    DoCheckEventMonitor();
                    DoCheckBackupMappingLive();
                    DoPlayListCh(lstBackupPlayCh);
                    DoPlayListCh(lstNeedGoBack);
                }
                catch (Exception exp)
                {
                    Debug.WriteLine(exp.Source);
                    Debug.WriteLine(exp.StackTrace);
                    Debug.WriteLine(exp.Message);
                }
            }
        }

        /// <summary>
        /// Move and Resize both save the current geometry. Load subscribes them only after it has
        /// placed the window.
        /// </summary>
        private void FixedVDPlayer_Resize(object sender, EventArgs e)
        {
            SetCurrentPosSize();
        }

        /// <summary>
        /// Returns the number of nvr_camera_mapping rows for the layout, or 0 when the query
        /// returns no row.
        /// </summary>
        private int GetLayoutCameraCounts()
        {
            int iCounts = 0;

            string strSQL = string.Format("SELECT COUNT(*) FROM nvr_camera_mapping WHERE nvr_id='{0}'", iNVRid);
            DataTable dtTemp = DA.GetInfoData(strSQL).Tables[0];
            if (dtTemp.Rows.Count > 0)
                iCounts = Convert.ToInt32(dtTemp.Rows[0][0]);

            return iCounts;
        }

        private void GetLastRowId()
        {
            string strSQL = string.Format("SELECT rowid FROM av_status_log ORDER BY rowid DESC LIMIT 0, 1");
            DataTable dtTemp = DA.GetInfoData(strSQL).Tables[0];
            if (dtTemp.Rows.Count > 0)
                iEventRowId = Convert.ToInt32(dtTemp.Rows[0][0]);
        }

        private void GetAllDeviceInfo()
        {
            string strSQL = string.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId ");
            dtAllDevice = DA.GetInfoData(strSQL).Tables[0];
            // Keyed on DeviceId so that DoCheckEventMonitor can find an event's device with
            // Rows.Find.
            dtAllDevice.PrimaryKey = new DataColumn[] { dtAllDevice.Columns["DeviceId"] };
        }

        private void GetDirectDevices()
        {
            string strSQL = string.Format("SELECT * FROM privilege_device_camera_direct AS A LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id LEFT JOIN avmediaserver AS C ON A.DeviceId = C.DeviceId WHERE A.device_group_id != '' ORDER BY A.rowid ASC");
            dtDirectDevice = DA.GetInfoData(strSQL).Tables[0];
            // Same keying for the direct-display devices, which are read in rowid order with rows
            // of an empty group excluded.
            dtDirectDevice.PrimaryKey = new DataColumn[] { dtDirectDevice.Columns["DeviceId"] };
        }

        /// <summary>
        /// Starts from built-in colours and flags, then overrides them from the user's
        /// display_config row. Each stored field is a comma list of three values: colours are hex
        /// without '#', and flags are integers. Fewer than three parts, or a part that is not hex
        /// or not an integer, throws.
        /// </summary>
        private void GetOsdSetting()
        {
            // 預設值
            colorFont = ColorTranslator.FromHtml("#FFFFFF");
            colorTopGradient = ColorTranslator.FromHtml("#A0A0A0");
            colorBottomGradient = ColorTranslator.FromHtml("#000000");
            iTime = 1;
            iRate = 1;
            iResolution = 1;

            colorFontPTZ = ColorTranslator.FromHtml("#FFFFFF");
            colorTopGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            colorBottomGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            iTimePTZ = 1;
            iRatePTZ = 1;
            iResolutionPTZ = 1;

            string strSQL = "SELECT osd_colors, osd_info, ptz_osd_colors, ptz_osd_info FROM display_config WHERE user_id = " + strUserId_;

            DataSet ds = DA.GetInfoData(strSQL);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // Split: 字型顏色、漸層上層、漸層下層
                    string[] arrOsdColor = dr["osd_colors"].ToString().Split(',');
                    colorFont = ColorTranslator.FromHtml("#" + arrOsdColor[0]);
                    colorTopGradient = ColorTranslator.FromHtml("#" + arrOsdColor[1]);
                    colorBottomGradient = ColorTranslator.FromHtml("#" + arrOsdColor[2]);

                    // 顯示: 時間, 編號與名稱, 解析度
                    string[] arrOsdInfo = dr["osd_info"].ToString().Split(',');
                    iTime = int.Parse(arrOsdInfo[0]);
                    iRate = int.Parse(arrOsdInfo[1]);
                    iResolution = int.Parse(arrOsdInfo[2]);

                    // Split: 字型顏色、漸層上層、漸層下層
                    string[] arrOsdColorPTZ = dr["ptz_osd_colors"].ToString().Split(',');
                    colorFontPTZ = ColorTranslator.FromHtml("#" + arrOsdColorPTZ[0]);
                    colorTopGradientPTZ = ColorTranslator.FromHtml("#" + arrOsdColorPTZ[1]);
                    colorBottomGradientPTZ = ColorTranslator.FromHtml("#" + arrOsdColorPTZ[2]);

                    // 顯示: 時間, 編號與名稱, 解析度
                    string[] arrOsdInfoPTZ = dr["ptz_osd_info"].ToString().Split(',');
                    iTimePTZ = int.Parse(arrOsdInfoPTZ[0]);
                    iRatePTZ = int.Parse(arrOsdInfoPTZ[1]);
                    iResolutionPTZ = int.Parse(arrOsdInfoPTZ[2]);
                }
            }
        }

        private void GetVideoSetting()
        {
            // 預設值
            string strSQL = "SELECT use_ms_stream, soft_decoding FROM system_config";

            DataSet ds = LDA.GetInfoData(strSQL);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // Media-server streaming and software decoding stay off unless the local
                    // system_config row holds 1.
                    isMediaServer = Convert.ToInt32(dr["use_ms_stream"]) == 1;
                    isSoftwareDecoding = Convert.ToInt32(dr["soft_decoding"]) == 1;
                }
            }
        }

        private void SearchControl(Control Ctrl)
        {
            foreach (Control child in Ctrl.Controls)
            {
                Debug.WriteLine(child.Name + " 建立DoubleBuffer");
                this._PropertyInfo.SetValue(child, true, null);
                if (child.HasChildren)
                    this.SearchControl(child);
                else
                    break;
            }
        }

        #region "Setting"

        private void SetWindowPosition(int iScreenID)
        {
            // Screen.AllScreens is indexed by the argument, so an index past the attached screens
            // throws.
            Screen currScreen = Screen.AllScreens[iScreenID];

            this.Left = currScreen.WorkingArea.Left;
            this.Top = currScreen.WorkingArea.Top;
            this.Width = currScreen.WorkingArea.Width;
            this.Height = currScreen.WorkingArea.Height;

            this.WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Looks up one device. When it is a recorder parent (SourceCh "/ch0"), it returns every
        /// other channel at the same SourceIp and SourcePort instead, ordered by device_id, and
        /// sets iChannels_ to that count; otherwise iChannels_ is 1. For a parent with four child
        /// channels, the result has four rows and iChannels_ is 4.
        /// </summary>
        private DataTable GetSingleDeviceInfo(string strDeviceId)
        {
            string strSQL = string.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id WHERE A.device_id = '{0}'", strDeviceId);
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];
            DataTable dtMultiSource = null;
            iChannels_ = 1;
            if (dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["SourceCh"].ToString() == "/ch0")
                {
                    DataRow dr = dt.Rows[0];
                    strSQL = string.Format("SELECT * FROM privilege_device AS A LEFT JOIN privilege_device_additional AS B ON A.device_id = B.device_id LEFT JOIN avmediaserver AS C ON A.device_id = C.DeviceId LEFT JOIN privilege_device_group AS D ON A.device_group_id = D.device_group_id WHERE C.SourceIp='{0}' AND C.SourcePort='{1}' AND SourceCh!='{2}' ORDER BY A.device_id", dr["SourceIp"].ToString(), dr["SourcePort"].ToString(), "/ch0");
                    dtMultiSource = DA.GetInfoData(strSQL).Tables[0];
                }
            }

            if (dtMultiSource != null)
            {
                iChannels_ = dtMultiSource.Rows.Count;
                dt = dtMultiSource;
            }

            return dt;
        }

        #endregion

        #region "Event Monitor"

        // 檢查事件監看
        private bool GetCurrentSelections(out bool bNeedChangeHover, out int iShowHintIndex)
        {
            // Reads the local selections row and compares it with the previous tick.
            // iShowHintIndex becomes 1 when a PTZ id appears or changes, 2 when it drops back to
            // "0", and otherwise 0. bNeedChangeHover is set when the hovered device id changed.
            // The Pre fields are updated on every call, so each change is reported once.
            bool bResult = false;
            bNeedChangeHover = false;
            iShowHintIndex = 0;

            string strSQL = string.Format("SELECT * FROM avmediaserver");
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];
            if (dt.Rows.Count >= 0)
            {
                bResult = true;
                // 加入保護
                strSQL = string.Format("SELECT * FROM selections");
                dt = LDA.GetInfoData(strSQL).Tables[0];
                // With no selections row, the current ids keep their last values.
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    strCurrentHoverDeviceId = dr["mousehover"].ToString();
                    strCurrentPTZId = dr["ptz"].ToString();
                }

                if (strCurrentPTZId != "0")
                {
                    // 播放框有自動跳出最佳化
                    if (strPrePTZId != strCurrentPTZId)
                    {
                        // 訊息最佳化
                        iShowHintIndex = 1;
                    }
                }
                else
                {
                    // 因為不是 PTZ 類，所以 Index 設定為 2
                    if (strPrePTZId != "0")
                    {
                        // 訊息最佳化
                        iShowHintIndex = 2;
                    }
                }

                // 通知 Channel 需要重新更新 Border Color
                if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                {
                    bNeedChangeHover = true;
                }

                strPreHoverDeviceId = strCurrentHoverDeviceId;
                strPrePTZId = strCurrentPTZId;
            }
            return bResult;
        }

        private void DoCheckEventMonitor()
        {
            // Does nothing while the layout has no event cells.
            if (lstVDEventPlay.Count > 0)
            {
                string strSQL = string.Format("SELECT * FROM av_status_log WHERE rowid > {0} ORDER BY rowid ASC", iEventRowId);
                DataTable dt = DA.GetInfoData(strSQL).Tables[0];
                // Each new av_status_log row, in rowid order, plays its device in the next event
                // cell and restarts that cell's timer. With two event cells and three new rows in
                // one tick, the cells receive them as 0, 1, 0, so the last row wins in cell 0.
                // iEventRowId advances with each row, so no row is played twice.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    DataRow drTargetDevice = dtAllDevice.Rows.Find(dr["device_id"]);

                    lstVDEventPlay[iCuurentPlayId].iEventSecs = 0;
                    lstVDEventPlay[iCuurentPlayId].bIsPause = false;

                    DoPlayTargetVD(lstVDEventPlay[iCuurentPlayId], drTargetDevice);
                    iCuurentPlayId++;
                    if (iCuurentPlayId == lstVDEventPlay.Count)
                        iCuurentPlayId = 0;
                    iEventRowId = Convert.ToInt32(dr["rowid"]);
                }

                // On each tick, every unpaused cell counts up. When the count passes 10, on the
                // eleventh tick after its event, the stream is closed, the decoder is detached and
                // the cell stays paused until the next event attaches it again.
                for (int i = 0; i < lstVDEventPlay.Count; i++)
                {
                    if (!lstVDEventPlay[i].bIsPause)
                        lstVDEventPlay[i].iEventSecs++;
                    if (lstVDEventPlay[i].iEventSecs > 10)
                    {
                        lstVDEventPlay[i].bIsPause = true;
                        lstVDEventPlay[i].DVObj.get_LiveClose(0);
                        lstVDEventPlay[i].DVObj.BeginInit();
                        lstVDEventPlay[i].pVD.Controls.Remove(lstVDEventPlay[i].DVObj);
                        lstVDEventPlay[i].DVObj.EndInit();
                        lstVDEventPlay[i].iEventSecs = 0;
                    }
                }
            }
        }

        #endregion

        #region "Mapping CH"

        private void DoCheckLive()
        {
            bool bNeedChangeHover = false;
            int iShowHintIndex = 0;

            // Cell borders are repainted only when GetCurrentSelections reports that the hovered
            // device changed.
            bool bIsStatusUpdate = GetCurrentSelections(out bNeedChangeHover, out iShowHintIndex);
            if (bIsStatusUpdate)
            {
                if (bNeedChangeHover)
                    DoChangeChannelBorder(strCurrentHoverDeviceId);
            }
        }

        // 是否有需要將背後播放的 Channel 換上前端
        private void DoCheckBackupMappingLive()
        {
            // Runs in three passes. First, for each mapped device of this layout whose
            // avmediaserver row has a non-zero back_id and whose cell is not already on backup, it
            // loads the backup device row, flags the cell to play it and adds the cell to
            // lstBackupPlayCh. Second, each backup cell whose origin row is back to back_id '0' is
            // flagged to replay the origin and queued in lstNeedGoBack. Third, those cells leave
            // the backup list. The tick then plays both lists.
            if (!bIsCheckingMappCh)
            {
                bIsCheckingMappCh = true;

                string strSQL = string.Format("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId WHERE A.nvr_id='{0}' AND B.back_id != '0'", iNVRid);
                DataTable dtBackupMapping = DA.GetInfoData(strSQL).Tables[0];
                if (dtBackupMapping.Rows.Count > 0)
                {
                    for (int i = 0; i < dtBackupMapping.Rows.Count; i++)
                    {
                        DataRow dr = dtBackupMapping.Rows[i];
                        // 需要先確認是否有需要啟用的項目
                        if (lstVDChannelPlay.Where(cv => cv.strDeviceId == dr["DeviceId"].ToString() && cv.strDeviceBackupId == "0").Count() > 0)
                        {
                            // 需要改成備援
                            string strOriginId = dr["DeviceId"].ToString();
                            string strBackupId = dr["back_id"].ToString();
                            strSQL = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id WHERE A.DeviceId = '{0}'", strBackupId);
                            DataTable dtBackupDevice = DA.GetInfoData(strSQL).Tables[0];
                            if (dtBackupDevice.Rows.Count > 0)
                            {
                                // set data to dirty
                                DataRow drBackupCh = dtBackupDevice.Rows[0];
                                ChannelVDPlay cvp = lstVDChannelPlay.Find(cv => { return cv.strDeviceId == strOriginId; });
                                cvp.strDeviceBackupId = strBackupId;
                                cvp.drBackupChInfo = drBackupCh;
                                cvp.bNeedPlay = true;
                                cvp.bIsPlayBackup = true;
                                // The changed strDeviceBackupId makes the Where check above fail
                                // for this cell on later passes.
                                lstBackupPlayCh.Add(cvp);
                            }
                        }
                    }
                }

                // 檢查正在播放的備援 Channel 是否需要先停止
                for (int i = 0; i < lstBackupPlayCh.Count; i++)
                {
                    // 從主 Channel 中找
                    strSQL = string.Format("SELECT * FROM avmediaserver WHERE DeviceId='{0}' AND back_id='0'", lstBackupPlayCh[i].strDeviceId);
                    DataTable dtMainDevice = DA.GetInfoData(strSQL).Tables[0];
                    if (dtMainDevice.Rows.Count > 0)
                    {
                        // 表示主 Channel 要撥放
                        if (!lstNeedGoBack.Contains(lstBackupPlayCh[i]))
                            lstNeedGoBack.Add(lstBackupPlayCh[i]);
                        // DoPlayTargetVD replays the origin and takes the cell off lstNeedGoBack
                        // when it plays.
                        lstBackupPlayCh[i].bNeedPlay = true;
                        lstBackupPlayCh[i].bIsPlayBackup = false;
                        lstBackupPlayCh[i].strDeviceBackupId = "0";
                    }
                }

                // 由播放清單中移除
                for (int i = 0; i < lstNeedGoBack.Count; i++)
                {
                    if (lstBackupPlayCh.Contains(lstNeedGoBack[i]))
                        lstBackupPlayCh.Remove(lstNeedGoBack[i]);
                }

                bIsCheckingMappCh = false;
            }
        }

        #endregion

        #region "Live Play"

        /// <summary>
        /// The hovered cell's decoder gets a 3-pixel margin, so its panel's red background shows as
        /// a frame. All other cells go back to white panels with no margin. The work runs through
        /// UIThreadWork on tlpLive.
        /// </summary>
        private void DoChangeChannelBorder(string strCurrentHover)
        {
            UIThreadWork(tlpLive, () => {
                for (int i = 0; i < lstVDChannelPlay.Count; i++)
                {
                    ChannelVDPlay cvp = lstVDChannelPlay[i];
                    if (cvp.strDeviceId == strCurrentHover)
                    {
                        cvp.DVObj.Margin = new Padding(3);
                        cvp.pVD.BackColor = Color.Red;
                    }
                    else
                    {
                        cvp.pVD.BackColor = Color.White;
                        cvp.DVObj.Margin = new Padding(0);
                    }
                }
            });
        }

        // 播放 lstVDChannelPlay 裡面所有的設備
        private void DoPlayListCh(List<ChannelVDPlay> lstTragetCh)
        {
            // A copy of the list is passed, so later changes to the list do not affect this pass.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((object state) =>
            {
                // DoPlayTargetVD skips cells whose bNeedPlay is clear, so replaying a whole list
                // starts only the cells that were flagged.
                List<ChannelVDPlay> lstCh = (List<ChannelVDPlay>)state;
                for (int i = 0; i < lstCh.Count; i++)
                {
                    ChannelVDPlay cvdp = lstCh[i];
                    DoPlayTargetVD(cvdp);
                }
            }), new List<ChannelVDPlay>(lstTragetCh));
        }

        /// <summary>
        /// From another thread the code is queued with BeginInvoke and runs later, so the caller
        /// cannot rely on its effects yet; on the UI thread it runs at once. Load runs on the UI
        /// thread, so the grid built through this method in DoPlayPreSettingDevice exists before
        /// playing starts.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code();
        }

        /// <summary>
        /// Rebuilds the whole grid: a black outer table of areas, each a table of cells, with one
        /// cell per device row. Every cell gets a black Panel. Rows whose device_id is not "0" also
        /// get a decoder and a ChannelVDPlay, which goes into lstVDEventPlay for device_id "-1" and
        /// into lstVDChannelPlay otherwise. Both lists must exist before this runs.
        /// </summary>
        private void DoSetLayoutByPreSetting()
        {
            lock (syncRoot)
            {
                // 計算 layout
                // 求得本次布局分割數量=相除後的餘數+1
                this.SuspendLayout();
                this.Controls.Remove(tlpLive);

                // 建立 Table Layout 容器
                tlpLive = new TableLayoutPanel();
                tlpLive.BackColor = Color.Black;
                tlpLive.Dock = DockStyle.Fill;
                tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
                tlpLive.Margin = new Padding(0);

                // 計算可以拆分幾島 SubPanel，最多拆分 6 個
                int iPaenlColumns = 1;
                int iPanelRows = 1;

                // Six areas give a 3x2 outer grid and four give 2x2; any other count gives 1x1.
                // Only as many areas as there are outer cells are laid out, so with 2, 3 or 5
                // areas only the first is shown.
                if (lstPlayAreaDevices.Count == 6)
                {
                    iPaenlColumns = 3;
                    iPanelRows = 2;
                }
                else if (lstPlayAreaDevices.Count == 4)
                {
                    iPaenlColumns = 2;
                    iPanelRows = 2;
                }

                tlpLive.ColumnCount = iPaenlColumns;
                for (int i = 0; i < iPaenlColumns; i++) tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, (100f / iPaenlColumns)));
                tlpLive.RowCount = iPanelRows;
                for (int i = 0; i < iPanelRows; i++) tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, (100f / iPanelRows)));

                // 建立分割的 Panel
                int iPlaySubIndex = 0;

                for (int row = 0; row < iPanelRows; row++)
                {
                    for (int col = 0; col < iPaenlColumns; col++)
                    {
                        TableLayoutPanel tlpSubLive = new TableLayoutPanel();
                        tlpSubLive.BackColor = Color.Black;
                        tlpSubLive.Dock = DockStyle.Fill;
                        // 依版型不同設定邊線樣式
                        tlpSubLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                        tlpSubLive.Margin = new Padding(0);

                        int iSubColumns = 1;
                        int iSubRows = 1;
                        // 依據拆分的層數，顯示可用的左右、上下、左層、右層、上層、下層等格式
                        DataTable dt = lstPlayAreaDevices[iPlaySubIndex];
                        int iDeviceCount = dt.Rows.Count;
                        // The inner grid comes from the area's device count. The exact counts 15,
                        // 20, 25 and 30 have fixed shapes, and the ranges round up: 7 devices give
                        // 3x3 with two empty cells, and 10 give 4x3. A count of 0, or one above 16
                        // other than those exact values, keeps 1x1.
                        if (iDeviceCount == 15)
                        {
                            iSubColumns = 3;
                            iSubRows = 5;
                        }
                        else if (iDeviceCount == 20)
                        {
                            iSubColumns = 5;
                            iSubRows = 4;
                        }
                        else if (iDeviceCount == 25)
                        {
                            iSubColumns = 5;
                            iSubRows = 5;
                        }
                        else if (iDeviceCount == 30)
                        {
                            iSubColumns = 6;
                            iSubRows = 5;
                        }
                        else if (iDeviceCount > 12 && iDeviceCount <= 16)
                        {
                            iSubColumns = 4;
                            iSubRows = 4;
                        }
                        else if (iDeviceCount > 9 && iDeviceCount <= 12)
                        {
                            iSubColumns = 4;
                            iSubRows = 3;
                        }
                        else if (iDeviceCount > 6 && iDeviceCount <= 9)
                        {
                            iSubColumns = 3;
                            iSubRows = 3;
                        }
                        else if (iDeviceCount > 4 && iDeviceCount <= 6)
                        {
                            iSubColumns = 3;
                            iSubRows = 2;
                        }
                        else if (iDeviceCount > 1 && iDeviceCount <= 4)
                        {
                            iSubColumns = 2;
                            iSubRows = 2;
                        }
                        else if (iDeviceCount == 1)
                        {
                            iSubColumns = 1;
                            iSubRows = 1;
                        }

                        // A special template overrides the shape. An unknown name clears
                        // strLayoutInfo, which also sends every later area to the plain fill.
                        if (strLayoutInfo.Contains("(3)"))
                        {
                            iSubColumns = 3;
                            iSubRows = 2;
                        } else if (strLayoutInfo.Contains("1-5"))
                        {
                            iSubColumns = 3;
                            iSubRows = 3;
                        } else if (strLayoutInfo.Contains("1-7") || strLayoutInfo.Contains("1-8"))
                        {
                            iSubColumns = 4;
                            iSubRows = 3;
                        } else if (strLayoutInfo.Contains("1-9"))
                        {
                            iSubColumns = 4;
                            iSubRows = 4;
                        } else if (strLayoutInfo.Contains("1-11"))
                        {
                            iSubColumns = 5;
                            iSubRows = 4;
                        } else
                        {
                            strLayoutInfo = "";
                        }

                        tlpSubLive.ColumnCount = iSubColumns;
                        for (int i = 0; i < iSubColumns; i++) tlpSubLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, (100f / iSubColumns)));
                        tlpSubLive.RowCount = iSubRows;
                        for (int i = 0; i < iSubRows; i++) tlpSubLive.RowStyles.Add(new RowStyle(SizeType.Percent, (100f / iSubRows)));

                        // 將此 Panel 加到父容器內
                        tlpLive.Controls.Add(tlpSubLive, col, row);

                        // 依照不同的分割版型，將設備放進去
                        if (strLayoutInfo != "")
                            SetSpecialLayout(dt, tlpSubLive, col, row);
                        else
                        {
                            // The plain fill goes row by row. When the area has fewer rows than
                            // cells, the row read throws before a panel is made, the exception is
                            // logged and those cells stay empty.
                            int iSubIndex = 0;
                            for (int r = 0; r < tlpSubLive.RowCount; r++)
                            {
                                for (int c = 0; c < tlpSubLive.ColumnCount; c++)
                                {
                                    try
                                    {
                                        DataRow dr = dt.Rows[iSubIndex];

                                        Panel pVD = new Panel();
                                        pVD.Dock = DockStyle.Fill;
                                        pVD.Margin = new Padding(0);
                                        pVD.BackColor = Color.Black;
                                        tlpSubLive.Controls.Add(pVD, c, r);

                                        // A device_id of "0" leaves an empty black panel with no
                                        // decoder and no channel entry.
                                        if (dr["device_id"].ToString() != "0")
                                        {
                                            AxVideoDecoderObj vdobj = new AxVideoDecoderLib.AxVideoDecoderObj();

                                            ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();

                                            vdobj.Margin = new Padding(0);
                                            vdobj.Dock = DockStyle.Fill;
                                            // The decoder's Name is the DeviceId, which the
                                            // double-click and status handlers use to find the
                                            // cell.
                                            vdobj.Name = dr["DeviceId"].ToString();

                                            pVD.Controls.Add(vdobj);

                                            ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                                            ChannelVDPlay cvdp = new ChannelVDPlay();
                                            cvdp.pVD = pVD;
                                            cvdp.drOriginChInfo = dr;
                                            cvdp.strDeviceBackupId = "0";
                                            cvdp.tlpSub = tlpSubLive;
                                            cvdp.iRootTableX = col;
                                            cvdp.iRootTableY = row;
                                            cvdp.iTableX = c;
                                            cvdp.iTableY = r;
                                            cvdp.iChannel = GetDevicChNum(dr);
                                            cvdp.strDeviceId = dr["DeviceId"].ToString();
                                            string strMappingCh = "";
                                            if(dr["mapping_ch_id"].ToString() != "-1")
                                                strMappingCh = string.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());
                                            cvdp.strDeviceName = string.Format("{0}Name: {1}", strMappingCh, dr["device_name"].ToString());
                                            if (dr["device_args"] != DBNull.Value)
                                                cvdp.strStreamSource = dr["device_args"].ToString();
                                            cvdp.bNeedPlay = true;
                                            cvdp.bIsPlayBackup = false;
                                            cvdp.DVObj = vdobj;
                                            cvdp.dvObjHigh = null;
                                            // Asks the device over HTTP whether a covered channel
                                            // should still show live; the answer is cached per
                                            // ip:port.
                                            CheckifNeedCover(cvdp);
                                            // An event-monitor cell shows a placeholder image and
                                            // starts paused with its decoder detached.
                                            // DoPlayTargetVD attaches the decoder again when an
                                            // event arrives.
                                            if (dr["device_id"].ToString() == "-1")
                                            {
                                                cvdp.pVD.Controls.Remove(cvdp.DVObj);
                                                cvdp.strDeviceName = "Event Monitor";
                                                cvdp.bIsEventMonitor = true;
                                                cvdp.iEventSecs = 0;
                                                cvdp.bIsPause = true;
                                                cvdp.pVD.BackgroundImage = Properties.Resources.eventtrigger;
                                                cvdp.pVD.BackgroundImageLayout = ImageLayout.Zoom;
                                                lstVDEventPlay.Add(cvdp);
                                            }
                                            else
                                                lstVDChannelPlay.Add(cvdp);
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        Debug.WriteLine(exp.Message);
                                        Debug.WriteLine(exp.Source);
                                        Debug.WriteLine(exp.StackTrace);
                                    }
                                    iSubIndex++;
                                }
                            }
                        }
                        iPlaySubIndex++;
                    }
                }
                this.Controls.Add(tlpLive);
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Places one area's devices in a template. Each SetLayoutCell call takes the next row and
        /// gives the column span, row span, column and row. "(3)": a 2x2 tile and two singles on
        /// the right (3 devices). "1-5": 2x2, two on the right, three along the bottom (6). "1-7":
        /// 2x2, four on the right, a 2x1 and two singles below (8). "1-8": 2x2, four on the right,
        /// four below (9). "1-9": a 2x3 tile, a 2x1, two, two, then four below (10). "1-11": 3x3,
        /// six on the right, five below (12).
        /// </summary>
        private void SetSpecialLayout(DataTable dt, TableLayoutPanel tlpSubLive, int j, int i)
        {
            int iSubIndex = 0;
            if (strLayoutInfo.Contains("(3)"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 2, 0, 0, i, j); iSubIndex++;
                // normal
                for (int x = 0; x < 2; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, 2, x, i, j); iSubIndex++;
                }
            }
            else if (strLayoutInfo.Contains("1-5"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 2, 0, 0, i, j);
                iSubIndex++;
                // 最右邊
                for (int x = 0; x < 2; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, 2, x, i, j); iSubIndex++;
                }
                // 最下面
                for (int x = 0; x < 3; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 2, i, j); iSubIndex++;
                }
            }
            else if (strLayoutInfo.Contains("1-7"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 2, 0, 0, i, j);
                iSubIndex++;
                // 右上兩個
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 0, i, j); iSubIndex++;
                }
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 1, i, j); iSubIndex++;
                }
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 1, 0, 2, i, j);
                iSubIndex++;
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 2, i, j); iSubIndex++;
                }
            }
            else if (strLayoutInfo.Contains("1-8"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 2, 0, 0, i, j);
                iSubIndex++;
                // 右上兩個
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 0, i, j); iSubIndex++;
                }
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 1, i, j); iSubIndex++;
                }
                for (int x = 0; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 2, i, j); iSubIndex++;
                }
            }
            else if (strLayoutInfo.Contains("1-9"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 3, 0, 0, i, j);
                iSubIndex++;
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 2, 1, 2, 0, i, j);
                iSubIndex++;
                // 右上兩個
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 1, i, j); iSubIndex++;
                }
                for (int x = 2; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 2, i, j); iSubIndex++;
                }
                for (int x = 0; x < 4; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 3, i, j); iSubIndex++;
                }
            }
            else if (strLayoutInfo.Contains("1-11"))
            {
                SetLayoutCell(dt, iSubIndex, tlpSubLive, 3, 3, 0, 0, i, j);
                iSubIndex++;
                // 右上兩個
                for (int x = 3; x < 5; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 0, i, j); iSubIndex++;
                }
                for (int x = 3; x < 5; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 1, i, j); iSubIndex++;
                }
                for (int x = 3; x < 5; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 2, i, j); iSubIndex++;
                }
                for (int x = 0; x < 5; x++)
                {
                    SetLayoutCell(dt, iSubIndex, tlpSubLive, 1, 1, x, 3, i, j); iSubIndex++;
                }
            }
        }

        /// <summary>
        /// Sets up a cell the same way as the plain fill in DoSetLayoutByPreSetting, and adds
        /// column and row spans. A missing row throws at the row read, is logged, and leaves that
        /// slot without a panel.
        /// </summary>
        private void SetLayoutCell(DataTable dt, int iSubIndex, TableLayoutPanel tlpSubLive, int colspan, int rowspan, int n, int m, int j, int i)
        {
            try
            {
                DataRow dr = dt.Rows[iSubIndex];

                Panel pVD = new Panel();
                pVD.Dock = DockStyle.Fill;
                pVD.Margin = new Padding(0);
                pVD.BackColor = Color.Black;
                tlpSubLive.Controls.Add(pVD, n, m);
                tlpSubLive.SetColumnSpan(pVD, colspan);
                tlpSubLive.SetRowSpan(pVD, rowspan);

                if (dr["device_id"].ToString() != "0")
                {
                    AxVideoDecoderObj vdobj = new AxVideoDecoderLib.AxVideoDecoderObj();

                    ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();

                    vdobj.Margin = new Padding(0);
                    vdobj.Dock = DockStyle.Fill;
                    vdobj.Name = dr["DeviceId"].ToString();

                    pVD.Controls.Add(vdobj);

                    ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                    ChannelVDPlay cvdp = new ChannelVDPlay();
                    cvdp.pVD = pVD;
                    cvdp.drOriginChInfo = dr;
                    cvdp.strDeviceBackupId = "0";
                    cvdp.tlpSub = tlpSubLive;
                    cvdp.iRootTableX = j;
                    cvdp.iRootTableY = i;
                    cvdp.iTableX = n;
                    cvdp.iTableY = m;
                    cvdp.iChannel = GetDevicChNum(dr);
                    cvdp.strDeviceId = dr["DeviceId"].ToString();
                    string strMappingCh = "";
                    if (dr["mapping_ch_id"].ToString() != "-1")
                        strMappingCh = string.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());
                    cvdp.strDeviceName = string.Format("{0}Name: {1}", strMappingCh, dr["device_name"].ToString());
                    if (dr["device_args"] != DBNull.Value)
                        cvdp.strStreamSource = dr["device_args"].ToString();
                    cvdp.bNeedPlay = true;
                    cvdp.bIsPlayBackup = false;
                    cvdp.DVObj = vdobj;
                    cvdp.dvObjHigh = null;
                    CheckifNeedCover(cvdp);
                    if (dr["device_id"].ToString() == "-1")
                    {
                        cvdp.pVD.Controls.Remove(cvdp.DVObj);
                        cvdp.strDeviceName = "Event Monitor";
                        cvdp.bIsEventMonitor = true;
                        cvdp.iEventSecs = 0;
                        cvdp.bIsPause = true;
                        cvdp.pVD.BackgroundImage = Properties.Resources.eventtrigger;
                        cvdp.pVD.BackgroundImageLayout = ImageLayout.Zoom;
                        lstVDEventPlay.Add(cvdp);
                    }
                    else
                        lstVDChannelPlay.Add(cvdp);
                }

            }
            catch (Exception exp)
            {
                Debug.WriteLine(exp.Message);
                Debug.WriteLine(exp.Source);
                Debug.WriteLine(exp.StackTrace);
            }
        }

        /// <summary>
        /// Looks up ip:port in htCheckedUriStatus. On a miss, it requests /cgi-bin/guest/Login.cgi
        /// with the row's credentials and a 1000 ms response timeout, scans the reply line by line
        /// for "Supervisor-Covert-Unlock=" and takes the text after '='. Only "ON" caches true; any
        /// other value, a missing line or any failure caches false for the rest of the form's life.
        /// It runs on the UI thread during layout, so each new unreachable host can stall the
        /// layout for up to the timeout.
        /// </summary>
        public void CheckifNeedCover(ChannelVDPlay cvp)
        {
            string strUri = string.Format("{0}:{1}", cvp.drOriginChInfo["SourceIp"].ToString(), cvp.drOriginChInfo["SourcePort"].ToString());

            if (!htCheckedUriStatus.ContainsKey(strUri))
            {
                string strResponse = "OFF";
                bool bIsNeedShowLive = false;
                try
                {
                    // Now, login
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    string strLoginLiveUri = string.Format("http://{0}/cgi-bin/guest/Login.cgi", strUri);
                    System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)WebRequest.Create(strLoginLiveUri);
                    request.Timeout = 1000;
                    request.KeepAlive = false;
                    request.Method = "GET";
                    request.Credentials = new NetworkCredential(cvp.drOriginChInfo["SourceUserId"].ToString(), cvp.drOriginChInfo["SourceUserPw"].ToString());

                    System.Net.HttpWebResponse myResp = (System.Net.HttpWebResponse)request.GetResponse();
                    System.IO.StreamReader sr = new System.IO.StreamReader(myResp.GetResponseStream(), System.Text.Encoding.UTF8);
                    string strResult = sr.ReadToEnd();

                    if (strResult != "")
                    {
                        string[] arrResult = strResult.Split('\n');
                        for (int i = 0; i < arrResult.Length; i++)
                        {
                            if (arrResult[i].Contains("Supervisor-Covert-Unlock="))
                            {
                                strResponse = arrResult[i].Split('=')[1];
                                break;
                            }
                        }
                    }

                    myResp.Close();
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", exp.Message));
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", exp.Source));
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", exp.StackTrace));
                }

                if (strResponse == "ON")
                    bIsNeedShowLive = true;
                else
                    bIsNeedShowLive = false;

                htCheckedUriStatus.Add(strUri, bIsNeedShowLive);
            }

            cvp.bCoverNeedShowLive = Convert.ToBoolean(htCheckedUriStatus[strUri]);
        }

        /// <summary>
        /// Only NVR, DVR or multicast rows carry a channel: "/ch12" gives 12. Other rows give 0. An
        /// empty or non-numeric remainder makes Convert.ToInt32 throw.
        /// </summary>
        private int GetDevicChNum(DataRow dr)
        {
            int iChNum = 0;
            // 解決不帶 ch 的設備 id error
            if (dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1" || dr["is_multicast"].ToString() == "1")
                iChNum = Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", ""));

            return iChNum;
        }

        #endregion

        #region "Device Play"

        /// <summary>
        /// Builds an rtsp URI on the device's ip:port. "CIF" selects the mobile path, while "D1" or
        /// any other value selects the pc path; both end in ch and the channel number.
        /// </summary>
        private Uri GetDeviceRTSPPathFromResolution(DataRow drDeviceInfo, string strRes)
        {
            int iCH = GetDevicChNum(drDeviceInfo);
            Uri deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));

            if (strRes == "D1")
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            else if (strRes == "CIF")
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));

            return deviceUri;
        }

        /// <summary>
        /// A count of 1 maps to the record path, and every other count, including 0 or a negative
        /// one, maps to the pc path. For channel 2 of a recorder with iChannels 1, the path is
        /// /live/video/h264/record/ch2.
        /// </summary>
        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels)
        {
            int iCH = GetDevicChNum(drDeviceInfo);
            Uri deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            if (iChannels == 1)
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/record/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            else if (iChannels > 1 && iChannels <= 16)
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            else if (iChannels > 16)
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));

            return deviceUri;

        }

        /// <summary>
        /// Returns the pc path when bDefaultValue is true or the channel is 0. Otherwise 1 channel
        /// gives the record path, 2 to 36 channels the pc path, and more than 36 the mobile path.
        /// </summary>
        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels, bool bDefaultValue)
        {
            int iCH = GetDevicChNum(drDeviceInfo);
            Uri deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            if (!bDefaultValue)
            {
                if (iCH != 0)
                {
                    if (iChannels == 1)
                        deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/record/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                    else if (iChannels > 1 && iChannels <= 36)
                        deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                    else if (iChannels > 36)
                        deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                }
            }

            return deviceUri;
        }

        /// <summary>
        /// The cases are tested in order. A DVR on channel 0 gets the bare /live/video/h264 path. A
        /// non-null StreamingURL is used as the path, with a leading '/' added if missing. A plain
        /// camera gets /live/h264/VGA, an NVR on channel 0 gets pc/ch1, and everything else gets
        /// pc/ch plus its channel.
        /// </summary>
        private Uri GetDeviceRTSP(DataRow drDeviceInfo)
        {
            Uri deviceUri;
            int iCH = GetDevicChNum(drDeviceInfo);
            if (drDeviceInfo["is_DVR"].ToString() == "1" && iCH == 0)
            {
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["StreamingURL"] != DBNull.Value)
            {
                string strHttpSuffix = drDeviceInfo["StreamingURL"].ToString();
                if (!strHttpSuffix.StartsWith("/"))
                    strHttpSuffix = "/" + strHttpSuffix;
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], strHttpSuffix));
            }

            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/h264/VGA", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1" && iCH == 0)
            {
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else
            {
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            }

            return deviceUri;
        }

        /// <summary>
        /// Path used by DoPlayTargetVD when no proxy applies. DVR: channel 0 gets /live/video/h264
        /// if all-in-one and /live/h264/pc/ch0 otherwise; other channels get /live/h264/pc/chN.
        /// NVR: /live/video/chN, with channel 0 mapped to ch1. Plain camera: /live/h264 for the
        /// listed device_info values or group 14, /live/video/profile2 when device_args mentions
        /// Profile, and /live/h264/VGA otherwise. Rows whose flags are neither 0 nor 1 get
        /// /live/video/h264/pc/chN.
        /// </summary>
        private Uri DeviceRTSP(DataRow drDeviceInfo)
        {
            Uri deviceUri;
            int iCH = GetDevicChNum(drDeviceInfo);

            if (drDeviceInfo["is_DVR"].ToString() == "1")
            {
                if (iCH == 0)
                {
                    if (drDeviceInfo["is_allinone"].ToString() == "1")
                    {
                        deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                    }
                    else
                    {
                        deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/h264/pc/ch0", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                    }
                }
                else
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                }
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1")
            {
                if (iCH == 0)
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                }
                else
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
                }
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                if (drDeviceInfo["device_info"].ToString().Contains("80X") || drDeviceInfo["device_info"].ToString().Contains("AVN362") || drDeviceInfo["device_group_id"].ToString() == "14")
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                }
                else if (drDeviceInfo["device_args"].ToString().Contains("Profile"))
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/profile2", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                }
                else
                {
                    deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/h264/VGA", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                }
            }
            else
            {
                deviceUri = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCH));
            }

            return deviceUri;
        }

        #endregion

        #region "UI"

        private void SetCurrentPosSize()
        {
            // Stores "x,y,width,height" in layout_pos for this user. A minimized window reports a
            // large negative location, and the X > -10 test keeps that from being saved.
            if (this.Location.X > -10)
            {
                string strValue = string.Format("{0},{1},{2},{3}", Location.X.ToString(), Location.Y.ToString(), this.Size.Width, this.Size.Height);

                string strSQL = string.Format("UPDATE privilege_controller_user SET layout_pos='{0}' WHERE user_controller_id = '{1}'", strValue, strUserId_);
                DA.UpdateInfoData(strSQL);
            }
        }

        private void ResetPosSize()
        {
            string strSQL = string.Format("UPDATE privilege_controller_user SET layout_pos='{0}' WHERE user_controller_id = '{1}'", "", strUserId_);
            DA.UpdateInfoData(strSQL);
        }

        // 直接播放要使用的設備
        private void DoPlayPreSettingDevice()
        {
            // Loads the layout from nvr_setting and fills lstPlayAreaDevices and DictProxy. It
            // then creates the cell lists, builds the grid, runs the backup scan and starts every
            // channel. play_path is a comma list of device counts per area, read in order from the
            // mapping rows: "4,9" gives area 0 rows 0 to 3 and area 1 rows 4 to 12. A non-numeric
            // part throws.
            string strSQL = string.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", iNVRid.ToString());
            DataTable dtNVROutput = DA.GetInfoData(strSQL).Tables[0];
            if (dtNVROutput.Rows.Count > 0)
            {
                DataRow drNVROutput = dtNVROutput.Rows[0];
                string[] strArrPlayPath = drNVROutput["play_path"].ToString().Split(',');
                string[] strArrPlayArgs = drNVROutput["play_args"].ToString().Split(',');

                // 取得 是否有使用特殊模式
                if (drNVROutput["nvr_info"] != DBNull.Value && drNVROutput["nvr_info"].ToString().Contains("Special Template"))
                {
                    // An nvr_info such as "Special Template 1-5" yields its third space-separated
                    // word, here "1-5". Shorter text leaves strLayoutInfo unchanged.
                    if (drNVROutput["nvr_info"].ToString().Split(' ').Length > 2)
                    {
                        strLayoutInfo = drNVROutput["nvr_info"].ToString().Split(' ')[2];
                    }
                }

                int iSearchIndex = 0;
                for (int i = 0; i < strArrPlayPath.Length; i++)
                {
                    int iCount = Convert.ToInt32(strArrPlayPath[i]);
                    // The PARENT join attaches to each channel the id of its DVR or NVR parent
                    // (SourceCh "/ch0"). The parent is on the same ip and either has the same port
                    // or, through the direct-device row, a port range reaching 16 above it.
                    // Proxies for recorder channels are matched by that parent_id.
                    strSQL = string.Format("SELECT *, PARENT.DeviceId AS parent_id FROM nvr_camera_mapping AS NVR LEFT JOIN privilege_device AS DEV ON NVR.device_id = DEV.device_id LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id LEFT JOIN avmediaserver AS AVM ON NVR.device_id = AVM.DeviceId LEFT JOIN privilege_device_camera_direct AS DIRECT ON AVM.DeviceId = DIRECT.DeviceId LEFT JOIN(SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND(is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND(AVM.SourcePort = PARENT.SourcePort OR(DIRECT.SourcePort >= PARENT.SourcePort AND DIRECT.SourcePort <= PARENT.SourcePort + 16)) WHERE NVR.nvr_id='{0}' ORDER BY NVR.rowid ASC LIMIT {1}, {2}", iNVRid.ToString(), iSearchIndex, iCount);
                    DataTable dtLST = DA.GetInfoData(strSQL).Tables[0];
                    iSearchIndex += iCount;
                    iTotalChs += iCount;
                    lstPlayAreaDevices.Add(dtLST);

                    // Get Proxy Server Struct
                    List<Proxy> listProxy = new List<Proxy>();
                    listProxy.Clear();
                    // The proxy table is read again for each area, and each row becomes a Proxy
                    // holding its address, credentials, suffix, source path and resolution level.
                    strSQL = "SELECT proxy_server.DeviceID, Proxy_IP, Proxy_Port, Proxy_Account, Proxy_Password, Proxy_Suffix, Suffix_Source, Resolution_level FROM proxy_stream LEFT JOIN proxy_server ON ServerKey = proxy_server.Key";
                    DataSet dsProxy = DA.GetInfoData(strSQL);
                    if (dsProxy.Tables.Count > 0)
                    {
                        DataTable dtProxy = dsProxy.Tables[0];
                        for (int j = 0; j < dtProxy.Rows.Count; j++)
                        {
                            DataRow drProxy = dtProxy.Rows[j];
                            listProxy.Add(new Proxy(drProxy["DeviceID"].ToString(), drProxy["Proxy_IP"].ToString(), drProxy["Proxy_Port"].ToString(), drProxy["Proxy_Account"].ToString(), drProxy["Proxy_Password"].ToString(), drProxy["Proxy_Suffix"].ToString(), drProxy["Suffix_Source"].ToString(), drProxy["Resolution_level"].ToString()));
                        }
                    }

                    foreach (DataRow drPlayDevice in dtLST.Rows)
                    {
                        if (drPlayDevice["is_NVR"].ToString() == "1" || drPlayDevice["is_DVR"].ToString() == "1")
                        {
                            // A recorder channel matches the parent's proxy whose Source, split on
                            // '/', has "ch" plus this channel's number at index 4. For example,
                            // "/live/video/h264/ch3" splits into "", "live", "video", "h264",
                            // "ch3" and matches SourceCh "/ch3". A Source with fewer segments
                            // throws inside Find.
                            Proxy proxy = listProxy.Find(pxy => pxy.Id == drPlayDevice["parent_id"].ToString() && pxy.Source.Split('/')[4].Replace("ch", "") == drPlayDevice["SourceCh"].ToString().Substring(3));
                            if (proxy != null)
                            {
                                proxy.SuffixPc = proxy.Suffix;
                                DictProxy[drPlayDevice["device_id"].ToString()] = proxy;
                            }
                            else
                                DictProxy[drPlayDevice["device_id"].ToString()] = null;
                        }
                        else
                        {
                            // A camera needs a proxy whose Resolution is "1"; its suffix becomes
                            // the pc path. Resolutions "0" and "2" supply the record and mobile
                            // suffixes, each falling back to the "1" suffix. The stored Proxy is
                            // the listProxy object itself, so these suffixes are set on that
                            // object.
                            Proxy proxy = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "1");
                            if (proxy != null)
                            {
                                proxy.SuffixPc = proxy.Suffix;
                                DictProxy[drPlayDevice["device_id"].ToString()] = proxy;

                                // Record
                                Proxy proxyRecord = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "0");
                                if (proxyRecord != null)
                                    DictProxy[drPlayDevice["device_id"].ToString()].SuffixRecord = proxyRecord.Suffix;
                                else
                                    DictProxy[drPlayDevice["device_id"].ToString()].SuffixRecord = proxy.Suffix;

                                // Mobile
                                Proxy proxyMobile = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "2");
                                if (proxyMobile != null)
                                    DictProxy[drPlayDevice["device_id"].ToString()].SuffixMobile = proxyMobile.Suffix;
                                else
                                    DictProxy[drPlayDevice["device_id"].ToString()].SuffixMobile = proxy.Suffix;
                            }
                            else
                                DictProxy[drPlayDevice["device_id"].ToString()] = null;
                        }
                    }
                }

                // iChannels_ becomes the total device count of all areas, for example 13 for
                // "4,9".
                iChannels_ = iSearchIndex;
            }

            lstVDChannelPlay = new List<ChannelVDPlay>();
            lstVDEventPlay = new List<ChannelVDPlay>();

            // The lists are recreated before the grid fills them. Load runs on the UI thread, so
            // the grid is built synchronously here.
            UIThreadWork(this, () =>
            {
                DoSetLayoutByPreSetting();
            });

            // 檢查是否有備援 streaming 啟動
            DoCheckBackupMappingLive();

            // Starts each channel cell on the thread pool; cells that the backup scan just flagged
            // play their backup device.
            DoPlayListCh(lstVDChannelPlay);
        }

        /// <summary>
        /// Duplex named-pipe channel to the local message service. MoveSelectedOne,
        /// AddHighResStream, RemoveHighResStream and FormClosing send through messageService when
        /// Load has connected it.
        /// </summary>
        private void ConnectMessageService()
        {
            messageCallback = new MessageCallback();
            instanceContext = new InstanceContext(messageCallback);
            pipeFactory = new DuplexChannelFactory<IMessageService>(instanceContext, new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/CMSMessageService"));
            messageService = pipeFactory.CreateChannel();
            // Any failure here propagates to Load, which leaves messageService null so that every
            // send is skipped.
            messageService.Connect();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+S takes a snapshot. KeyPreview lets the form see the key first, and
            // SuppressKeyPress keeps it from reaching the focused control.
            if (e.Control && e.KeyCode == Keys.S)
            {
                e.SuppressKeyPress = true;
                DoSnapshot();
            }
        }

        /// <summary>
        /// Read again on every snapshot, so a changed path applies at once; without a row, the last
        /// path stays.
        /// </summary>
        private void DoGetSnapshotSetting()
        {
            string strSQL = string.Format("SELECT * FROM remote_setting");
            DataTable dt = LDA.GetInfoData(strSQL).Tables[0];
            if (dt.Rows.Count > 0)
            strSnapshotRootPath_ = dt.Rows[0]["snap_path"].ToString();
        }

        /// <summary>
        /// Saves the current frame of every cell in lstVDChannelPlay into a new folder under
        /// PredefinedLiveView, named by date and time. Each file is named deviceId_name_ffff.jpg,
        /// where ffff is ten-thousandths of a second. Nothing is saved while the path is empty, and
        /// a failed folder creation is only logged.
        /// </summary>
        private void DoSnapshot()
        {
            DoGetSnapshotSetting();

            if (strSnapshotRootPath_ != "")
            {
                string strPath = string.Format("{0}\\PredefinedLiveView\\{1}\\", strSnapshotRootPath_, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));
                if (!System.IO.Directory.Exists(strPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(strPath);
                    }
                    catch (Exception exp)
                    {
                        Debug.WriteLine(exp.Message);
                    }
                }

                for (int i = 0; i < lstVDChannelPlay.Count; i++)
                {
                    lstVDChannelPlay[i].DVObj.get_SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}.jpg", strPath, lstVDChannelPlay[i].strDeviceId,lstVDChannelPlay[i].drOriginChInfo["device_name"], DateTime.Now.ToString("ffff")), 0);
                }
            }
        }

        #endregion

        private void FixedVDPlayer_Move(object sender, EventArgs e)
        {
            SetCurrentPosSize();
        }

        /// <summary>
        /// Runs on a pool thread. AddHighResStream calls it once per cell, when the HD decoder is
        /// first created. It uses the backup row when the cell is on backup, configures the HD
        /// decoder for the proxy's record-suffix stream at HD1080P over ConnectionHighType_, and
        /// opens it with the proxy's credentials. The row's device_id must have a non-null
        /// DictProxy entry.
        /// </summary>
        private void DoPlayHighRes(ChannelVDPlay cvdp)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((state) => {
                ChannelVDPlay cvdpTemp = (ChannelVDPlay)state;

                DataRow drTargetCh = cvdpTemp.drOriginChInfo;
                if (drTargetCh != null)
                {
                    if (cvdpTemp.bNeedPlay)
                    {
                        if (cvdpTemp.bIsPlayBackup)
                        {
                            if (cvdpTemp.drBackupChInfo != null)
                                drTargetCh = cvdpTemp.drBackupChInfo;
                        }
                        else
                        {
                            if (lstNeedGoBack.Contains(cvdpTemp))
                                lstNeedGoBack.Remove(cvdpTemp);
                        }
                    }
                }

                // The HD decoder's Name is the device_id, which vdobjHigh_OnLButtonDblClk and
                // vdobjHigh_OnLiveInfo use to find the cell.
                AxVideoDecoderObj vdobj = cvdp.dvObjHigh;
                vdobj.Name = drTargetCh["device_id"].ToString();
                vdobj.CreateControl();
                vdobj.get_LiveClose(0);
                vdobj.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobjHigh_OnLiveInfo);
                vdobj.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(vdobjHigh_OnLButtonDblClk);

                // 設定連接模式
                if (drTargetCh["is_multicast"].ToString() != "1")
                    ConnectionHighType_ = "TCP";

                // A non-empty StreamingState other than "0" wins over the TCP choice above.
                if (drTargetCh["StreamingState"].ToString() != "" && drTargetCh["StreamingState"].ToString() != "0")
                    ConnectionHighType_ = drTargetCh["StreamingState"].ToString();

                // 新版串流的協定
                vdobj.get_SetTransferMethod(0, ConnectionHighType_);
                vdobj.get_SetReceiveBufferSize(0, 0, (819200));
                vdobj.get_SetTimeout(0, (short)1, 6000);
                vdobj.get_SetStreamFormat(0, "H264");

                // OSD
                vdobj.get_SetResolution(0, "HD1080P");
                vdobj.get_SetMobilePath(0, 2);
                vdobj.get_SetChannelTitle(0, cvdpTemp.strDeviceName + " - HD");
                vdobj.get_SetAutoRelogin(0, 3, 3000);
                vdobj.get_ShowErrorMsg(0, 0, 0);

                if (drTargetCh["is_PTZ"].ToString() == "1")
                    vdobj.get_SetCacheTime(0, 0);

                string strId = drTargetCh["device_id"].ToString();


                // SuffixRecord comes from the proxy whose Resolution is "0", or from the "1"
                // suffix when there is none.
                vdobj.get_SetRtspPath(0, string.Format("rtsp://{0}:{1}{2}", DictProxy[strId].Ip, DictProxy[strId].Port, DictProxy[strId].SuffixRecord));
                vdobj.get_SetSingleChannel(0, GetDevicChNum(drTargetCh));

                // Media Server
                vdobj.get_SetLiveConfig(0, 8, 0, 1, 1);
                vdobj.get_SetLiveConfig(0, 9, 1, 0, 0);

                // set software_decoding
                if (isSoftwareDecoding)
                {
                    vdobj.get_SetLiveConfig(0, 11, 1, 0, 0);
                }

                vdobj.get_SetLiveConfig(0, 12, 1, 0, 0);

                vdobj.get_LiveOpen(0, DictProxy[strId].Ip, int.Parse(DictProxy[strId].Port), DictProxy[strId].Account, DictProxy[strId].Password);
            }), cvdp);
        }

        private void vdobjHigh_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            // 事件發生，移除 VD 播放控制點，將其放回原位，並通知前一頁資訊
            ChannelVDPlay cpDevice = lstVDChannelPlay.Find(cvdp => { return cvdp.strDeviceId == ((AxVideoDecoderObj)sender).Name; });
            // Double-clicking the HD picture returns the enlarged cell to the grid.
            RemoveHighResStream(cpDevice);
        }

        private void vdobjHigh_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            // Acts while the HD stream has not yet taken over, one cell is enlarged, and this
            // decoder belongs to that cell. It hides the cell's D1 decoder and then unsubscribes,
            // so it acts once per HD decoder; later enlargements hide D1 directly in
            // AddHighResStream.
            if (!bIsFullHD)
            {
                UIThreadWork(this, () => {
                    if (bIsOne)
                    {
                        if (strCurrentHDDeviceId == ((AxVideoDecoderObj)sender).Name)
                        {
                            HideD1(((AxVideoDecoderObj)sender).Name);
                            ((AxVideoDecoderObj)sender).OnLiveInfo -= new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobjHigh_OnLiveInfo);
                        }
                    }
                });
            }
        }

        private void HideD1(string strDeviceId)
        {
            // Detaches the cell's D1 decoder from its panel so that only the HD decoder shows, and
            // marks bIsFullHD.
            this.SuspendLayout();
            ChannelVDPlay cpDevice = lstVDChannelPlay.Find(cvdp => { return cvdp.strDeviceId == strDeviceId; });
            cpDevice.pVD.Controls.Remove(cpDevice.DVObj);
            bIsFullHD = true;
            this.ResumeLayout(false);
        }

        private bool DoCheckDeviceIsSingle(DataRow dr, out int iCHs)
        {
            // Returns true only for a "/ch0" row whose ip:port has at most one avmediaserver row,
            // and iCHs returns that count. A non-"/ch0" row gives false with iCHs 1. A parent with
            // three rows at its address gives false and 3.
            bool bResult = true;
            iCHs = 1;
            if (dr["SourceCh"].ToString() != "/ch0")
                bResult = false;
            else
            {
                string strSQL = string.Format("SELECT COUNT(*) FROM avmediaserver WHERE SourceIp='{0}' AND SourcePort='{1}'", dr["SourceIp"].ToString(), dr["SourcePort"].ToString());
                DataTable dt = DA.GetInfoData(strSQL).Tables[0];
                iCHs = Convert.ToInt32(dt.Rows[0][0]);

                if (iCHs > 1)
                    bResult = false;
            }
            return bResult;
        }

        // 當出現 Too many users login 時
        private void DoRemoveVDObj(AxVideoDecoderObj vdobj, string strStatus)
        {
            // Channel cells are found by decoder Name. Otherwise the decoder object itself is
            // matched among event cells, whose strDeviceId does not follow the event's device.
            ChannelVDPlay cvd = lstVDChannelPlay.Find(cvdp => { return cvdp.strDeviceId == vdobj.Name; }) ?? lstVDEventPlay.Find(cvdp => cvdp.DVObj == vdobj);

            // The decoder is hidden and the panel shows the too-many-users image or, for any other
            // status, the video-loss image.
            UIThreadWork(this, () => {
                vdobj.Visible = false;
                if (strStatus.Contains("Too many user login"))
                {
                    cvd.pVD.BackgroundImage = FixedMonitor.Properties.Resources.too_many_users;
                }
                else
                {
                    cvd.pVD.BackgroundImage = FixedMonitor.Properties.Resources.vloss;
                }
                cvd.pVD.BackgroundImageLayout = ImageLayout.Zoom;
            });
        }

        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            // Only statuses that begin with "Status=Login fail" are acted on.
            if (e.theInfo.StartsWith("Status=Login fail"))
                DoRemoveVDObj((AxVideoDecoderObj)sender, e.theInfo);
        }

        private void vdobj_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            AxVideoDecoderObj vdobj = (AxVideoDecoderObj)sender;
            ChannelVDPlay cpDevice = lstVDChannelPlay.Find(cvdp => { return cvdp.strDeviceId == vdobj.Name; }) ?? lstVDEventPlay.Find(cvdp => cvdp.DVObj == vdobj);

            DataRow dr = cpDevice.drOriginChInfo;
            // When media-server streaming is on, the device has a proxy and it is a plain camera,
            // a separate HD stream is shown. Otherwise the cell itself moves to fill the form or
            // moves back.
            if (isMediaServer && DictProxy[dr["device_id"].ToString()] != null && dr["is_NVR"].ToString() == "0" && dr["is_DVR"].ToString() == "0")
            {
                AddHighResStream(cpDevice);
            }
            else
            {
                MoveSelectedOne(cpDevice);
            }
        }

        private void MoveSelectedOne(ChannelVDPlay cpDevice)
        {
            // Toggles between the grid and one cell. Adding pVD to the form takes it out of its
            // sub table, since a control has one parent; going back re-adds it at its stored cell.
            // The front end is told the device's new state. Without a media server, the device is
            // asked to change stream after bIsOne already holds the new state.
            if (!bIsOne)
            {
                this.Controls.Remove(tlpLive);
                this.Controls.Add(cpDevice.pVD);

                bIsOne = true;
                // 紀錄目前是哪一台設備
                strCurrentHDDeviceId = cpDevice.strDeviceId;

                // 通知前端
                messageService?.SendMessage(string.Format("OnChannelHighRes={0}", cpDevice.strDeviceId));
            }
            else if (bIsOne)
            {
                this.Controls.Remove(cpDevice.pVD);
                cpDevice.tlpSub.Controls.Add(cpDevice.pVD, cpDevice.iTableX, cpDevice.iTableY);

                this.Controls.Add(tlpLive);
                bIsOne = false;

                // 通知前端
                messageService?.SendMessage(string.Format("OnChannelMedRes={0}", cpDevice.strDeviceId));
            }

            if (!isMediaServer)
            {
                SetHighMedRes(cpDevice);
            }
        }

        private void AddHighResStream(ChannelVDPlay cpDevice)
        {
            strCurrentHDDeviceId = cpDevice.strDeviceId;

            // The first enlargement creates the HD decoder in the panel and starts it; the D1
            // picture stays until the HD stream reports live info. Later enlargements hide D1 at
            // once and re-add the existing HD decoder without reopening its stream.
            if (cpDevice.dvObjHigh == null)
            {
                cpDevice.dvObjHigh = new AxVideoDecoderObj();

                cpDevice.dvObjHigh.Margin = new Padding(0);
                cpDevice.dvObjHigh.Dock = DockStyle.Fill;
                cpDevice.pVD.Controls.Add(cpDevice.dvObjHigh);

                this.Controls.Remove(tlpLive);
                this.Controls.Add(cpDevice.pVD);

                DoPlayHighRes(cpDevice);
            }
            else
            {
                HideD1(cpDevice.strDeviceId);
                cpDevice.pVD.Controls.Add(cpDevice.dvObjHigh);
                this.Controls.Remove(tlpLive);
                this.Controls.Add(cpDevice.pVD);
            }

            bIsOne = true;

            // 通知前端
            messageService?.SendMessage(string.Format("OnChannelHighRes={0}", cpDevice.strDeviceId));
        }

        private void RemoveHighResStream(ChannelVDPlay cpDevice)
        {
            // Reverses AddHighResStream: it removes the HD decoder, puts the panel back at its
            // cell, re-adds the D1 decoder and clears both enlargement flags.
            cpDevice.pVD.Controls.Remove(cpDevice.dvObjHigh);

            this.Controls.Remove(cpDevice.pVD);
            cpDevice.tlpSub.Controls.Add(cpDevice.pVD, cpDevice.iTableX, cpDevice.iTableY);
            this.Controls.Add(tlpLive);
            bIsFullHD = false;
            bIsOne = false;

            cpDevice.pVD.Controls.Add(cpDevice.DVObj);

            // 通知前端
            messageService?.SendMessage(string.Format("OnChannelMedRes={0}", cpDevice.strDeviceId));
        }

        private void SetHighMedRes(ChannelVDPlay cpDevice)
        {
            // Sends SET_PARAMETER through the D1 decoder to switch the device stream according to
            // bIsOne. Recorders use video_source with RECORD or PC plus CH; Profile cameras use
            // profile 1 or 2; ResolutionIndependent cameras use HD1080P or VGA; others use SXGA or
            // VGA. An NVR channel "/ch5" being enlarged gives "video_source: RECORD&CH=5". A DVR
            // "/ch0" row only gets its title changed.
            string strUserId = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string strUserPW = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string strDeviceIp = cpDevice.drOriginChInfo["SourceIp"].ToString();
            string strDevicePort = cpDevice.drOriginChInfo["SourcePort"].ToString();
            // Substring(3) drops "/ch". A SourceCh shorter than 3 characters gives "".
            string strDeviceCh = cpDevice.drOriginChInfo["SourceCh"].ToString();
            strDeviceCh = strDeviceCh.Length >= 3 ? strDeviceCh.Substring(3) : "";
            string fwType = "";
            string strURI = "";
            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" || cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                fwType = "VR";
                strURI += "video_source: ";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    fwType = "pro";
                    strURI += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    fwType = "res";
                    strURI += "resolution=";
                }
                else
                {
                    fwType = "old";
                    strURI += "resolution=";
                }
            }

            // 設定 SetParameter
            if (bIsOne)
            {
                if (fwType == "VR")
                    strURI += "RECORD&CH=" + strDeviceCh;
                else if (fwType == "pro")
                    strURI += "1";
                else if (fwType == "res")
                    strURI += "HD1080P";
                else if (fwType == "old")
                    strURI += "SXGA";
            }
            else
            {
                if (fwType == "VR")
                    strURI += "PC&CH=" + strDeviceCh;
                else if (fwType == "pro")
                    strURI += "2";
                else if (fwType == "res")
                    strURI += "VGA";
                else if (fwType == "old")
                    strURI += "VGA";
            }

            string strCmd = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", strDeviceIp, strDevicePort, strURI);
            if (!(cpDevice.drOriginChInfo["is_DVR"].ToString() == "1" && cpDevice.drOriginChInfo["SourceCh"].ToString() == "/ch0"))
                cpDevice.DVObj.get_SetParameter(0, strUserId, strUserPW, strCmd);
            // The title gains " - HD" while the cell is enlarged.
            if (bIsOne)
                cpDevice.DVObj.get_SetChannelTitle(0, cpDevice.strDeviceName + " - HD");
            else
                cpDevice.DVObj.get_SetChannelTitle(0, cpDevice.strDeviceName);
        }

        private void FixedVDPlayer_Load(object sender, EventArgs e)
        {
            // The order is: build and start the layout, connect messaging, place the window,
            // subscribe Move and Resize so that this placement is not saved, then start the timer.
            // TopMost is set from bIsFull_ and then overwritten, so bIsTopMost decides.
            this.bIsShow = true;

            // 直接開啟預設播放視窗
            DoPlayPreSettingDevice();

            // The front end's message service. Without it (no front end, or Mono, which has no
            // duplex named pipes) the window runs on and tells nobody.
            try
            {
                ConnectMessageService();
            }
            catch (Exception exp)
            {
                messageService = null;
                Debug.WriteLine(exp.Message);
            }

            if (strWindowPos == "")
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            else
            {
                // strWindowPos must hold four integers, x,y,width,height; fewer parts or
                // non-numbers throw.
                string[] strArrPos = strWindowPos.Split(',');
                this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                this.Location = new System.Drawing.Point(Convert.ToInt32(strArrPos[0]), Convert.ToInt32(strArrPos[1]));
                this.Size = new System.Drawing.Size(Convert.ToInt32(strArrPos[2]), Convert.ToInt32(strArrPos[3]));
            }

            if (!bIsFull_)
                this.TopMost = true;
            else
                this.TopMost = false;

            this.Move += FixedVDPlayer_Move;
            this.Resize += FixedVDPlayer_Resize;

            tCheckEMAP.Start();

            TopMost = bIsTopMost;
        }

        private void FixedVDPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When a cell is enlarged, the front end is first told that it is back at medium
            // resolution. The window is then hidden at once and the timer stopped. Last, every
            // channel cell's decoder is released and closed, along with its HD decoder if one was
            // created.
            if (bIsOne)
            {
                messageService?.SendMessage(string.Format("OnChannelMedRes={0}", strCurrentHDDeviceId));
            }

            this.SendToBack();
            this.Visible = false;
            this.Move -= FixedVDPlayer_Move;
            this.Resize -= FixedVDPlayer_Resize;
            this.SuspendLayout();
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Size = new System.Drawing.Size(1, 1);
            this.ShowInTaskbar = false;
            this.bIsShow = false;
            this.tCheckEMAP.Stop();
            this.ResumeLayout(true);

            for (int i = 0; i < lstVDChannelPlay.Count; i++)
            {
                lstVDChannelPlay[i].DVObj.get_Release(0);
                lstVDChannelPlay[i].DVObj.get_LiveClose(0);

                if (lstVDChannelPlay[i].dvObjHigh != null)
                {
                    lstVDChannelPlay[i].dvObjHigh.get_Release(0);
                    lstVDChannelPlay[i].dvObjHigh.get_LiveClose(0);
                }
            }
        }
    }
}
