/*
 * Shows one block of live camera feeds from an NVR layout as a grid of ActiveX decoder controls,
 * and lets the user double-click one feed to fill the screen's working area. The constructor
 * parses the launch arguments and opens the data-access objects. The Load handler then calls
 * DoPlayPreSettingDevice, which loads overlay and video settings, splits the NVR's camera mappings
 * into blocks, builds the grid on the UI thread and flags channels that should show a backup
 * source. It then hands the channel list to a thread-pool worker, where DoPlayTargetVD configures
 * and opens each decoder. lstVDChannelPlay, the backup lists and the overlay fields are shared by
 * these steps, so the settings must be loaded before any channel plays.
 */
using AxVideoDecoderLib;
using DataAccessLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace QuaviDor
{
    public partial class OneRallaFen : Form
    {
        // 100% = 1, 125% = 1.25, 150% = 1.5, 175% = 1.75
        const double TEMP = 1;

        // 播放的視頻頻道
        private List<ChannelVDPlay> lstVDChannelPlay;
        // 資料庫連接
        private DataAccess DA;
        /// <summary>
        /// Second data-access object, built without a connection type; it serves the system_config
        /// and selections queries, while DA serves every other query through the connection type
        /// given at launch.
        /// </summary>
        private SQLite_DataAccess DAL;

        //IP Camera 疊字顏色
        private Color colorFont;
        /// <summary>
        /// Gradient colours for the camera overlay, sent to the decoder as RGB in colour slots 2
        /// and 3; they keep their defaults unless GetOsdSetting finds a display_config row for the
        /// user.
        /// </summary>
        private Color colorTopGradient;
        private Color colorBottomGradient;
        /// <summary>
        /// Passed to get_SetLiveConfig as items 1, 6 and 7 for each decoder channel; each defaults
        /// to 1 and is replaced by the three values in osd_info.
        /// </summary>
        private int iTime;
        private int iRate;
        private int iResolution;

        //PTZ 按鈕疊字顏色
        private Color colorFontPTZ;
        /// <summary>
        /// PTZ counterparts of the overlay settings; DoPlayTargetVD applies them only to devices
        /// that the direct-device table marks with is_PTZ = 1, on top of the ordinary overlay.
        /// </summary>
        private Color colorTopGradientPTZ;
        private Color colorBottomGradientPTZ;
        private int iTimePTZ;
        private int iRatePTZ;
        private int iResolutionPTZ;

        /// <summary>
        /// Window bounds restored when leaving single view; Load sets them when a window position
        /// is given, and MoveSelectedOne sets them again on each entry into single view.
        /// </summary>
        private Point pointOrigin;
        private Size sizeOrigin;
        /// <summary>
        /// The grid panel. DoSetLayoutByPreSetting discards the designer's instance and puts a new
        /// panel in this field, so any reference to the earlier panel no longer points at the one
        /// on screen.
        /// </summary>
        private TableLayoutPanel tlpLive;

        /// <summary>
        /// Win32 call that returns a capability value of a device context; getScalingFactor reads
        /// two screen heights through it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
        private static extern int GetDeviceCaps(
            IntPtr hdc, // handle to DC
            int nIndex  // index of capability
        );

        /// <summary>
        /// GetDeviceCaps index values: VERTRES is the logical vertical resolution and
        /// DESKTOPVERTRES the physical desktop height.
        /// </summary>
        public enum DeviceCap
        {
            VERTRES = 10,
            DESKTOPVERTRES = 117
        }

        /// <summary>
        /// Returns the display scaling as physical height over logical height, e.g. 1080 physical
        /// and 864 logical rows give 1.25.
        /// </summary>
        private float getScalingFactor()
        {
            // A Graphics made from a zero window handle draws on the desktop, so its device
            // context describes the primary screen.
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();
            int LogicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            int PhysicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            // Both heights are cast to float before dividing; integer division would turn 1080 /
            // 864 into 1 and lose the 0.25.
            float ScreenScalingFactor = (float)PhysicalScreenHeight / (float)LogicalScreenHeight;

            return ScreenScalingFactor; // 1.25 = 125%
        }

        #region Variable Declare

        /// <summary>
        /// The chosen block's size in play_path; this sets the grid shape and decides whether
        /// double-click is wired.
        /// </summary>
        public int iChannels_ = 0;

        /// <summary>
        /// Lock taken while the grid is rebuilt, so two rebuilds cannot interleave their
        /// Controls.Remove and Controls.Add calls.
        /// </summary>
        Object syncRoot = new Object();
        public bool bIsShow = false;

        /// <summary>
        /// Values seen on the previous poll of the selections table; GetCurrentSelections compares
        /// them with the current ones to detect a change, and "0" means nothing is selected.
        /// </summary>
        string strPreHoverDeviceId = "0";
        string strPrePTZId = "0";

        /// <summary>
        /// Latest values read from the first row of the selections table; they keep their last
        /// value when that table is empty.
        /// </summary>
        string strCurrentHoverDeviceId = "0";
        string strCurrentPTZId = "0";

        /// <summary>
        /// Launch arguments: the user id chooses the display_config row, and the screen id indexes
        /// Screen.AllScreens when a feed is shown full-screen.
        /// </summary>
        string strUserId_ = "0";
        int iScreenId = 0;
        /// <summary>
        /// Transfer method used as the starting point for each channel; DoPlayTargetVD writes back
        /// the method it settled on, so each channel starts from the previous channel's result.
        /// </summary>
        string ConnectionType_ = "TCP";
        string ConnectionHighType_ = "TCP";

        /// <summary>
        /// The NVR id selects the nvr_setting and nvr_camera_mapping rows; the block id is a
        /// zero-based index into the comma-separated sizes in play_path.
        /// </summary>
        int iNVRid = 0;
        int iBlockId = 0;
        /// <summary>
        /// Either empty, which centres the window, or "x,y,width,height" in pixels, parsed by the
        /// Load handler.
        /// </summary>
        string strWindowPos = "";

        /// <summary>
        /// Flags read from the first system_config row; isSoftwareDecoding adds live-config item 11
        /// to every decoder that is opened.
        /// </summary>
        bool isMediaServer = false;
        bool isSoftwareDecoding = false;

        /// <summary>
        /// Sum of every block size in play_path, not just the block on screen; e.g. "16,9,4" gives
        /// 29.
        /// </summary>
        int iTotalChs = 0;

        //影音裝置群組陣列
        DataTable dtDirectDevice = new DataTable();
        // 預設影音裝置陣列
        List<DataTable> lstPlayAreaDevices = new List<DataTable>();
        /// <summary>
        /// Cache from "ip:port" to the bool result of the cover probe, so each source address is
        /// probed at most once for the life of the form, failures included.
        /// </summary>
        Hashtable htCheckedUriStatus = new Hashtable();

        // For One <-> Block
        bool bIsOne = false;

        // 備援影音陣列
        List<ChannelVDPlay> lstBackupPlayCh = new List<ChannelVDPlay>();
        /// <summary>
        /// Channels switched from a backup source back to their origin; an entry leaves this list
        /// when DoPlayTargetVD next plays that channel from its origin row.
        /// </summary>
        List<ChannelVDPlay> lstNeedGoBack = new List<ChannelVDPlay>();

        /// <summary>
        /// Set while DoCheckBackupMappingLive runs; a call arriving while it is set returns without
        /// doing anything.
        /// </summary>
        bool bIsCheckingMappCh = false;


        #endregion Variable Declare

        #region Open & Close Function

        /// <summary>
        /// Expects at least five arguments: screen id, user id, NVR id, block id and window
        /// position, plus an optional connection type; fewer items throw IndexOutOfRangeException,
        /// and a non-numeric screen, NVR or block id throws FormatException.
        /// </summary>
        public OneRallaFen(string[] arr)
        {
            // With no default proxy, web requests made by this process, such as the login probe in
            // CheckifNeedCover, connect straight to the device.
            System.Net.WebRequest.DefaultWebProxy = null;

            #region init Initialize

            // 設定螢幕輸出編號
            this.iScreenId = Convert.ToInt32(arr[0]);
            this.strUserId_ = arr[1];

            this.iNVRid = Convert.ToInt32(arr[2]);
            this.iBlockId = Convert.ToInt32(arr[3]);
            this.strWindowPos = arr[4];

            // The connection type falls back to "SQLite" when the sixth argument is absent; the
            // database file is looked for in the program's base directory.
            string strConnectionType = "SQLite";
            if (arr.Length > 5) strConnectionType = arr[5];

            string strFullPath = System.AppDomain.CurrentDomain.BaseDirectory + "avm600system.db3";
            // The file path serves SQLite only; MySQL reads its settings from the config file beside the program.
            this.DA = new DataAccess(strConnectionType, strConnectionType.Contains("MySQL") ? "" : strFullPath);
            // The file-based access object is created with no path or connection type of its own.
            this.DAL = new SQLite_DataAccess();

            #endregion init Initialize

            // Only builds the designer controls and wires the Load and FormClosing handlers; the
            // settings are read and streams opened later, when the form loads.
            InitializeComponent();
        }

        /// <summary>
        /// Copies the two flags from the first system_config row; when there is no table or no row
        /// both flags stay false, and a DBNull or non-numeric value makes Convert.ToInt32 throw.
        /// </summary>
        private void GetVideoSetting()
        {
            string strSQL = "SELECT use_ms_stream, soft_decoding FROM system_config";
            DataSet ds = DAL.GetInfoData(strSQL);

            if (ds.Tables.Count > 0)
            {
                DataTable dtSystemConfig = ds.Tables[0];
                if (dtSystemConfig.Rows.Count > 0)
                {
                    DataRow drConfig = dtSystemConfig.Rows[0];
                    isMediaServer = Convert.ToInt32(drConfig["use_ms_stream"]) == 1;
                    isSoftwareDecoding = Convert.ToInt32(drConfig["soft_decoding"]) == 1;
                }
            }
        }

        /// <summary>
        /// Loads the direct-camera rows with their group and media-server columns, so
        /// DoPlayTargetVD can look up PTZ status by device id.
        /// </summary>
        private void GetDirectDevices()
        {
            string strSQL = string.Format(
                "SELECT * FROM privilege_device_camera_direct AS A " +
                    "LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id " +
                    "LEFT JOIN avmediaserver AS C ON A.DeviceId = C.DeviceId " +
                "WHERE A.device_group_id != '' " +
                "ORDER BY A.rowid ASC");

            dtDirectDevice = DA.GetInfoData(strSQL).Tables[0];
            // DeviceId becomes the primary key so that Rows.Contains and Rows.Find work; a
            // duplicate or null DeviceId in the result makes this assignment throw.
            dtDirectDevice.PrimaryKey = new DataColumn[] { dtDirectDevice.Columns["DeviceId"] };
        }

        /// <summary>
        /// 預設開啟 NVR 主程式時畫面，只有單一 NVR 或是全部 NVR 顯示時適用
        /// </summary>
        private void DoPlayPreSettingDevice()
        {
            // Loads the NVR's layout row; the interpolated id is an int, so it holds only digits.
            string SQL = string.Format("SELECT * FROM nvr_setting WHERE nvr_id='{0}'", iNVRid.ToString());
            DataTable dt = DA.GetInfoData(SQL).Tables[0];

        
            // Overlay colours and video flags must be loaded here, before any channel is played,
            // because DoPlayTargetVD reads these fields for every decoder it opens.
            GetDirectDevices();
            GetOsdSetting();
            GetVideoSetting();

            // Without a layout row, iChannels_ stays 0, which gives a 1×1 grid, and
            // lstPlayAreaDevices stays empty.
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                // play_path holds the block sizes in order, e.g. "16,9,4" for a 16-cell, a 9-cell
                // and a 4-cell block.
                string[] strArrayPlayStyle = dr["play_path"].ToString().Split(',');

                // offset carries across blocks, so each block takes the next slice of mappings in
                // rowid order: with "16,9,4" the queries use LIMIT 0,16, then LIMIT 16,9, then
                // LIMIT 25,4.
                for (int i = 0, offset = 0; i < strArrayPlayStyle.Length; i++)
                {
                    int iLimitSize = Convert.ToInt32(strArrayPlayStyle[i]);
                    SQL = "SELECT * FROM nvr_camera_mapping AS A LEFT JOIN privilege_device AS B ON A.device_id = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id LEFT JOIN avmediaserver AS D ON A.device_id = D.DeviceId " +
                        "WHERE A.nvr_id='" + iNVRid.ToString() + "' ORDER BY A.rowid ASC LIMIT " + offset + ", " + iLimitSize;
                    DataTable dtPlayAreaDevice = DA.GetInfoData(SQL).Tables[0];

                    offset += iLimitSize;
                    iTotalChs += iLimitSize;

                    lstPlayAreaDevices.Add(dtPlayAreaDevice);
                }

                // The grid size comes from the size in play_path. When the mapping table runs out,
                // fewer rows are returned and the extra cells stay empty.
                this.iChannels_ = Convert.ToInt32(strArrayPlayStyle[iBlockId]);
            }
            // A fresh list each time; DoSetLayoutByPreSetting fills it with one entry per cell
            // whose row names a device and group.
            this.lstVDChannelPlay = new List<ChannelVDPlay>();

            // The Load handler runs on the UI thread, so this delegate runs inline and the list is
            // filled before the next two calls; called from another thread, BeginInvoke would
            // queue it and those calls could see an empty list.
            UIThreadWork(this, delegate () {
                DoSetLayoutByPreSetting();
            });

            // The backup check must follow the grid build, because it only marks channels already
            // in lstVDChannelPlay; playback then opens every channel, backup-flagged ones from
            // their backup row.
            DoCheckBackupMappingLive();
            DoPlayListCh(lstVDChannelPlay);
        }


        /// <summary>
        /// Rebuilds the grid for iChannels_ cells, creating a panel per cell and a decoder control
        /// plus a ChannelVDPlay entry for each mapped device in the chosen block.
        /// </summary>
        private void DoSetLayoutByPreSetting()
        {
            lock (syncRoot)
            {
                this.SuspendLayout();
                // The old grid is taken off the form and replaced by a new panel; the cell
                // controls are all created again below.
                this.Controls.Remove(tlpLive);

                tlpLive = new TableLayoutPanel();

                /*
                 *Columns: SizeType Cell width setting
                 * <Percent> Column width is a percent of its parent
                 * <AutoSize> Column width is based on its content
                 * <Absolute> Column width is a fixed value.
                 */
                tlpLive.BackColor = Color.Black;

                tlpLive.Dock = DockStyle.Fill;
                tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                tlpLive.Margin = new Padding(0);

                // Sizes other than 16, 12, 9, 6 and 4 leave a 1×1 grid, e.g. a block of 8 shows
                // only its first mapping row.
                int iColCount = 1;
                int iRowCount = 1;

                if (iChannels_ == 16)
                {
                    iColCount = 4;
                    iRowCount = 4;
                }
                else if (iChannels_ == 12)
                {
                    iColCount = 4;
                    iRowCount = 3;
                }
                else if (iChannels_ == 9)
                {
                    iColCount = 3;
                    iRowCount = 3;
                }
                else if (iChannels_ == 6)
                {
                    iColCount = 3;
                    iRowCount = 2;
                }
                else if (iChannels_ == 4)
                {
                    iColCount = 2;
                    iRowCount = 2;
                }

                tlpLive.ColumnCount = iColCount;

                // Every column gets an equal share, e.g. 4 columns take 25% each; the rows below
                // are divided the same way.
                for (int i = 0; i < iColCount; i++)
                    tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0F / iColCount));

                tlpLive.RowCount = iRowCount;

                for (int i = 0; i < iRowCount; i++)
                    tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100.0F / iRowCount));

                int iOffset = 0;
                // Throws when iBlockId is not a valid index into the loaded blocks, e.g. block id
                // 3 with a three-item play_path.
                DataTable dt = lstPlayAreaDevices[iBlockId];
                for (int j = 0; j < iRowCount; j++)
                {
                    for (int k = 0; k < iColCount; k++)
                    {
                        // When the block has fewer rows than cells, dt.Rows throws before the
                        // panel is made; the catch logs it and the offset still advances, so the
                        // loop fills the remaining cells in order.
                        try
                        {
                            #region VD IP Cams
                            // Cells are filled row by row, so iOffset equals j * iColCount + k; in
                            // a 4×4 grid the cell at column 1, row 2 takes mapping row 9.
                            DataRow dr = dt.Rows[iOffset];

                            Panel p = new Panel();
                            p.Dock = DockStyle.Fill;
                            p.Margin = new Padding(0);
                            p.BackColor = Color.Black;
                            tlpLive.Controls.Add(p, k, j);

                            // A device id of "0" or an empty group leaves the cell as a bare black
                            // panel with no decoder and no ChannelVDPlay entry.
                            if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                            {
                                // BeginInit and EndInit bracket the ActiveX control's setup so it
                                // finishes initialising once it has a parent panel.
                                AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                                ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                                vdobj.Margin = new Padding(0);
                                vdobj.Dock = DockStyle.Fill;
                                // The control's Name is the device id; DoRemoveVDObj and the
                                // double-click handler find the channel through it, and with
                                // duplicate ids List.Find returns the first entry.
                                vdobj.Name = dr["DeviceId"].ToString();
                                p.Controls.Add(vdobj);
                                ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                                ChannelVDPlay cvp = new ChannelVDPlay();
                                cvp.pVD = p;
                                cvp.drOriginChInfo = dr;
                                cvp.strDeviceBackupId = "0";
                                cvp.iTableX = k;
                                cvp.iTableY = j;
                                // Channel number from SourceCh for recorder and multicast rows, 0
                                // for other devices.
                                cvp.iChannel = GetDevicChNum(dr);
                                cvp.strDeviceId = dr["DeviceId"].ToString();

                                // Builds the title, e.g. mapping_ch_id 3 and device_name "Lobby"
                                // give "CH: 3, Name: Lobby", while mapping_ch_id -1 gives just
                                // "Name: Lobby".
                                string strDeviceChName = "";
                                if (dr["mapping_ch_id"].ToString() != "-1")
                                    strDeviceChName = string.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());

                                cvp.strDeviceName = string.Format("{0}Name: {1}", strDeviceChName, dr["device_name"].ToString());
                                if (dr["device_args"] != DBNull.Value)
                                    cvp.strStreamSource = dr["device_args"].ToString();

                                // A new cell starts on its origin source and is marked to be
                                // opened by the next playback pass.
                                cvp.bNeedPlay = true;
                                cvp.bIsPlayBackup = false;

                                // Set AxVideoDecoderObj
                                cvp.DVObj = vdobj;
                                cvp.DVObj.Name = dr["deviceId"].ToString();

                                // Runs the HTTP cover probe for this source unless its address is
                                // already cached, so an unreachable device delays the grid build
                                // by up to the probe's timeout.
                                CheckifNeedCover(cvp);
                                lstVDChannelPlay.Add(cvp);
                            }

                            #endregion VD IP Cams
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                            System.Diagnostics.Debug.WriteLine(ex.Source);
                            System.Diagnostics.Debug.WriteLine(ex.StackTrace);
                        }

                        iOffset++;
                    }
                }

                // The finished grid is added back to the form and the pending layout is applied in
                // one pass.
                this.Controls.Add(tlpLive);
                this.ResumeLayout(true);
            }
        }
        
        /// <summary>
        /// Sets bCoverNeedShowLive from the device's login page: a GET with the source credentials,
        /// whose reply is searched line by line for "Supervisor-Covert-Unlock="; only a value of
        /// "ON" gives true.
        /// </summary>
        public void CheckifNeedCover(ChannelVDPlay cvp)
        {
            string strKey = string.Format("{0}:{1}", cvp.drOriginChInfo["SourceIp"].ToString(), cvp.drOriginChInfo["SourcePort"].ToString());
            if (!htCheckedUriStatus.ContainsKey(strKey))
            {
                string strCheckStatus = "OFF";
                bool bCheckStatus = false;
                try
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    string strLoginUri = string.Format("http://{0}/cgi-bin/guest/Login.cgi", strKey);
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(strLoginUri);
                    // One-second timeout, so a dead address costs at most about a second, once per
                    // address.
                    request.Timeout = 1000;
                    request.KeepAlive = false;
                    request.Method = "GET";
                    request.Credentials = new NetworkCredential(
                        cvp.drOriginChInfo["SourceUserId"].ToString(),
                        cvp.drOriginChInfo["SourceUserPw"].ToString()
                    );

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    string strRes = sr.ReadToEnd();

                    if (strRes != "")
                    {
                        string[] args = strRes.Split('\n');
                        for (int i = 0; i < args.Length; i++)
                        {
                            if (args[i].Contains("Supervisor-Covert-Unlock="))
                            {
                                // Takes the text between the first and second '=', e.g.
                                // "Supervisor-Covert-Unlock=ON" gives "ON".
                                strCheckStatus = args[i].Split('=')[1];
                                break;
                            }
                        }
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", ex.Message));
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", ex.Source));
                    System.Diagnostics.Debug.WriteLine(string.Format("===== {0}", ex.StackTrace));
                }

                if (strCheckStatus == "ON")
                    bCheckStatus = true;
                else
                    bCheckStatus = false;

                // The result is cached even when the request failed, so a failed probe counts as
                // false for the rest of the form's life.
                htCheckedUriStatus.Add(strKey, bCheckStatus);
            }

            cvp.bCoverNeedShowLive = Convert.ToBoolean(htCheckedUriStatus[strKey]);
        }

        /// <summary>
        /// Plays the given channels one after another on a thread-pool thread, so the caller
        /// returns at once; the single-channel flag is true only for a one-item list.
        /// </summary>
        private void DoPlayListCh(List<ChannelVDPlay> lstTragetCh)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((state) => {
                List<ChannelVDPlay> lst = (List<ChannelVDPlay>)state;
                bool bIsSingle = false;
                if (lst.Count == 1)
                    bIsSingle = true;

                for (int i = 0; i < lst.Count; i++)
                {
                    ChannelVDPlay cvdp = lst[i];
                    DoPlayTargetVD(cvdp, bIsSingle);
                }
            }), lstTragetCh);
        }

        /// <summary>
        /// Opens or reopens one decoder when its channel is marked bNeedPlay: it chooses the origin
        /// or backup row, closes any current stream, sets transfer, stream, overlay and RTSP
        /// options, then opens the live connection and clears the flag.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp, bool bIsSingle)
        {
            AxVideoDecoderObj vdobj = cvdp.DVObj;
            DataRow dr = cvdp.drOriginChInfo;

            if (dr != null)
            {
                if (cvdp.bNeedPlay)
                {
                    // A backup-flagged channel without a backup row still plays from its origin
                    // row.
                    if (cvdp.bIsPlayBackup)
                    {
                        if (cvdp.drBackupChInfo != null)
                            dr = cvdp.drBackupChInfo;
                    }
                    else
                    {
                        // Playing from the origin means this channel has returned, so it leaves
                        // the go-back list.
                        if (lstNeedGoBack.Contains(cvdp))
                            lstNeedGoBack.Remove(cvdp);
                    }

                    // Closing first lets the same control be reopened with another source when a
                    // channel switches between origin and backup.
                    vdobj.get_LiveClose(0);

                    // For each video
                    string strConnectionType = ConnectionType_;

                    // CH
                    string strChName = cvdp.strDeviceName;

                    // device_channel
                    int iChNum = GetDevicChNum(dr);
                    // dvchannel
                    int iDvChNum = iChNum - 1;
                    if (iDvChNum < 0) iDvChNum = 0;

                    // A non-empty StreamingState other than "0" replaces the inherited method,
                    // upper-cased, e.g. "udp" becomes "UDP".
                    if (dr["StreamingState"].ToString() != "" && dr["StreamingState"].ToString() != "0")
                        strConnectionType = dr["StreamingState"].ToString().ToUpper();
                    // Any method other than TCP or UDP becomes TCP for non-multicast rows.
                    // Multicast rows keep it, except that MULTICAST_QUICK with both multicast
                    // address values set also sends them to the decoder, and with either one "0"
                    // switches to MULTICAST.
                    if (strConnectionType != "TCP" && strConnectionType != "UDP")
                    {
                        if (dr["is_multicast"].ToString() == "1")
                        {
                            if (ConnectionType_ == "MULTICAST_QUICK")
                            {
                                if (dr["multicastIp_pc"].ToString() != "0" && dr["multicastPort_pc"].ToString() != "0")
                                {
                                    vdobj.get_SetIPPort(0, 0, dr["multicastIp_pc"].ToString(), Convert.ToInt32(dr["multicastPort_pc"].ToString()));
                                }
                                else
                                {
                                    // 2015-11-13
                                    // 如果使用 MULTICAST_QUICK 沒有設定 組播RTP 及 組播RTCP 
                                    // 需要改成使用 MULTICAST
                                    strConnectionType = "MULTICAST";
                                }
                            }
                        }
                        else
                            strConnectionType = "TCP";
                    }

                    System.Diagnostics.Debug.WriteLine(string.Format("FixedLiveMonitor Block View: Connection Type -> {0}", strConnectionType));
                    // Stored back so that the next channel in this pass starts from this channel's
                    // method.
                    ConnectionType_ = strConnectionType;

                    vdobj.get_SetTransferMethod(0, strConnectionType);
                    vdobj.get_SetReceiveBufferSize(0, 0, 819200);
                    vdobj.get_SetTimeout(0, 1, 6000);
                    vdobj.get_SetStreamFormat(0, "H264");

                    // The resolution defaults to "D1" unless ScaledStreamingState holds a value;
                    // "D1" selects mobile path 0 and any other value selects 1.
                    string strStreamRes = "D1";
                    if (dr["ScaledStreamingState"].ToString() != "" && dr["ScaledStreamingState"].ToString() != "0")
                        strStreamRes = dr["ScaledStreamingState"].ToString();

                    if (strStreamRes == "D1")
                        vdobj.get_SetMobilePath(0, 0);
                    else
                        vdobj.get_SetMobilePath(0, 1);
                    

                    // Sources marked as PTZ get a cache time of 0.
                    if (dr["is_PTZ"].ToString() == "1")
                        vdobj.get_SetCacheTime(0, 0);


                    // Double-click is wired only when the grid has more than one cell, so a
                    // single-cell layout never switches views.
                    if (iChannels_ > 1)
                        vdobj.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(vdobj_OnLButtonDblClk);

                    vdobj.get_SetOverlayFlag(0, 1);


                    vdobj.get_SetChannelTitle(iDvChNum, strChName);
                    vdobj.get_SetAutoRelogin(0, -1, 3000);

                    vdobj.get_ShowErrorMsg(0, 0, 0);

                    // The RTSP address is computed for every channel and logged, but rows whose
                    // device_group_id is "78" do not pass it to the decoder.
                    cvdp.uRTSPPath = GetDeviceRTSP(dr);


                    if (dr["device_group_id"].ToString() != "78")
                    {
                        System.Diagnostics.Debug.WriteLine(string.Format("FixedLiveMonitor: Resolution -> {0}", strStreamRes));
                        vdobj.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                    }

                    System.Diagnostics.Debug.WriteLine(string.Format("FixedLiveMonitor: RTSP -> {0}", cvdp.uRTSPPath.ToString()));

                    vdobj.OnLiveInfo += vdobj_OnLiveInfo;

                    // A recorder row with channel 0 selects by its device_channels count, with
                    // fixed codes for 16, 8 and 4 channels and channel 0 for any other count;
                    // every other row selects its own channel number.
                    if (dr["is_NVR"].ToString() == "1" && GetDevicChNum(dr) == 0)
                    {
                        if (dr["device_channels"].ToString() == "16")
                            vdobj.get_SetSingleChannel(0, -7);
                        else if (dr["device_channels"].ToString() == "8")
                            vdobj.get_SetSingleChannel(0, -5);
                        else if (dr["device_channels"].ToString() == "4")
                            vdobj.get_SetSingleChannel(0, -1);
                        else
                            vdobj.get_SetSingleChannel(0, GetDevicChNum(dr));
                    }
                    else
                    {
                        vdobj.get_SetSingleChannel(0, GetDevicChNum(dr));
                    }
                    


                    // Live-config item 0 is set for every channel, item 2 only for TCP, and item 3
                    // only when the cover probe returned true.
                    vdobj.get_SetLiveConfig(0, 0, 1, 0, 0);
                    if (strConnectionType == "TCP")
                        vdobj.get_SetLiveConfig(0, 2, 1, 0, 0);

                    if (cvdp.bCoverNeedShowLive)
                        vdobj.get_SetLiveConfig(0, 3, 1, 0, 0);


                    // Osd display command
                    if (dr["is_NVR"].ToString() != "1" || iChNum != 0)
                    {
                        vdobj.get_SetRGBColor(iDvChNum, 1, colorFont.R, colorFont.G, colorFont.B);
                        vdobj.get_SetRGBColor(iDvChNum, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                        vdobj.get_SetRGBColor(iDvChNum, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);

                        vdobj.get_SetLiveConfig(iDvChNum, 1, iTime, 0, 0);
                        vdobj.get_SetLiveConfig(iDvChNum, 6, iRate, 0, 0);
                        vdobj.get_SetLiveConfig(iDvChNum, 7, iResolution, 0, 0);
                    }
                    else
                    {
                        for (int i = int.Parse(dr["device_channels"].ToString()), j = 0; j < i; j++)
                        {
                            vdobj.get_SetChannelTitle(j, strChName + "_" + (j + 1));
                            vdobj.get_SetRGBColor(j, 1, colorFont.R, colorFont.G, colorFont.B);
                            vdobj.get_SetRGBColor(j, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                            vdobj.get_SetRGBColor(j, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);

                            vdobj.get_SetLiveConfig(j, 1, iTime, 0, 0);
                            vdobj.get_SetLiveConfig(j, 6, iRate, 0, 0);
                            vdobj.get_SetLiveConfig(j, 7, iResolution, 0, 0);
                        }

                    }

                    // For a direct device marked PTZ, the ordinary overlay just set on this index
                    // is overwritten with the PTZ colours and values, and colour slot 0 is set to
                    // RGB 0, 0, 255.
                    if (dtDirectDevice.Rows.Contains(dr["device_id"]))
                    {
                        DataRow drDevice = dtDirectDevice.Rows.Find(dr["device_id"]);
                        if (drDevice["is_PTZ"].ToString() == "1")
                        {
                            vdobj.get_SetRGBColor(iDvChNum, 0, 0, 0, 255);

                            vdobj.get_SetRGBColor(iDvChNum, 1, colorFontPTZ.R, colorFontPTZ.G, colorFontPTZ.B);
                            vdobj.get_SetRGBColor(iDvChNum, 2, colorTopGradientPTZ.R, colorTopGradientPTZ.G, colorTopGradientPTZ.B);
                            vdobj.get_SetRGBColor(iDvChNum, 3, colorBottomGradientPTZ.R, colorBottomGradientPTZ.G, colorBottomGradientPTZ.B);

                            vdobj.get_SetLiveConfig(iDvChNum, 1, iTimePTZ, 0, 0);
                            vdobj.get_SetLiveConfig(iDvChNum, 6, iRatePTZ, 0, 0);
                            vdobj.get_SetLiveConfig(iDvChNum, 7, iResolutionPTZ, 0, 0);
                        }
                    }


                    // Item 11 is sent only with software decoding on; item 12 is sent for every
                    // channel that is opened.
                    if (isSoftwareDecoding)
                    {
                        vdobj.get_SetLiveConfig(0, 11, 1, 0, 0);
                    }
                    vdobj.get_SetLiveConfig(0, 12, 1, 0, 0);


                    // Rows with their own device_path, which GetDeviceRTSP uses as the stream
                    // address, also get these two image settings.
                    if (dr["device_path"].ToString() != "0")
                    {
                        //圖片顯示方式
                        vdobj.get_SetLiveConfig(0, 8, 0, 1, 1);
                        //RTSP 須強制表示方式與原始圖片大小相同
                        vdobj.get_SetLiveConfig(0, 9, 1, 0, 0);
                    }

                    // Connects with the row's address and credentials; a SourcePort that does not
                    // convert to an int throws before the connection is made.
                    vdobj.get_LiveOpen(0, dr["SourceIp"].ToString(), Convert.ToInt32(dr["SourcePort"]), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString());

                    // Cleared so later passes skip this channel until the backup check marks it
                    // again.
                    cvdp.bNeedPlay = false;
                }
            }
        }

        /// <summary>
        /// Chooses the stream address in priority order: any device_path other than "0" as given,
        /// then the fixed paths for channel 0 of a DVR, then StreamingURL, then plain cameras, then
        /// channel 0 of an NVR, and otherwise the per-channel path.
        /// </summary>
        private Uri GetDeviceRTSP(DataRow drDeviceInfo)
        {
            Uri u;
            int chNum = GetDevicChNum(drDeviceInfo);

            if (drDeviceInfo["device_path"].ToString() != "0")
                u = new Uri(drDeviceInfo["device_path"].ToString());
            else if (drDeviceInfo["is_DVR"].ToString() == "1" && chNum == 0)
            {
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["StreamingURL"] != DBNull.Value)
            {
                string strRtspAssign = drDeviceInfo["StreamingURL"].ToString();
                if (!strRtspAssign.StartsWith("/"))
                    strRtspAssign = "/" + strRtspAssign;

                u = new Uri(string.Format("rtsp://{0}:{1}{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], strRtspAssign));
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                u = new Uri(string.Format("rtsp://{0}:{1}/live/h264/VGA", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1" && chNum == 0)
            {
                // NVR channel 0 maps to channel 1's path; other recorder channels use their own
                // number, e.g. "/ch5" gives .../pc/ch5.
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else
            {
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            }


            return u;
        }

        /// <summary>
        /// Finds the channel by the control's Name, then on the UI thread hides the control and
        /// shows the zoomed "too many users" image on its cell panel.
        /// </summary>
        private void DoRemoveVDObj(AxVideoDecoderObj vdobj)
        {
            var cvd = lstVDChannelPlay.Find(cvdp => cvdp.strDeviceId == vdobj.Name);
            UIThreadWork(this, delegate () {
                vdobj.Visible = false;
                cvd.pVD.BackgroundImage = QuaviDor.Properties.Resources.too_many_users;
                cvd.pVD.BackgroundImageLayout = ImageLayout.Zoom;
            });
        }

        /// <summary>
        /// Only info strings starting with "Status=Login fail" are acted on; the decoder is then
        /// hidden behind the notice image.
        /// </summary>
        void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            if (e.theInfo.StartsWith("Status=Login fail"))
            {
                DoRemoveVDObj((AxVideoDecoderObj)sender);
            }
        }

        /// <summary>
        /// Looks up the clicked control's channel by its Name and toggles it between the grid and
        /// single view.
        /// </summary>
        void vdobj_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            AxVideoDecoderObj vdobj = (AxVideoDecoderObj)sender;
            var cpDevice = lstVDChannelPlay.Find(cvdp => cvdp.strDeviceId == vdobj.Name);
            DataRow dr = cpDevice.drOriginChInfo;

            MoveSelectedOne(cpDevice);
        }

        /// <summary>
        /// Toggles between grid and single view. Entering single view moves the cell panel from the
        /// grid onto the form, saves the window bounds and fills the chosen screen's working area,
        /// topmost. Leaving puts the panel back at its stored cell and restores the bounds.
        /// </summary>
        private void MoveSelectedOne(ChannelVDPlay cpDevice)
        {
            if (!bIsOne)
            {
                // Remove from Block View and add to One View
                this.Controls.Remove(tlpLive);
                // Adding the panel to the form takes it out of the grid cell; since it docks to
                // fill, it covers the whole client area.
                this.Controls.Add(cpDevice.pVD);

                bIsOne = true;
                pointOrigin = this.Location;
                sizeOrigin = this.Size;


                // Set Window
                int Width = 0;
                int Height = 0;
                int X = 0;
                int Y = 0;

                // Screen.AllScreens[iScreenId] throws when the screen id is not less than the
                // number of attached screens.
                Height = Screen.AllScreens[iScreenId].WorkingArea.Height;
                Width = Screen.AllScreens[iScreenId].WorkingArea.Width;
                X = Screen.AllScreens[iScreenId].WorkingArea.X;
                Y = Screen.AllScreens[iScreenId].WorkingArea.Y;

                // With TEMP at 1 these divisions leave the working area unchanged; with 1.25 a
                // 1920-pixel width would become 1536.
                this.Location = new Point((int)(X / TEMP), (int)(Y / TEMP));
                this.Size = new Size((int)(Width / TEMP), (int)(Height / TEMP));
                this.TopMost = true;
            }
            else if (bIsOne)
            {
                // Remove from One ChannelVDPlay View and add to Block View
                this.Controls.Remove(cpDevice.pVD);

                // The panel goes back to the column and row recorded when the grid was built, e.g.
                // column 1, row 2.
                tlpLive.Controls.Add(cpDevice.pVD, cpDevice.iTableX, cpDevice.iTableY);

                this.Controls.Add(tlpLive);

                bIsOne = false;
                // pointOrigin and sizeOrigin hold the window bounds saved on entering full-screen
                // view.
                this.Location = pointOrigin;
                this.Size = sizeOrigin;
                this.TopMost = false;
            }

            // Called after bIsOne has changed, so entering single view asks the device for the
            // high-resolution stream and leaving asks for the low one.
            SetHighMedRes(cpDevice);
        }

        /// <summary>
        /// Sends the device an HTTP parameter command that switches its stream to high or low
        /// resolution according to bIsOne, then retitles the decoder, adding " - HD" in single
        /// view.
        /// </summary>
        private void SetHighMedRes(ChannelVDPlay cpDevice)
        {
            string strAccountId = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string strAccountPWD = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string strSourceIP = cpDevice.drOriginChInfo["SourceIp"].ToString();
            string strSourcePort = cpDevice.drOriginChInfo["SourcePort"].ToString();
            string strSourceCh = cpDevice.drOriginChInfo["SourceCh"].ToString();
            // Drops the first three characters, e.g. "/ch3" gives "3"; values shorter than three
            // characters give an empty channel.
            strSourceCh = strSourceCh.Length >= 3 ? strSourceCh.Substring(3) : "";


            string strQueryParStr = "";
            string strDevType = "";
            // Recorders use a video_source parameter; cameras whose device_args mention "Profile"
            // use a profile number, and all other cameras use a resolution name.
            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" || cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                strDevType = "VR";
                strQueryParStr += "video_source: ";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    strDevType = "pro";
                    strQueryParStr += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    strDevType = "res";
                    strQueryParStr += "resolution=";
                }
                else
                {
                    strDevType = "old";
                    strQueryParStr += "resolution=";
                }
            }

            if (bIsOne)
            {
                if (strDevType == "VR")
                    strQueryParStr += "RECORD&CH=" + strSourceCh;
                else if (strDevType == "pro")
                    strQueryParStr += "1";
                else if (strDevType == "res")
                    strQueryParStr += "HD1080P";
                else if (strDevType == "old")
                    strQueryParStr += "SXGA";
            }
            else
            {
                if (strDevType == "VR")
                    strQueryParStr += "PC&CH=" + strSourceCh;
                else if (strDevType == "pro")
                    strQueryParStr += "2";
                else if (strDevType == "res")
                    strQueryParStr += "VGA";
                else if (strDevType == "old")
                    strQueryParStr += "VGA";
            }

            string strCommand = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", strSourceIP, strSourcePort, strQueryParStr);
            // The command is not sent when the row is a DVR whose SourceCh is "/ch0"; the title
            // below is updated either way.
            if (!(cpDevice.drOriginChInfo["is_DVR"].ToString() == "1" && cpDevice.drOriginChInfo["SourceCh"].ToString() == "/ch0"))
                cpDevice.DVObj.get_SetParameter(0, strAccountId, strAccountPWD, strCommand);

            if (bIsOne)
                cpDevice.DVObj.get_SetChannelTitle(0, cpDevice.strDeviceName + " - HD");
            else
                cpDevice.DVObj.get_SetChannelTitle(0, cpDevice.strDeviceName);
        }


        #endregion Open & Close Function

        #region Auxiliary Function

        /// <summary>
        /// Parses the channel from SourceCh for NVR, DVR or multicast rows, e.g. "/ch5" gives 5;
        /// other rows give 0, and a value that is not a number after removing "/ch" throws
        /// FormatException.
        /// </summary>
        private int GetDevicChNum(DataRow dr)
        {

            int iNum = 0;
            if (dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1" || dr["is_multicast"].ToString() == "1")
                iNum = Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", ""));

            return iNum;
        }

        /// <summary>
        /// Builds the per-channel address for a resolution name: "CIF" selects the mobile path,
        /// while "D1" and any other value select the pc path.
        /// </summary>
        private Uri GetDeviceRTSPPathFromResolution(DataRow drDeviceInfo, string strRes)
        {
            //Get SourceCh
            int chNum = GetDevicChNum(drDeviceInfo);
            //default main stream
            Uri u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            if (strRes == "D1")
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            else if (strRes == "CIF")
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));

            return u;
        }

        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels)
        {
            //Get SourceCh
            int chNum = GetDevicChNum(drDeviceInfo);
            //default main stream
            Uri u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            // 1 = ch1
            if (iChannels == 1)
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            // 2 - 9 = ch1
            else if (iChannels > 1 && iChannels <= 9)
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));
            // 10 - 16 = ch1
            else if (iChannels > 9)
                u = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], chNum));

            return u;
        }
        #endregion Auxiliary Function

        #region Functional Function

        /// <summary>
        /// Polls the shared selections and passes the hovered device id on to DoChangeChannelBorder
        /// only when it differs from the previous poll.
        /// </summary>
        private void DoCheckLive()
        {
            bool bNeedChangeHover = false;
            int iShowHintIndex = 0;
            bool bIsSelectExsit = GetCurrentSelections(out bNeedChangeHover, out iShowHintIndex);
            if (bIsSelectExsit)
            {
                if (bNeedChangeHover)
                {
                    DoChangeChannelBorder(strCurrentHoverDeviceId);
                }
            }
        }


        /// <summary>
        /// Reads the selections row and sets two change signals. The hint index is 1 when the PTZ
        /// id changes to a non-zero id, 2 when it returns to "0", and 0 otherwise. The hover flag
        /// is set when the hovered id differs. Current values then become the previous ones, so
        /// each change is reported once.
        /// </summary>
        private bool GetCurrentSelections(out bool bNeedChangeHover, out int iShowHintIndex)
        {
            bool bIsSelectExsit = false;
            bNeedChangeHover = false;
            iShowHintIndex = 0;

            string strSQL = string.Format("SELECT * FROM avmediaserver");
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];

            if (dt.Rows.Count < 0)
                return bIsSelectExsit;

            // Once the media-server query has returned, the method reports that a selection
            // exists, whether or not the selections table has any row.
            bIsSelectExsit = true;

            strSQL = string.Format("SELECT * FROM selections");
            dt = DAL.GetInfoData(strSQL).Tables[0];

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                strCurrentHoverDeviceId = dr["mousehover"].ToString();
                strCurrentPTZId = dr["ptz"].ToString();
            }

            if (strCurrentPTZId != "0")
            {
                if (strPrePTZId != strCurrentPTZId)
                    iShowHintIndex = 1;
            }
            else
            {
                if (strPrePTZId != "0")
                    iShowHintIndex = 2;
            }

            if (strPreHoverDeviceId != strCurrentHoverDeviceId)
                bNeedChangeHover = true;

            strPreHoverDeviceId = strCurrentHoverDeviceId;
            strPrePTZId = strCurrentPTZId;


            return bIsSelectExsit;
        }


        /// <summary>
        /// Reconciles backup sources in three steps. Origin channels whose media-server row has a
        /// back_id other than "0" are switched to that backup device. Backup channels whose origin
        /// is back to back_id '0' are switched back. Channels going back are then dropped from the
        /// backup list; each switch sets bNeedPlay for the next playback pass.
        /// </summary>
        private void DoCheckBackupMappingLive()
        {
            if (!bIsCheckingMappCh)
            {
                bIsCheckingMappCh = true;

                // 從資料庫將目前 EVENT 有 可備援播放的資訊取出
                // 例如：
                // ch1 是007A 但可能是 007B 死掉 使用 008A
                // X008A 之前是為 NVR 的 CH1、CH9，並在 NVR 中顯示。
                // TABLE:(avmediaserver):
                // 當 007B 死掉時 會將 back_id = '008A'
                // TABLE:(nvr_camera_mapping):
                // 因為設定的 NVR 播放檢查時就檢查 DeviceId 在 NVR 播放列表裡面 無法用一般作法檢查到090A 有 007A 的頻道。
                // 因此需要在這邊做判斷取得備援影音。

                string SQL = string.Format("SELECT * FROM nvr_camera_mapping AS A LEFT JOIN avmediaserver AS B ON A.device_id = B.DeviceId WHERE A.nvr_id='{0}' AND B.back_id != '0'", iNVRid);
                DataTable dtMapp = DA.GetInfoData(SQL).Tables[0];


                if (dtMapp.Rows.Count > 0)
                {
                    for (int i = 0; i < dtMapp.Rows.Count; i++)
                    {
                        DataRow dr = dtMapp.Rows[i];
                        

                        // Only channels on screen and still playing their origin (backup id "0")
                        // are switched, so a channel already on backup is not switched again.
                        if (lstVDChannelPlay.Where(cv => cv.strDeviceId == dr["DeviceId"].ToString() && cv.strDeviceBackupId == "0").Count() > 0)
                        {
                            string strOriginId = dr["DeviceId"].ToString();
                            string strBackupId = dr["back_id"].ToString();

                            // The backup device row is joined with its privilege and group columns
                            // so it can stand in for the origin row in DoPlayTargetVD.
                            SQL = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id WHERE A.DeviceId = '{0}'", strBackupId.Replace("'", "''"));
                            DataTable dtBackupDevice = DA.GetInfoData(SQL).Tables[0];

                            // 資料庫備援欄位須有在播放備援影音

                            if (dtBackupDevice.Rows.Count > 0)
                            {
                                DataRow drBackupRow = dtBackupDevice.Rows[0];
                                

                                // With duplicate device ids in the grid, only the first matching
                                // channel is switched.
                                ChannelVDPlay cvp = lstVDChannelPlay.Find(cvdp => cvdp.strDeviceId == strOriginId);

                                cvp.strDeviceBackupId = strBackupId;
                                cvp.drBackupChInfo = drBackupRow;
                                cvp.bNeedPlay = true;
                                cvp.bIsPlayBackup = true;
                                lstBackupPlayCh.Add(cvp);
                            }
                        }
                    }
                }
            

            // 回復原ch影音
            for (int i = 0; i < lstBackupPlayCh.Count; i++)
                {
                    // An origin device whose back_id is back to '0' no longer needs its backup.
                    SQL = string.Format("SELECT * FROM avmediaserver WHERE DeviceId='{0}' AND back_id='0'", lstBackupPlayCh[i].strDeviceId.Replace("'", "''"));
                    DataTable dtBackupDevice = DA.GetInfoData(SQL).Tables[0];
                    if (dtBackupDevice.Rows.Count > 0)
                    {
                        // The Contains check keeps each channel in the go-back list at most once
                        // across repeated checks.
                        if (!lstNeedGoBack.Contains(lstBackupPlayCh[i]))
                            lstNeedGoBack.Add(lstBackupPlayCh[i]);
                        lstBackupPlayCh[i].bNeedPlay = true;
                        lstBackupPlayCh[i].bIsPlayBackup = false;
                        lstBackupPlayCh[i].strDeviceBackupId = "0";
                    }
                }

                // 重置 lstBackupPlayCh
                for (int i = 0; i < lstNeedGoBack.Count; i++)
                {
                    // A returning channel leaves the backup list here but stays in lstNeedGoBack
                    // until DoPlayTargetVD plays it from its origin.
                    if (lstBackupPlayCh.Contains(lstNeedGoBack[i]))
                        lstBackupPlayCh.Remove(lstNeedGoBack[i]);
                }

                // Cleared at the end so that a later call can check again.
                bIsCheckingMappCh = false;
            }
        }


        private void DoChangeChannelBorder(string strCurrentHover)
        {
        }

        #endregion Functional Function

        #region Form Design
             
        /// <summary>
        /// Sets built-in overlay defaults, then replaces them all from the user's display_config
        /// row. Each column holds three comma-separated items: colours as hex without "#", e.g.
        /// "FFFFFF,A0A0A0,000000", and numbers such as "1,1,1". Fewer than three items, bad hex or
        /// a non-integer throws.
        /// </summary>
        private void GetOsdSetting()
        {
            //IP Camera 疊字設定
            colorFont = ColorTranslator.FromHtml("#FFFFFF");            //顏色
            colorTopGradient = ColorTranslator.FromHtml("#A0A0A0");		//顏色
            colorBottomGradient = ColorTranslator.FromHtml("#000000");	//顏色
            iTime = 1;                                                  //顯示時間
            iRate = 1;                                                  //顯示位置
            iResolution = 1;                                            //顯示分辨率

            //PTZ 按鈕疊字設定
            colorFontPTZ = ColorTranslator.FromHtml("#FFFFFF");            //顏色
            colorTopGradientPTZ = ColorTranslator.FromHtml("#0000FF");     //顏色
            colorBottomGradientPTZ = ColorTranslator.FromHtml("#0000FF");  //顏色
            iTimePTZ = 1;       //顯示時間
            iRatePTZ = 1;       //顯示位置
            iResolutionPTZ = 1; //顯示分辨率


            // The user id comes from the launch arguments; single quotes are doubled before it
            // goes into the SQL text.
            string SQL = "SELECT osd_colors, osd_info, ptz_osd_colors, ptz_osd_info FROM display_config WHERE user_id = '" + strUserId_.Replace("'", "''") + "'";
            DataSet ds = DA.GetInfoData(SQL);


            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];

                    //set IP Camera OSD
                    string[] strColorSetting = dr["osd_colors"].ToString().Split(',');
                    colorFont = ColorTranslator.FromHtml("#" + strColorSetting[0]);
                    colorTopGradient = ColorTranslator.FromHtml("#" + strColorSetting[1]);
                    colorBottomGradient = ColorTranslator.FromHtml("#" + strColorSetting[2]);

                    string[] strDisplayInfo = dr["osd_info"].ToString().Split(',');
                    iTime = Int32.Parse(strDisplayInfo[0]);
                    iRate = Int32.Parse(strDisplayInfo[1]);
                    iResolution = Int32.Parse(strDisplayInfo[2]);



                    //set PTZ Control OSD
                    string[] strColorSettingPTZ = dr["ptz_osd_colors"].ToString().Split(',');
                    colorFontPTZ = ColorTranslator.FromHtml("#" + strColorSettingPTZ[0]);
                    colorTopGradientPTZ = ColorTranslator.FromHtml("#" + strColorSettingPTZ[1]);
                    colorBottomGradientPTZ = ColorTranslator.FromHtml("#" + strColorSettingPTZ[2]);

                    string[] strDisplayInfoPTZ = dr["ptz_osd_info"].ToString().Split(',');
                    iTimePTZ = Int32.Parse(strDisplayInfoPTZ[0]);
                    iRatePTZ = Int32.Parse(strDisplayInfoPTZ[1]);
                    iResolutionPTZ = Int32.Parse(strDisplayInfoPTZ[2]);
                }
            }
        }

        #endregion Form Design

        #region Inoke Thread

        /// <summary>
        /// Runs the delegate inline on the control's own thread; from any other thread BeginInvoke
        /// queues it and returns at once, so the caller cannot assume it has finished.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code.Invoke();
        }
        #endregion Inoke Thread

        #region Low Level Event
        /// <summary>
        /// Builds the grid and starts playback first, then positions the window. A position such as
        /// "100,50,800,600" places the window at (100, 50) with a size of 800×600 and saves those
        /// bounds for leaving single view.
        /// </summary>
        private void OneRallaFen_Load(object sender, EventArgs e)
        {
            DoPlayPreSettingDevice();

            if (strWindowPos == "")
                this.StartPosition = FormStartPosition.CenterScreen;
            else
            {
                string[] arrPos = strWindowPos.Split(',');
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new Point((int)(Convert.ToInt32(arrPos[0]) / TEMP), (int)(Convert.ToInt32(arrPos[1]) / TEMP));
                pointOrigin = this.Location;
                this.Size = new Size((int)(Convert.ToInt32(arrPos[2]) / TEMP), (int)(Convert.ToInt32(arrPos[3]) / TEMP));
                sizeOrigin = this.Size;
            }
        }



        /// <summary>
        /// Releases and closes every decoder that was created; each call is wrapped on its own, so
        /// an exception from one channel is logged and the others are still released.
        /// </summary>
        private void OneRallaFen_FormClosing(object sender, FormClosingEventArgs e)
        {
            for (int i = 0; i < lstVDChannelPlay.Count; i++)
            {
                try
                {
                    lstVDChannelPlay[i].DVObj.get_Release(0);
                    lstVDChannelPlay[i].DVObj.get_LiveClose(0);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }
        #endregion
    }
}
