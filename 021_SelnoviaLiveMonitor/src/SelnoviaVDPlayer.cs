/*
 * Shows live video from one or more cameras, each in an ActiveX decoder control placed in a grid.
 * The constructor reads the launch arguments and loads the direct-device table, the OSD colours
 * and the video settings, and the Load handler then fetches either an area's devices or one
 * device. SetLayoutView sizes the grid and SetupGUI creates one panel and decoder per row,
 * recording each in lstVDChannelPlay. DoCheckBackupMappingLive may switch entries to a backup row,
 * and DoPlayListCh configures and opens every decoder on a thread-pool thread. With a single
 * channel, a successful multicast login starts a second, high-resolution decoder, and once that
 * one logs in, the first decoder is closed and removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using DataAccessLibrary;
using CMS.Utility;
using AxVideoDecoderLib;

namespace SelnoviaLiveMonitor
{
    public partial class SelnoviaVDPlayer : Form
    {
        /// <summary>
        /// Data access built from the database type and location given at launch. Every query in
        /// this form goes through it.
        /// </summary>
        DataAccess DA;
        SQLite_DataAccess DALite;

        /// <summary>
        /// Host and port of the database that vdobj_OnLButtonDown updates when a PTZ direct device
        /// is clicked in single-channel view.
        /// </summary>
        private string strSelectionIp_ = "127.0.0.1";
        private string strSelectionPort_ = "3306";
        /// <summary>
        /// Stays "0" unless the first argument sets it. Because Load only uses the area query for
        /// values above zero, "0" leads to the single-device path.
        /// </summary>
        private string strCurrentAreaId = "0";
        private string strUserId = "0";
        /// <summary>
        /// Read by Load only when the area id is not above zero; GetSingleDeviceInfo then looks
        /// this device up.
        /// </summary>
        private string strCurrentDeviceId = "0";
        /// <summary>
        /// Filled only by GetSingleDeviceInfo and keyed by device_id. A key may hold null, and the
        /// play code treats that the same as a missing key. It is read only when isMediaServer is
        /// set.
        /// </summary>
        private Dictionary<string, Proxy> DictProxy = new Dictionary<string, Proxy>();
        /// <summary>
        /// One entry per decoder created by SetupGUI, in grid order. Event handlers find an entry
        /// by matching the decoder's Name to strDeviceId, and HideD1 and BtnAlarm_Click use index
        /// 0.
        /// </summary>
        private List<ChannelVDPlay> lstVDChannelPlay;
        private Hashtable ht = new Hashtable();
        //live setting
        private Color colorFont;
        /// <summary>
        /// Standard OSD colours and flags. GetOsdSetting fills them with defaults first and then
        /// overwrites them from the user's display_config row.
        /// </summary>
        private Color colorTopGradient;
        private Color colorBottomGradient;
        private int iTime; // 0 = off, 1 = on
        /// <summary>
        /// Passed to the decoder as live-config item 6; the comments at that call mark 0 as off.
        /// </summary>
        private int iRate;
        private int iResolution;
        //ptz setting
        private Color colorFontPTZ;
        /// <summary>
        /// PTZ counterparts of the standard OSD settings, applied after the standard ones to direct
        /// devices flagged is_PTZ.
        /// </summary>
        private Color colorTopGradientPTZ;
        private Color colorBottomGradientPTZ;
        private int iTimePTZ;
        private int iRatePTZ;
        private int iResolutionPTZ;
        // channel info
        public int iChannels_ = 0;
        /// <summary>
        /// Becomes the LIMIT of the mapped-area query. The area "0" query uses its own LIMIT 0, 16.
        /// </summary>
        private int iMaxChannels = 32;
        /// <summary>
        /// When true, a login shows the form, the decoders get a double-click-to-close handler, and
        /// GetDeviceRTSP picks the record path for recorder channels.
        /// </summary>
        private bool isHighResFullScreen = false;
        /// <summary>
        /// Decoder and channel that were last right-clicked. SetHighRes, SetMedRes and SetLowRes
        /// act on them, so a right-click must come before any menu choice.
        /// </summary>
        private AxVideoDecoderObj vdCurrent;
        private ChannelVDPlay cpCurrent;
        private SnapshotLib snapshotLib = new SnapshotLib();
        /// <summary>
        /// Direct-camera rows keyed on DeviceId by GetDirectDevices, so that Rows.Contains and
        /// Rows.Find can tell whether a played device is a PTZ camera.
        /// </summary>
        private System.Data.DataTable dtDirectDevice = new System.Data.DataTable();
        /// <summary>
        /// One menu instance shared by every decoder; vdobj_OnRButtonUp shows it at the cursor.
        /// </summary>
        private ContextMenuStrip cmsResolution;
        /// <summary>
        /// Both flags stay false unless system_config holds a row with a value of 1.
        /// </summary>
        private bool isMediaServer = false;
        private bool isSoftwareDecoding = false;
        /// <summary>
        /// Created by SetupGUI only when the device table has exactly one row. It shares the panel
        /// of the first decoder and takes over from it after login.
        /// </summary>
        private AxVideoDecoderObj vdobjHigh = null;
        /// <summary>
        /// Caches the cover flag per "ip:port", so CheckifNeedCover contacts each host once, even
        /// when the request failed.
        /// </summary>
        private Hashtable htCheckedUriStatus = new Hashtable();
        /// <summary>
        /// Shared by every channel. The play code overwrites it with the transfer method it last
        /// chose, and the live-info handlers read it back.
        /// </summary>
        private string ConnectionType_ = "MULTICAST";
        /// <summary>
        /// Copy of the starting method, taken in the constructor. Each DoPlayTargetVD call begins
        /// from this value and not from the last method written.
        /// </summary>
        private string ConnectionTypeSetting_;

        /// <summary>
        /// Expects arr as area id, user id, optional database type and optional device id, in that
        /// order.
        /// </summary>
        public SelnoviaVDPlayer(string[] arr)
        {
            // Builds the designer's 2x2 grid and the tooltip first. The layout methods later
            // remove that grid and add their own, and AddPnlCtrl relies on the tooltip existing.
            InitializeComponent();
            ConnectionTypeSetting_ = ConnectionType_;
            // area id
            string DB_TYPE = "SQLite";
            if (arr.Length > 0)
            {
                // A non-empty array is read as holding both an area id and a user id.
                strCurrentAreaId = arr[0];
                strUserId = arr[1];
            }
            Debug.WriteLine("areaID = " + strCurrentAreaId + ", userID = " + strUserId);
            // DB Type
            if (arr.Length > 2) DB_TYPE = arr[2];
            Debug.WriteLine("[LOG] DB Class: " + DB_TYPE);
            if (arr.Length > 3) strCurrentDeviceId = arr[3];
            Debug.WriteLine("deviceID = " + strCurrentDeviceId);
            // The default is an SQLite file name. Any type string containing "MySQL" makes the
            // location the application's config file instead.
            string DB_LOCATION = "avm600system.db3";
            if (DB_TYPE.Contains("MySQL")) DB_LOCATION = "CMS.exe.config";
            this.DA = new DataAccess(DB_TYPE, DB_LOCATION);
            this.DALite = new SQLite_DataAccess();
            // These three loads run before the Load event, and GetOsdSetting filters on strUserId,
            // so the arguments must already be parsed.
            GetDirectDevices();
            GetOsdSetting();
            GetVideoSetting();
            // resolution context menu
            cmsResolution = new ContextMenuStrip();
            // The bold title and the separator have no click handlers; only the three resolution
            // items act.
            ToolStripLabel titleLabel = new ToolStripLabel("Resolution");
            titleLabel.Font = new Font(Control.DefaultFont, FontStyle.Bold);
            cmsResolution.Items.Add(titleLabel);
            cmsResolution.Items.Add(new ToolStripSeparator());
            // Each item calls the matching Set*Res method, which sends a parameter request for
            // cpCurrent through vdCurrent.
            cmsResolution.Items.Add("High", null, new System.EventHandler(hires_Click));
            cmsResolution.Items.Add("Medium", null, new System.EventHandler(meres_Click));
            cmsResolution.Items.Add("Low", null, new System.EventHandler(lores_Click));
        }

        private void SelnoviaVDPlayer_Load(object sender, EventArgs e)
        {
            // SetLayoutView runs SetupGUI synchronously here, because Load is on the UI thread and
            // UIThreadWork then calls the code directly. The channel list is therefore ready
            // before the backup check and the play start.
            DataTable dtResult;
            // Convert.ToInt32 throws on a non-numeric area id. Any value above zero selects the
            // mapped-area query.
            if (Convert.ToInt32(strCurrentAreaId) > 0)
                dtResult = GetAreaDevice(strCurrentAreaId);
            else
                dtResult = GetSingleDeviceInfo(strCurrentDeviceId);

            // With no rows, SetupInitialGUI shows one empty black cell and no decoder is created.
            if (dtResult.Rows.Count > 0)
            {
                // The order matters: the layout builds lstVDChannelPlay, the backup check edits
                // its entries, and only then does the play step read bNeedPlay and bIsPlayBackup.
                SetLayoutView(dtResult);
                DoCheckBackupMappingLive();
                DoPlayListCh(lstVDChannelPlay);
            }
            else
                SetupInitialGUI();
        }

        // resolution control
        private void hires_Click(object sender, EventArgs e)
        {
            // Handles the "High" item of the resolution menu.
            SetHighRes();
        }

        private void meres_Click(object sender, EventArgs e)
        {
            // Handles the "Medium" item.
            SetMedRes();
        }

        private void lores_Click(object sender, EventArgs e)
        {
            // Handles the "Low" item.
            SetLowRes();
        }

        public void SetHighRes()
        {
            // Builds a SET_PARAMETER request for the right-clicked channel. With the media-server
            // stream on, nothing is sent.
            DataRow dtRow = cpCurrent.drOriginChInfo;
            if (isMediaServer)
            {

            }
            else
            {
                // check device type
                // v7 , v.1.3.4230, v6 
                String strDeviceType = "";
                String strUserID = dtRow["SourceUserId"].ToString(); ;
                String strPassWord = dtRow["SourceUserPw"].ToString(); ;
                String strPost = "";
                // Recorders use "video_source:". Other devices are classified by device_args, and
                // "Profile" is tested before "ResolutionIndependent", so a value containing both
                // counts as a profile device.
                if (dtRow["is_NVR"].ToString() == "1" || dtRow["is_DVR"].ToString() == "1")
                {
                    strDeviceType = "VR";
                    strPost += "video_source:";
                }
                else
                {
                    if (dtRow["device_args"].ToString().Contains("Profile"))
                    {
                        strDeviceType = "pro";
                        strPost += "profile=";
                    }
                    else
                    {
                        if (dtRow["device_args"].ToString().Contains("ResolutionIndependent"))
                        {
                            strDeviceType = "res";
                            strPost += "resolution=";
                        }
                        else
                        {
                            strDeviceType = "old";
                            strPost += "resolution=";
                        }
                    }
                }
                // The high choices are RECORD with the channel number for recorders, profile 1,
                // HD1080P, or SXGA for the remaining devices.
                if (strDeviceType == "VR") { // v7
                    strPost += "RECORD&CH=" + cpCurrent.iChannel;
                } else if (strDeviceType == "pro") {//v.1.3.4230
                    strPost += "1";
                }else if (strDeviceType == "res") {//v7
                    strPost += "HD1080P";
                }else if (strDeviceType == "old") {//v6
                    strPost += "SXGA";
                }
                String openUri = String.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", dtRow["SourceIp"], dtRow["SourcePort"], strPost);
                // The request is skipped only for channel 0 of a DVR; every other channel sends it
                // with the source credentials.
                if (cpCurrent.iChannel != 0 || dtRow["is_DVR"].ToString() != "1")
                {
                    vdCurrent.get_SetParameter(0, strUserID, strPassWord, openUri);
                }
            }
        }

        public void SetMedRes()
        {
            // Same classification as SetHighRes, but it asks for the middle stream.
            DataRow dtRow = cpCurrent.drOriginChInfo;
            if (isMediaServer)
            {

            }
            else
            {
                // check device type
                // v7 , v.1.3.4230, v6 
                String strDeviceType = "";
                String strUserID = dtRow["SourceUserId"].ToString(); ;
                String strPassWord = dtRow["SourceUserPw"].ToString(); ;
                String strPost = "";
                if (dtRow["is_NVR"].ToString() == "1" || dtRow["is_DVR"].ToString() == "1")
                {
                    strDeviceType = "VR";
                    strPost += "video_source:";
                }
                else
                {
                    if (dtRow["device_args"].ToString().Contains("Profile"))
                    {
                        strDeviceType = "pro";
                        strPost += "profile=";
                    }
                    else
                    {
                        if (dtRow["device_args"].ToString().Contains("ResolutionIndependent"))
                        {
                            strDeviceType = "res";
                            strPost += "resolution=";
                        }
                        else
                        {
                            strDeviceType = "old";
                            strPost += "resolution=";
                        }
                    }
                }
                // The medium choices are PC with the channel number, profile 2, or VGA for both
                // resolution-based device kinds.
                if (strDeviceType == "VR")
                { // v7
                    strPost += "PC&CH=" + cpCurrent.iChannel;
                }
                else if (strDeviceType == "pro")
                {//v.1.3.4230
                    strPost += "2";
                }
                else if (strDeviceType == "res")
                {//v7
                    strPost += "VGA";
                }
                else if (strDeviceType == "old")
                {//v6
                    strPost += "VGA";
                }
                String openUri = String.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", dtRow["SourceIp"], dtRow["SourcePort"], strPost);
                if (cpCurrent.iChannel != 0 || dtRow["is_DVR"].ToString() != "1")
                {
                    vdCurrent.get_SetParameter(0, strUserID, strPassWord, openUri);
                }
            }
        }

        public void SetLowRes() {
            // Same classification as the other two methods, but it asks for the lowest stream.
            DataRow dtRow = cpCurrent.drOriginChInfo;
            if (isMediaServer)
            {

            }
            else
            {
                // check device type
                // v7 , v.1.3.4230, v6 
                String strDeviceType = "";
                String strUserID = dtRow["SourceUserId"].ToString(); ;
                String strPassWord = dtRow["SourceUserPw"].ToString(); ;
                String strPost = "";
                if (dtRow["is_NVR"].ToString() == "1" || dtRow["is_DVR"].ToString() == "1")
                {
                    strDeviceType = "VR";
                    strPost += "video_source:";
                }
                else
                {
                    if (dtRow["device_args"].ToString().Contains("Profile"))
                    {
                        strDeviceType = "pro";
                        strPost += "profile=";
                    }
                    else if (dtRow["device_args"].ToString().Contains("ResolutionIndependent"))
                    {
                        strDeviceType = "res";
                        strPost += "resolution=";
                    }
                    else
                    {
                        strDeviceType = "old";
                        strPost += "resolution=";
                    }
                }

                // The low choices are MOBILE with the channel number, profile 3, or QVGA for both
                // resolution-based device kinds.
                if (strDeviceType == "VR")
                { // v7
                    strPost += "MOBILE&CH=" + cpCurrent.iChannel;
                }
                else if (strDeviceType == "pro")
                {//v.1.3.4230
                    strPost += "3";
                }
                else if (strDeviceType == "res")
                {//v7
                    strPost += "QVGA";
                }
                else if (strDeviceType == "old")
                {//v6
                    strPost += "QVGA";
                }
                // For example, a recorder channel 2 gives "...&video_source:MOBILE&CH=2".
                String openUri = String.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}", dtRow["SourceIp"], dtRow["SourcePort"], strPost);
                if (cpCurrent.iChannel != 0 || dtRow["is_DVR"].ToString() != "1")
                {
                    vdCurrent.get_SetParameter(0, strUserID, strPassWord, openUri);
                }
            }
        }

        // all methods
        private void GetDirectDevices()
        {
            // Reads only direct cameras that have a group id, and the LEFT JOIN adds each group's
            // is_PTZ flag.
            string strQuery = String.Format("SELECT A.DeviceId, A.SourceIp, A.SourcePort, A.SourceUserId, A.SourceUserPw, A.device_group_id, A.device_name, B.is_PTZ FROM privilege_device_camera_direct AS A LEFT JOIN privilege_device_group AS B ON A.device_group_id = B.device_group_id WHERE A.device_group_id != '' ORDER BY A.rowid ASC");
            this.dtDirectDevice = DA.GetInfoData(strQuery).Tables[0];
            // A single-column key on DeviceId is what Rows.Contains and Rows.Find depend on in the
            // play code and in vdobj_OnLButtonDown.
            DataColumn[] keys = new DataColumn[1];
            keys[0] = this.dtDirectDevice.Columns["DeviceId"];
            this.dtDirectDevice.PrimaryKey = keys;
        }

        /// <summary>
        /// Sets every OSD field to a default first, so a user without a display_config row still
        /// gets complete settings.
        /// </summary>
        private void GetOsdSetting()
        {
            this.colorFont = ColorTranslator.FromHtml("#FFFFFF");
            this.colorTopGradient = ColorTranslator.FromHtml("#A0A0A0");
            this.colorBottomGradient = ColorTranslator.FromHtml("#000000");
            this.iTime = 1;
            this.iRate = 1;
            this.iResolution = 1;
            this.colorFontPTZ = ColorTranslator.FromHtml("#FFFFFF");
            this.colorTopGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            this.colorBottomGradientPTZ = ColorTranslator.FromHtml("#0000FF");
            this.iTimePTZ = 1;
            this.iRatePTZ = 1;
            this.iResolutionPTZ = 1;
            // The user id has its quotes doubled by EscapeSql before it goes into the literal.
            string strQuery = "SELECT osd_colors, osd_info, ptz_osd_colors, ptz_osd_info FROM display_config WHERE user_id = '" + EscapeSql(strUserId) + "'";
            DataSet ds = DA.GetInfoData(strQuery);
            // Only the first row is read. With no table or no row the defaults stay in place.
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // The stored colours are comma-separated hex values without a '#', in the
                    // order font, top gradient, bottom gradient. For example,
                    // "FFFFFF,A0A0A0,000000" gives a white font over a grey-to-black gradient.
                    string[] strColorArr = dr["osd_colors"].ToString().Split(',');
                    this.colorFont = ColorTranslator.FromHtml("#" + strColorArr[0]);
                    this.colorTopGradient = ColorTranslator.FromHtml("#" + strColorArr[1]);
                    this.colorBottomGradient = ColorTranslator.FromHtml("#" + strColorArr[2]);
                    
                    // osd_info holds three integers in the order time, rate, resolution, such as
                    // "1,0,1". A missing part or a non-number throws here, and nothing in this
                    // method catches it.
                    string[] strInfoArr = dr["osd_info"].ToString().Split(',');
                    this.iTime = Int32.Parse(strInfoArr[0]);
                    this.iRate = Int32.Parse(strInfoArr[1]);
                    this.iResolution = Int32.Parse(strInfoArr[2]);

                    // PTZ colours and flags use the same formats as the standard ones.
                    strColorArr = dr["ptz_osd_colors"].ToString().Split(',');
                    this.colorFontPTZ = ColorTranslator.FromHtml("#" + strColorArr[0]);
                    this.colorTopGradientPTZ = ColorTranslator.FromHtml("#" + strColorArr[1]);
                    this.colorBottomGradientPTZ = ColorTranslator.FromHtml("#" + strColorArr[2]);

                    strInfoArr = dr["ptz_osd_info"].ToString().Split(',');
                    this.iTimePTZ = Int32.Parse(strInfoArr[0]);
                    this.iRatePTZ = Int32.Parse(strInfoArr[1]);
                    this.iResolutionPTZ = Int32.Parse(strInfoArr[2]);
                }
            }
        }

        /// <summary>
        /// Reads the media-server and software-decoding switches, which decide how DoPlayTargetVD
        /// opens streams.
        /// </summary>
        private void GetVideoSetting()
        {
            string strQuery = String.Format("SELECT use_ms_stream, soft_decoding FROM system_config");
            DataSet ds = DA.GetRemoteInfoData(strQuery, "127.0.0.1", "3306");
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // Only a value of exactly 1 turns a feature on.
                    isMediaServer = Convert.ToInt32(dr["use_ms_stream"]) == 1;
                    isSoftwareDecoding = Convert.ToInt32(dr["soft_decoding"]) == 1;
                }
            }
        }

        /// <summary>
        /// Returns the devices the user may watch live: every device for area "0", or the devices
        /// mapped to an area. It sets iChannels_ to the number of rows returned.
        /// </summary>
        private DataTable GetAreaDevice(string strAreaId)
        {
            string strQuery = "";
            // The area "0" branch takes all permitted devices except recorder "/ch0" entries,
            // ordered by device_id and limited to the first 16.
            if (strAreaId == "0")
            {
                // The PARENT subquery finds the recorder "/ch0" entry on the same IP whose port
                // matches, or whose port range covers the direct port. For example, a parent at
                // port 8000 matches direct ports 8000 to 8016. Its DeviceId comes back as
                // parent_id.
                strQuery = String.Format("SELECT *, PARENT.DeviceId AS parent_id " +
                                         "FROM privilege_device AS DEV " +
                                            "LEFT JOIN privilege_device_additional AS DEVA ON DEV.device_id = DEVA.device_id " +
                                            "LEFT JOIN avmediaserver AS AVM ON DEV.device_id = AVM.DeviceId " +
                                            "LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id " +
                                            "LEFT JOIN (SELECT * FROM privilege_user_device_permission WHERE UserId='{0}') AS Permission ON DEV.device_id = Permission.deviceId " +
                                            "LEFT JOIN privilege_device_camera_direct AS DIRECT ON AVM.DeviceId = DIRECT.DeviceId " +
                                            "LEFT JOIN(SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND(is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND(AVM.SourcePort = PARENT.SourcePort OR(DIRECT.SourcePort >= PARENT.SourcePort AND DIRECT.SourcePort <= PARENT.SourcePort + 16)) " +
                                         "WHERE Permission.live = '1' AND SourceCh != '/ch0' ORDER BY DEV.device_id LIMIT 0, 16", EscapeSql(strUserId));
            }
            else
            {
                // Mapped areas keep their mapping order (MAP.rowid) and are capped at
                // iMaxChannels. Requiring Permission.live = '1' drops devices with no permission
                // row.
                strQuery = String.Format("SELECT *, PARENT.DeviceId AS parent_id " +
                                         "FROM privilege_device_area_mapping AS MAP " +
                                            "LEFT JOIN privilege_device AS DEV ON MAP.device_id = DEV.device_id " +
                                            "LEFT JOIN privilege_device_additional AS DEVA ON MAP.device_id = DEVA.device_id " +
                                            "LEFT JOIN avmediaserver AS AVM ON MAP.device_id = AVM.DeviceId " +
                                            "LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id " +
                                            "LEFT JOIN (SELECT * FROM privilege_user_device_permission WHERE UserId='{1}') AS Permission ON MAP.device_id = Permission.deviceId " +
                                            "LEFT JOIN privilege_device_camera_direct AS DIRECT ON AVM.DeviceId = DIRECT.DeviceId " +
                                            "LEFT JOIN(SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND(is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND(AVM.SourcePort = PARENT.SourcePort OR(DIRECT.SourcePort >= PARENT.SourcePort AND DIRECT.SourcePort <= PARENT.SourcePort + 16)) " +
                                         "WHERE MAP.area_id = '{0}' AND Permission.live = '1' ORDER BY MAP.rowid ASC LIMIT {2}", EscapeSql(strAreaId), EscapeSql(strUserId), this.iMaxChannels);
            }

            // Tables[0] is used without a count check.
            DataTable dtResult = DA.GetInfoData(strQuery).Tables[0];
            Debug.WriteLine(dtResult.Rows.Count);
            // primary key
            DataColumn[] keys = new DataColumn[1];
            // Setting a primary key on DeviceId throws if two rows share a DeviceId or if one is
            // null.
            keys[0] = dtResult.Columns["DeviceId"];
            dtResult.PrimaryKey = keys;
            // This count drives SetLayoutView's grid size and the single-channel behaviour.
            iChannels_ = dtResult.Rows.Count;
            Debug.WriteLine("area chls = " + iChannels_);
            return dtResult;
        }

        private static string EscapeSql(string strValue)
        {
            // Doubles each single quote so the value stays inside its SQL literal, for example a'b
            // becomes a''b. Null becomes an empty string.
            return strValue == null ? "" : strValue.Replace("'", "''");
        }

        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            // On another thread the code is queued with BeginInvoke and the caller does not wait.
            // On the UI thread it runs at once, so callers there get synchronous behaviour.
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code.Invoke();
        }

        public void SetupInitialGUI()
        {
            // video wall
            lstVDChannelPlay = new List<ChannelVDPlay>();
            // table layout
            this.Controls.Remove(tlpLive);
            // Shown when no device rows come back: it replaces the current grid with one black 1x1
            // cell and leaves the channel list empty.
            tlpLive = new TableLayoutPanel() { BackColor = Color.Black, Dock = DockStyle.Fill, CellBorderStyle = TableLayoutPanelCellBorderStyle.Single, ColumnCount = 1, RowCount = 1 };
            for (int i = 0; i < 1; i++) tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            for (int i = 0; i < 1; i++) tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.Controls.Add(tlpLive);
            for (int iY = 0; iY < tlpLive.RowCount; iY++)
            {
                for (int iX = 0; iX < tlpLive.ColumnCount; iX++)
                {
                    try
                    {
                        Panel pnl = new Panel() { Dock = DockStyle.Fill, Margin = new Padding(0), BackColor = Color.Black};
                        tlpLive.Controls.Add(pnl, iX, iY);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        Debug.WriteLine(ex.Source);
                        Debug.WriteLine(ex.StackTrace);
                    }
                }
            }
        }

        private void SetLayoutView(DataTable dt)
        {
            int iX = 0;
            int iY = 0;

            // Maps the channel count to columns (iX) by rows (iY), with columns never fewer than
            // rows. For example, 10 channels give 4x3 and 5 give 3x2. Counts above 100, or 0,
            // leave both at 0.
            if (iChannels_ > 90 && iChannels_ <= 100) { iX = 10; iY = 10; }
            else if (iChannels_ > 81 && iChannels_ <= 90) { iX = 10; iY = 9; }
            else if (iChannels_ > 72 && iChannels_ <= 81) { iX = 9; iY = 9; }
            else if (iChannels_ > 64 && iChannels_ <= 72) { iX = 9; iY = 8; }
            else if (iChannels_ > 56 && iChannels_ <= 64) { iX = 8; iY = 8; }
            else if (iChannels_ > 49 && iChannels_ <= 56) { iX = 8; iY = 7; }
            else if (iChannels_ > 42 && iChannels_ <= 49) { iX = 7; iY = 7; }
            else if (iChannels_ > 36 && iChannels_ <= 42) { iX = 7; iY = 6; }
            else if (iChannels_ > 30 && iChannels_ <= 36) { iX = 6; iY = 6; }
            else if (iChannels_ > 25 && iChannels_ <= 30) { iX = 6; iY = 5; }
            else if (iChannels_ > 20 && iChannels_ <= 25) { iX = 5; iY = 5; }
            else if (iChannels_ > 16 && iChannels_ <= 20) { iX = 5; iY = 4; }
            else if (iChannels_ > 12 && iChannels_ <= 16) { iX = 4; iY = 4; }
            else if (iChannels_ > 9 && iChannels_ <= 12) { iX = 4; iY = 3; }
            else if (iChannels_ > 6 && iChannels_ <= 9) { iX = 3; iY = 3; }
            else if (iChannels_ > 4 && iChannels_ <= 6) { iX = 3; iY = 2; }
            else if (iChannels_ > 1 && iChannels_ <= 4) { iX = 2; iY = 2; }
            else if (iChannels_ == 1) { iX = 1; iY = 1; }

            // Runs SetupGUI on the UI thread. Called from Load, it finishes before this method
            // returns.
            UIThreadWork(this, () => { SetupGUI(iX, iY, dt); });
        }

        /// <summary>
        /// Rebuilds the grid from the rows in dt and creates one decoder entry per playable row.
        /// Layout is suspended for the whole rebuild.
        /// </summary>
        public void SetupGUI(int iX, int iY, DataTable dt)
        {
            // video wall
            this.lstVDChannelPlay = new List<ChannelVDPlay>();
            this.SuspendLayout();
            // table layout
            this.Controls.Remove(this.tlpLive);
            // A single channel gets one more row for the control bar added by AddPnlCtrl.
            if (iChannels_ == 1)
            {
                tlpLive = new TableLayoutPanel() { BackColor = Color.Black, Dock = DockStyle.Fill, CellBorderStyle = TableLayoutPanelCellBorderStyle.Single, ColumnCount = iX, RowCount = iY+1 };
            }
            else
            {
                tlpLive = new TableLayoutPanel() { BackColor = Color.Black, Dock = DockStyle.Fill, CellBorderStyle = TableLayoutPanelCellBorderStyle.Single, ColumnCount = iX, RowCount = iY };
            }
            // Rows and columns share the space evenly: with 3x2, each column takes 33.3% and each
            // row 50%. In single mode the extra row is a fixed 24 pixels.
            for (int i = 0; i < iX; i++) tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iX));
            for (int i = 0; i < iY; i++) tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iY));
            if (iChannels_ == 1) {
                tlpLive.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
                // AddPnlCtrl places the bar at column 0, row 1, which is the extra row.
                AddPnlCtrl();
            }
            this.Controls.Add(tlpLive);

            // The cell index runs row by row, and row iChannel of dt goes into cell iChannel.
            // Cells past iChannels_ stay empty.
            int iChannel = 0;
            for (int iY_ = 0; iY_ < tlpLive.RowCount; iY_++)
            {
                for (int iX_ = 0; iX_ < tlpLive.ColumnCount; iX_++)
                {
                    if (iChannel < iChannels_)
                    {
                        try
                        {
                            DataRow dr = dt.Rows[iChannel];
                            Panel pnl = new Panel() { Dock = DockStyle.Fill, Margin = new Padding(0), BackColor = Color.Black };
                            tlpLive.Controls.Add(pnl, iX_, iY_);
                            // A row with device_id "0" or an empty group id gets only a black
                            // panel, with no decoder and no list entry.
                            if (dr["device_id"].ToString() != "0" && dr["device_group_id"].ToString() != "")
                            {
                                AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                                // Properties are set and the control is added to its panel between
                                // BeginInit and EndInit, which is how an ActiveX host control is
                                // initialised.
                                vdobj.BeginInit();
                                vdobj.Margin = new Padding(0);
                                vdobj.Dock = DockStyle.Fill;
                                vdobj.ContextMenuStrip = cmsResolution;
                                pnl.Controls.Add(vdobj);
                                vdobj.EndInit();

                                // added hires emap live
                                if (dt.Rows.Count == 1)
                                {
                                    // Made only when the table has a single row. It fills the same
                                    // panel, so HideD1 can remove the first decoder and leave this
                                    // one showing.
                                    this.vdobjHigh = new AxVideoDecoderObj();
                                    this.vdobjHigh.BeginInit();
                                    this.vdobjHigh.Margin = new Padding(0);
                                    this.vdobjHigh.Dock = DockStyle.Fill;
                                    pnl.Controls.Add(this.vdobjHigh);
                                    this.vdobjHigh.EndInit();
                                }
                                
                                // device name
                                string strMappingChannelInfo = "";
                                // A mapping_ch_id of -1 means no channel prefix. For example,
                                // mapping 3 and name Cam gives "CH: 3, Name: Cam".
                                if (dr["mapping_ch_id"].ToString() != "-1")
                                    strMappingChannelInfo = String.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());
                                // A backup id of "0" means the origin row is played. bNeedPlay
                                // makes DoPlayTargetVD open the channel.
                                ChannelVDPlay cvdp = new ChannelVDPlay() {
                                    pVD = pnl,
                                    drOriginChInfo = dr,
                                    strDeviceBackupId = "0",
                                    iTableX = iX_,
                                    iTableY = iY_,
                                    iChannel = GetDevicChNum(dr),
                                    strDeviceId = dr["DeviceId"].ToString(),
                                    strDeviceName = String.Format("{0}Name: {1}", strMappingChannelInfo, dr["device_name"].ToString()),
                                    bNeedPlay = true,
                                    bIsPlayBackup = false,
                                    DVObj = vdobj
                                };
                                // The event handlers find the entry by this Name, so it must equal
                                // strDeviceId. Both come from the DeviceId column, because DataRow
                                // name lookup falls back to a case-insensitive match.
                                cvdp.DVObj.Name = dr["deviceId"].ToString();
                                if (dr["device_args"] != DBNull.Value) cvdp.strStreamSource = dr["device_args"].ToString();
                                // Can make a blocking HTTP request of up to about a second for
                                // each host not yet cached, on the thread running SetupGUI.
                                CheckifNeedCover(cvdp);
                                lstVDChannelPlay.Add(cvdp);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row that throws keeps whatever it had already added to the grid
                            // and gets no list entry; the loop goes on with the next cell.
                            Debug.WriteLine(ex.Message);
                            Debug.WriteLine(ex.Source);
                            Debug.WriteLine(ex.StackTrace);
                        }
                    }
                    // Counts every cell, filled or not, so the cell index stays in step with the
                    // row index.
                    iChannel++;
                }
            }
            this.ResumeLayout(true);
        }

        private int GetDevicChNum(DataRow dr)
        {
            int iChannel = 0;
            // Strips "/ch" from SourceCh, so "/ch5" gives 5 and "/ch0" gives 0. Anything else that
            // is not a number throws FormatException.
            iChannel = Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", "")); //8263 / 9263
            return iChannel;
        }

        public void CheckifNeedCover(ChannelVDPlay cvp)
        {
            // The cache key is "ip:port". Channels on the same host reuse one answer.
            string strIpAndPort = String.Format("{0}:{1}", cvp.drOriginChInfo["SourceIp"].ToString(), cvp.drOriginChInfo["SourcePort"].ToString());
            if (!this.htCheckedUriStatus.ContainsKey(strIpAndPort))
            {
                string strShowCoverResult = "OFF";
                bool bShowCoverResult = false;
                try
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    // Sends a GET with the source credentials to the guest login CGI, with a 1000
                    // ms timeout and no keep-alive.
                    string loginUrl = string.Format("http://{0}/cgi-bin/guest/Login.cgi", strIpAndPort); ;
                    // casting bug fix, Credentials 때문에 HttpWebRequest -> WebRequest로 수정하는 경우 Timeout 연산 실패 문제 발생 수정
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(loginUrl);
                    request.Timeout = 1000;
                    request.KeepAlive = false;
                    request.Method = WebRequestMethods.Http.Get;
                    request.Credentials = new NetworkCredential(cvp.drOriginChInfo["SourceUserId"].ToString(), cvp.drOriginChInfo["SourceUserPw"].ToString());
                    //Get response
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
                    string resultMsg = sr.ReadToEnd();
                    if (resultMsg != "")
                    {
                        // Reads the lines of the reply and takes the text after '=' on the first
                        // line containing "Supervisor-Covert-Unlock=". For example,
                        // "Supervisor-Covert-Unlock=ON" gives "ON".
                        string[] lines = resultMsg.Split('\n');
                        for (int i = 0; i < lines.Length; ++i)
                        {
                            if (lines[i].Contains("Supervisor-Covert-Unlock="))
                            {
                                strShowCoverResult = lines[i].Split('=')[1];
                                break;
                            }
                        }
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    // Any failure, including a timeout or an HTTP error status, leaves the result
                    // at "OFF".
                    Debug.WriteLine("===== " + ex.Message);
                    Debug.WriteLine("===== " + ex.Source);
                    Debug.WriteLine("===== " + ex.StackTrace);
                }
                finally
                {
                    // Only an exact "ON" counts as true. The result is cached in finally, so a
                    // host that failed is never asked again.
                    if (strShowCoverResult == "ON") bShowCoverResult = true;
                    else bShowCoverResult = false;
                    this.htCheckedUriStatus.Add(strIpAndPort, bShowCoverResult);
                }
            }
            // DoPlayTargetVD and DoPlayHighRes use this flag to set live-config item 3 to 1 or 0.
            cvp.bCoverNeedShowLive = Convert.ToBoolean(this.htCheckedUriStatus[strIpAndPort]);
        }

        private DataTable GetSingleDeviceInfo(string strDeviceId)
        {
            // Same joins as GetAreaDevice, limited to one device and the user's live permission.
            // If nothing matches, Rows[0] below throws.
            string strQuery = string.Format("SELECT *, PARENT.DeviceId AS parent_id " +
                                            "FROM privilege_device AS DEV " +
                                            "LEFT JOIN privilege_device_additional AS DEVA ON DEV.device_id = DEVA.device_id " +
                                            "LEFT JOIN avmediaserver AS AVM ON DEV.device_id = AVM.DeviceId " +
                                            "LEFT JOIN privilege_device_group AS GRP ON DEV.device_group_id = GRP.device_group_id " +
                                            "LEFT JOIN (SELECT * FROM privilege_user_device_permission WHERE UserId='{1}') AS Permission ON DEV.device_id = Permission.deviceId " +
                                            "LEFT JOIN privilege_device_camera_direct AS DIRECT ON AVM.DeviceId = DIRECT.DeviceId " +
                                            "LEFT JOIN(SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS DEV_PARENT ON AVM_PARENT.DeviceId = DEV_PARENT.device_id LEFT JOIN privilege_device_group AS GRP_PARENT ON DEV_PARENT.device_group_id = GRP_PARENT.device_group_id WHERE SourceCh = '/ch0' AND(is_DVR = 1 OR is_NVR = 1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND(AVM.SourcePort = PARENT.SourcePort OR(DIRECT.SourcePort >= PARENT.SourcePort AND DIRECT.SourcePort <= PARENT.SourcePort + 16)) " +
                                            "WHERE DEV.device_id = '{0}' AND Permission.live = '1'", EscapeSql(strDeviceId), EscapeSql(strUserId));
            DataTable dt = DA.GetInfoData(strQuery).Tables[0];
            DataRow drPlayDevice = dt.Rows[0];

            List<Proxy> listProxy = new List<Proxy>();
            listProxy.Clear();
            // Reads every proxy stream with its server's address, account, suffix, source and
            // resolution level. The result goes into DictProxy for this one device.
            strQuery = "SELECT proxy_server.DeviceID, Proxy_IP, Proxy_Port, Proxy_Account, Proxy_Password, Proxy_Suffix, Suffix_Source, Resolution_level FROM proxy_stream LEFT JOIN proxy_server ON ServerKey = proxy_server.Key";
            DataSet dsResult = DA.GetInfoData(strQuery);
            if (dsResult.Tables.Count > 0)
            {
                DataTable dtResult = dsResult.Tables[0];
                for (int iProxyRow = 0; iProxyRow < dtResult.Rows.Count; iProxyRow++)
                {
                    DataRow drProxy = dtResult.Rows[iProxyRow];
                    listProxy.Add(new Proxy(drProxy["DeviceID"].ToString(), drProxy["Proxy_IP"].ToString(), drProxy["Proxy_Port"].ToString(), drProxy["Proxy_Account"].ToString(),
                        drProxy["Proxy_Password"].ToString(), drProxy["Proxy_Suffix"].ToString(), drProxy["Suffix_Source"].ToString(), drProxy["Resolution_level"].ToString()));
                }
            }

            if (drPlayDevice["is_NVR"].ToString() == "1" || drPlayDevice["is_DVR"].ToString() == "1")
            {
                var vProxyInfo = listProxy.Find(pxy => pxy.Id == drPlayDevice["parent_id"].ToString() && pxy.Source.Split('/')[4].Replace("ch", "") == drPlayDevice["SourceCh"].ToString().Substring(3));
                if (vProxyInfo != null)
                {
                    // A recorder proxy has one suffix, which serves both the PC and record paths;
                    // SuffixMobile is not set.
                    vProxyInfo.SuffixPc = vProxyInfo.Suffix;
                    vProxyInfo.SuffixRecord = vProxyInfo.Suffix;
                    DictProxy[drPlayDevice["device_id"].ToString()] = vProxyInfo;
                }
                else
                {
                    // Stores null rather than leaving the key out. DoPlayTargetVD treats a null
                    // entry and a missing key alike.
                    DictProxy[drPlayDevice["device_id"].ToString()] = null;
                }
            }
            else
            {
                // A camera needs a level "1" stream to get an entry at all. Level "0" fills the
                // record suffix and level "2" the mobile suffix, and either falls back to the
                // level-1 suffix when missing.
                var vProxyInfo = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "1");
                if (vProxyInfo != null)
                {
                    vProxyInfo.SuffixPc = vProxyInfo.Suffix;
                    DictProxy[drPlayDevice["device_id"].ToString()] = vProxyInfo;
                    // record
                    var vProxyInfoRecord = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "0");
                    if (vProxyInfoRecord != null)
                    {
                        DictProxy[drPlayDevice["device_id"].ToString()].SuffixRecord = vProxyInfoRecord.Suffix;
                    }
                    else
                    {
                        DictProxy[drPlayDevice["device_id"].ToString()].SuffixRecord = vProxyInfo.Suffix;
                    }
                    var vProxyInfoMobile = listProxy.Find(pxy => pxy.Id == drPlayDevice["device_id"].ToString() && pxy.Resolution == "2");
                    if (vProxyInfoMobile != null)
                    {
                        DictProxy[drPlayDevice["device_id"].ToString()].SuffixMobile = vProxyInfoMobile.Suffix;
                    }
                    else
                    {
                        DictProxy[drPlayDevice["device_id"].ToString()].SuffixMobile = vProxyInfo.Suffix;
                    }
                }
                else
                {
                    DictProxy[drPlayDevice["device_id"].ToString()] = null;
                }
            }
            // A single-device view always counts as one channel, whatever dt holds.
            iChannels_ = 1;
            return dt; 
        }

        private void AddPnlCtrl()
        {
            // Path label docked left. The two buttons dock to the right edge of the bar.
            Label lblPath = new Label() { ForeColor = Color.White, Dock = DockStyle.Left, Margin = new Padding(5, 0, 5, 0), Width = 400, Height = 22, Name = "lblPath", TextAlign = ContentAlignment.MiddleLeft };
            Button btnSnapshot = new Button() { BackgroundImage = Properties.Resources.camera, BackgroundImageLayout = ImageLayout.Zoom, Dock = DockStyle.Right, Margin = new Padding(0), Width = 30, Height = 24, FlatStyle = FlatStyle.Flat, Name = "btnSnapshot" };
            btnSnapshot.FlatAppearance.MouseDownBackColor = Color.Teal;
            btnSnapshot.FlatAppearance.MouseOverBackColor = Color.DimGray;
            btnSnapshot.Click += new EventHandler(BtnSnapshot_Click);
            tooltip.SetToolTip(btnSnapshot, "Get Shapshot");

            // The Tag stores "Off" or "On", and BtnAlarm_Click reads it to decide which value to
            // send.
            Button btnAlarm = new Button() { BackgroundImage = Properties.Resources.alarmoff, BackgroundImageLayout = ImageLayout.Zoom, Dock = DockStyle.Right, Margin = new Padding(0), Width = 30, Height = 24, FlatStyle = FlatStyle.Flat, Tag = "Off", Name = "btnAlarm" };
            btnAlarm.FlatAppearance.MouseDownBackColor = Color.Teal;
            btnAlarm.FlatAppearance.MouseOverBackColor = Color.DimGray;
            btnAlarm.Click += new EventHandler(BtnAlarm_Click);
            tooltip.SetToolTip(btnAlarm, "Alarm On/Off");

            // Replaces the designer's panel in the field, so BtnSnapshot_Click finds lblPath in
            // this new bar.
            pnlControl = new Panel() { Dock = DockStyle.Fill, Margin = new Padding(2, 0, 2, 0), Padding = new Padding(0)};
            pnlControl.Controls.Add(lblPath);
            pnlControl.Controls.Add(btnSnapshot);
            pnlControl.Controls.Add(btnAlarm);
            tlpLive.Controls.Add(pnlControl, 0, 1);
        }

        private void BtnSnapshot_Click(object sender, EventArgs e)
        {
            // The bar exists only in single-channel view, so this handler runs only there.
            Label lblPath = (Label)pnlControl.Controls["lblPath"];
            int iChannel = 0;
            foreach (ChannelVDPlay cvdp in lstVDChannelPlay)
            {
                // Each device gets its own folder, image path\tempSnap\device id, created when
                // missing.
                String savePath = String.Format(@"{0}\tempSnap\{1}", snapshotLib.GetImagePath(), cvdp.strDeviceId);
                if (!Directory.Exists(savePath)) Directory.CreateDirectory(savePath);
                try
                {
                    cvdp.DVObj.get_SetFolderPath(0, 0, savePath);
                    // Names the file by the current time, down to ten-thousandths of a second, so
                    // repeated clicks make distinct files.
                    string fileName = String.Format(@"{0}\{1}.jpg", savePath, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-ffff"));
                    // iChannel stays 0 for every call. The return code is only traced.
                    int iResult = cvdp.DVObj.get_SaveCurrentImage(0, fileName, iChannel);
                    Trace.WriteLine("RETURN: " + iResult);
                    // The label ends up showing the last file attempted; a throw before this line
                    // leaves it unchanged.
                    lblPath.Text = fileName;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// The Tag holds the button's state. The output is that of the one channel shown, the only
        /// time the bar is there (a single device, or an area of one). The button flips even when
        /// the request fails, because RequestCGI returns a string instead of throwing.
        /// </summary>
        private void BtnAlarm_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            // "On" sends 0 and switches the button to Off; any other Tag sends 1 and switches it
            // to On.
            if (btn.Tag.ToString() == "On")
            {
                SetAlarmOut(lstVDChannelPlay[0].strDeviceId, 0);
                btn.BackgroundImage = Properties.Resources.alarmoff;
                btn.Tag = "Off";
            }
            else
            {
                SetAlarmOut(lstVDChannelPlay[0].strDeviceId, 1);
                btn.BackgroundImage = Properties.Resources.alarmon;
                btn.Tag = "On";
            }
        }

        // used to turn on alaram output
        public void SetAlarmOut(string deviceId, int onoff)
        {
            // Looks up the device's source address and credentials. With no row, nothing is sent.
            string query = string.Format("SELECT * FROM avmediaserver WHERE DeviceId = '{0}'", EscapeSql(deviceId));
            DataTable dtResult = DA.GetInfoData(query).Tables[0];
            if (dtResult.Rows.Count > 0)
            {
                DataRow dr = dtResult.Rows[0];
                RequestCGI(dr["SourceIp"].ToString(), Convert.ToInt32(dr["SourcePort"]), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString(), "cgi-bin/user/IO.cgi", "set", "command=output&number=1&value=" + onoff, 2);
            }
        }

        /// <summary>
        /// Sends a GET to a device CGI and returns the reply body, or "unauthorized" or "false" on
        /// failure. It returns these strings instead of throwing.
        /// </summary>
        public string RequestCGI(
            string strIP,
            int iPort,
            string strUsername,
            string strPassword,
            string strCGICategory,
            string strCGIAction,
            string strCGIArgs,
            int iTimeout = 2)
        {
            try
            {
                string strCGIParms = "";
                // The arguments are appended only when an action is given; with an empty action
                // the URL ends in a bare "?".
                if (strCGIAction != "")
                {
                    strCGIParms += $"action={strCGIAction}";
                    if (strCGIArgs != "") strCGIParms += $"&{strCGIArgs}";
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create($"http://{strIP}:{iPort}/{strCGICategory}?{strCGIParms}");
                Debug.WriteLine("[rr]" + request.RequestUri);
                // iTimeout is in seconds, so the default of 2 becomes 2000 ms.
                request.Timeout = iTimeout * 1000;
                // A null Proxy makes the request go straight to the device, not through the system
                // proxy.
                request.Proxy = null;
                request.Method = "GET";
                request.Credentials = new NetworkCredential(strUsername, strPassword);
                // The Basic header is added by hand, so it goes out with the first request instead
                // of waiting for a 401 challenge.
                String strAuth = $"{strUsername}:{strPassword}";
                byte[] bytAuth = Encoding.UTF8.GetBytes(strAuth);
                string strBase64 = Convert.ToBase64String(bytAuth);
                request.Headers.Add("Authorization", $"Basic {strBase64}");
                // The using block disposes the response once the body has been read.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Debug.Write("EXCEPTION IN RequestCGI: ");
                Debug.WriteLine(ex.Message);
                Debug.WriteLine($"http://{strIP}:{iPort}/{strCGICategory}");
                // The error text is matched: a 401 Unauthorized message gives "unauthorized", and
                // every other failure, including timeouts, gives "false".
                if (ex.Message.Contains("401") && ex.Message.Contains("Unauthorized"))
                {
                    return "unauthorized";
                }
                else
                {
                    return "false";
                }
            }
        }

        //for backupVDPlayer - check ch if need to play backup
        private bool bIsCheckingMappCh = false;
        /// <summary>
        /// Channels currently playing a backup device.
        /// </summary>
        private List<ChannelVDPlay> lstBackupPlayCh = new List<ChannelVDPlay>();
        /// <summary>
        /// Channels marked to return to their origin device. DoPlayTargetVD and DoPlayHighRes drop
        /// a channel from this list when they play its origin.
        /// </summary>
        private List<ChannelVDPlay> lstNeedGoBack = new List<ChannelVDPlay>();
        /// <summary>
        /// Switches grid channels whose device has a backup assigned (back_id not '0') to that
        /// backup, then moves any backup channel whose origin no longer has a backup back to the
        /// origin.
        /// </summary>
        private void DoCheckBackupMappingLive()
        {
            if (!this.bIsCheckingMappCh)
            {
                // A flag keeps a second call from running while one is in progress; it is cleared
                // at the end.
                this.bIsCheckingMappCh = true;
                string strQuery = string.Format("SELECT * FROM avmediaserver WHERE back_id != '0'");
                DataTable dt = DA.GetInfoData(strQuery).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        // Only channels still on their origin (backup id "0") are switched; one
                        // already on a backup is left alone.
                        if (lstVDChannelPlay.Where(cv => cv.strDeviceId == dr["DeviceId"].ToString() && cv.strDeviceBackupId == "0").Count() > 0)
                        {
                            string strOriginId = dr["DeviceId"].ToString();
                            string strBackId = dr["back_id"].ToString();
                            // The backup's row includes device and group columns, so
                            // DoPlayTargetVD can read is_NVR, device_path and the rest from it.
                            strQuery = string.Format("SELECT * FROM avmediaserver AS A LEFT JOIN privilege_device AS B ON A.DeviceId = B.device_id LEFT JOIN privilege_device_group AS C ON B.device_group_id = C.device_group_id WHERE A.DeviceId = '{0}'", EscapeSql(strBackId));
                            DataTable dtBackupDev = DA.GetInfoData(strQuery).Tables[0];
                            if (dtBackupDev.Rows.Count > 0)
                            {
                                DataRow drBackup = dtBackupDev.Rows[0];
                                // Find returns the first entry with this DeviceId; only that entry
                                // is switched.
                                ChannelVDPlay cvdp = lstVDChannelPlay.Find(cvp => {
                                    return (cvp.strDeviceId == strOriginId);
                                });
                                // These marks make DoPlayTargetVD replace the origin row with
                                // drBackupChInfo on the next play.
                                cvdp.strDeviceBackupId = strBackId;
                                cvdp.drBackupChInfo = drBackup;
                                cvdp.bNeedPlay = true;
                                cvdp.bIsPlayBackup = true;
                                this.lstBackupPlayCh.Add(cvdp);
                            }
                        }
                    }
                }
                // go back
                for (int iNeedPlay = 0; iNeedPlay < lstBackupPlayCh.Count; iNeedPlay++)
                {
                    // A backup channel returns to its origin once the origin's avmediaserver row
                    // has back_id '0'. The entry is reset to the origin and marked to play again.
                    strQuery = string.Format("SELECT * FROM avmediaserver WHERE DeviceId='{0}' AND back_id='0'", EscapeSql(lstBackupPlayCh[iNeedPlay].strDeviceId));
                    DataTable dtResult = DA.GetInfoData(strQuery).Tables[0];
                    if (dtResult.Rows.Count > 0)
                    {
                        if (!lstNeedGoBack.Contains(lstBackupPlayCh[iNeedPlay])) lstNeedGoBack.Add(lstBackupPlayCh[iNeedPlay]);
                        lstBackupPlayCh[iNeedPlay].bNeedPlay = true;
                        lstBackupPlayCh[iNeedPlay].bIsPlayBackup = false;
                        lstBackupPlayCh[iNeedPlay].strDeviceBackupId = "0";
                    }
                }
                // Entries are removed after the loop above, so its index-based walk over
                // lstBackupPlayCh never shifts while it runs.
                for (int iRemove = 0; iRemove < lstNeedGoBack.Count; iRemove++)
                {
                    if (lstBackupPlayCh.Contains(lstNeedGoBack[iRemove])) lstBackupPlayCh.Remove(lstNeedGoBack[iRemove]);
                }
                this.bIsCheckingMappCh = false;
            }
        }

        private void DoPlayListCh(List<ChannelVDPlay> lstTragetCh)
        {
            // Runs all channel setup on one thread-pool thread, one channel after another, so Load
            // returns at once. The list is passed as the state object.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                List<ChannelVDPlay> lstTarget = (List<ChannelVDPlay>)state;
                bool bIsSingle = false;
                // Single mode means exactly one entry. It changes the stream path, the mobile path
                // and the handlers DoPlayTargetVD attaches.
                if (lstTarget.Count == 1)
                    bIsSingle = true;
                for (int i = 0; i < lstTarget.Count; i++)
                {
                    ChannelVDPlay cvdp = lstTarget[i];
                    DoPlayTargetVD(cvdp, bIsSingle);
                }
            }, lstTragetCh);
        }

        /// <summary>
        /// Configures one decoder and opens its live stream. It picks the row to play, the transfer
        /// method, the RTSP path and the OSD settings, and does nothing unless drOriginChInfo is
        /// set and bNeedPlay is true.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp, bool bIsSingle)
        {
            AxVideoDecoderObj axobj = cvdp.DVObj;
            DataRow drTarget = cvdp.drOriginChInfo;
            if (drTarget != null)
            {
                if (cvdp.bNeedPlay)
                {
                    if (cvdp.bIsPlayBackup)
                    {
                        // A backup channel plays drBackupChInfo when one is stored; otherwise it
                        // falls back to the origin row.
                        if (cvdp.drBackupChInfo != null) drTarget = cvdp.drBackupChInfo;
                    }
                    else
                    {
                        // Playing the origin clears any pending go-back mark for this channel.
                        if (this.lstNeedGoBack.Contains(cvdp)) this.lstNeedGoBack.Remove(cvdp);
                    }
                    // Closes any stream already open before the decoder is set up again.
                    axobj.get_LiveClose(0);
                    // set ip's transfer method 
                    String strConnType = ConnectionTypeSetting_;
                    // device name
                    string strDeviceName = cvdp.strDeviceName;
                    // device id
                    string strDeviceId = drTarget["device_id"].ToString();
                    // channel
                    int iChannel = GetDevicChNum(drTarget);
                    // OSD slots count from 0 while channel numbers count from 1, so channel 5 uses
                    // slot 4. Channel 0 is clamped to slot 0.
                    int osdChannel = iChannel - 1; // for osd
                    if (osdChannel < 0) osdChannel = 0;
                    // get stream source
                    if (drTarget["StreamingState"].ToString() != "" && drTarget["StreamingState"].ToString() != "0")
                        strConnType = drTarget["StreamingState"].ToString().ToUpper();

                    // A non-empty StreamingState other than "0" sets the method first,
                    // upper-cased. If that is not TCP or UDP, a multicast device (except NVR
                    // channel 0) keeps MULTICAST_QUICK only when that is the setting, the channel
                    // is not on a backup, and a PC multicast IP and port are stored; otherwise it
                    // gets MULTICAST. Non-multicast devices get TCP.
                    if (strConnType != "TCP" && strConnType != "UDP") {//added when on emap did not set TCP 
                        if (drTarget["is_multicast"].ToString() == "1" && !(drTarget["is_NVR"].ToString() == "1" && iChannel == 0))
                        {
                            if (ConnectionTypeSetting_ == "MULTICAST_QUICK" && !cvdp.bIsPlayBackup)
                            {
                                // Sets the stored PC multicast address; with no address stored it
                                // falls back to plain MULTICAST.
                                if (drTarget["multicastIp_pc"].ToString() != "0" && drTarget["multicastPort_pc"].ToString() != "0") axobj.get_SetIPPort(0, 0, drTarget["multicastIp_pc"].ToString(), Convert.ToInt32(drTarget["multicastPort_pc"].ToString()));
                                else strConnType = "MULTICAST"; // when MULTICAST_QUICK is selected from setting, but no ip:port
                            }
                            else strConnType = "MULTICAST"; // when connection method is MULTICAST
                        }
                        else strConnType = "TCP";
                    }
                    Debug.WriteLine(String.Format("play emaplive target Id-> {0}, ip-> {1}, Ch->{2}", drTarget["device_id"], drTarget["SourceIp"], drTarget["SourceCh"]));

                    axobj.get_SetReceiveBufferSize(0, 0, 819200);
                    axobj.get_SetTimeout(0, 1, 6000);
                    axobj.get_SetStreamFormat(0, "H264");
                    // MobilePath 설정, 
                    string strDeviceArgs = "D1"; // default mobile stream value
                    // ScaledStreamingState, when set and not "0", replaces the default "D1" value
                    // used to pick the mobile path in grid view.
                    if (drTarget["ScaledStreamingState"].ToString() != "" && drTarget["ScaledStreamingState"].ToString() != "0")
                        strDeviceArgs = drTarget["ScaledStreamingState"].ToString();

                    // A single channel uses mobile path 2 and gets the left-click handler, which
                    // records a clicked PTZ device.
                    if (bIsSingle)
                    {
                        strDeviceArgs = "HD1080P";
                        axobj.get_SetMobilePath(0, 2);
                        axobj.OnLButtonDown += new _IVideoDecoderObjEvents_OnLButtonDownEventHandler(vdobj_OnLButtonDown);

                    }
                    else
                    {
                        // In a grid, "D1" selects mobile path 0 and any other value selects path
                        // 1.
                        if (strDeviceArgs == "D1") axobj.get_SetMobilePath(0, 0);
                        else axobj.get_SetMobilePath(0, 1);
                    }

                    
                    // right click

                    if (!isMediaServer && drTarget["device_path"].ToString() == "0" && !(drTarget["is_NVR"].ToString() == "1" || drTarget["is_DVR"].ToString() == "1"))
                        //빈화면이기때문 
                        axobj.OnRButtonUp += new _IVideoDecoderObjEvents_OnRButtonUpEventHandler(vdobj_OnRButtonUp);
                    // The right-click resolution menu, attached just above, is only for devices
                    // that are not on a media server, have no device_path and are not recorders.
                    axobj.get_SetCacheTime(0, 0);
                    // 초기 OSD 정보
                    axobj.get_SetOverlayFlag(0, 1);
                    // The title is the name built in SetupGUI, including any "CH: n, " prefix.
                    axobj.get_SetChannelTitle(0, strDeviceName);
                    axobj.get_SetAutoRelogin(0, -1, 3000);
                    axobj.get_ShowErrorMsg(0, 0, 0);

                    //when use MS, use RTSP
                    if (isMediaServer && DictProxy.ContainsKey(strDeviceId) && DictProxy[strDeviceId] != null && !(drTarget["is_NVR"].ToString() == "1" || drTarget["is_DVR"].ToString() == "1"))
                    {
                        // With the media server on and a proxy entry present for a non-recorder
                        // device, the stream comes from the proxy: SuffixRecord in single view,
                        // SuffixPc in a grid. TCP is forced.
                        if (bIsSingle)
                        {
                            cvdp.uRTSPPath = new Uri($"rtsp://{DictProxy[strDeviceId].Ip}:{DictProxy[strDeviceId].Port}{DictProxy[strDeviceId].SuffixRecord}");
                        }
                        else
                        {
                            cvdp.uRTSPPath = new Uri($"rtsp://{DictProxy[strDeviceId].Ip}:{DictProxy[strDeviceId].Port}{DictProxy[strDeviceId].SuffixPc}");
                        }
                        strConnType = "TCP";
                    }
                    else
                    {
                        // Otherwise the RTSP address is built from the device row by
                        // GetDeviceRTSP.
                        cvdp.uRTSPPath = GetDeviceRTSP(drTarget, strConnType, bIsSingle);
                    }

                    // A device_path other than "0" sets UDP, even after the media-server branch
                    // chose TCP.
                    if (drTarget["device_path"].ToString() != "0") strConnType = "UDP";//if onvif
                    // ConnectionType_ is shared by every channel. Each play overwrites it with the
                    // method just chosen, while each channel starts from ConnectionTypeSetting_ at
                    // the top of this method, and vdobj_OnLiveInfo tests the last value written.
                    ConnectionType_ = strConnType;
                    Debug.WriteLine($"Transfer Method => Normal : {strConnType}");
                    axobj.get_SetTransferMethod(0, strConnType);
                    // Group id "78" skips setting an RTSP path; every other group gets one.
                    if (drTarget["device_group_id"].ToString() != "78")
                    {//if not wowza
                        Debug.WriteLine($"Transfer Method => RTSP : {cvdp.uRTSPPath}");
                        axobj.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                    }
                    // vdobj_OnLiveInfo handles the login results: single-view handover to high
                    // resolution, or the failure image.
                    axobj.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobj_OnLiveInfo);
                    if (isHighResFullScreen) axobj.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(vdobj_OnLButtonDblClk); //when high fullscreen, double click close
                    // Selects the channel the decoder controls, using the number parsed from
                    // SourceCh.
                    if (drTarget["is_NVR"].ToString() == "1" && iChannel == 0)
                    {
                        axobj.get_SetSingleChannel(0, 0); // set single channel control
                    }
                    else
                    {
                        axobj.get_SetSingleChannel(0, iChannel); // set single channel control
                    }

                    axobj.get_SetLiveConfig(0, 0, 1, 0, 0); // show osd for default
                    if (strConnType == "TCP") axobj.get_SetLiveConfig(0, 2, 1, 0, 0); // set lc show live
                    // The cover flag is applied only to numbered channels, never to channel 0.
                    if (iChannel != 0)
                    {
                        if (cvdp.bCoverNeedShowLive) axobj.get_SetLiveConfig(0, 3, 1, 0, 0);
                        else axobj.get_SetLiveConfig(0, 3, 0, 0, 0);
                    }

                    //standard osd setting
                    if (!(drTarget["is_NVR"].ToString() == "1" && iChannel == 0))
                    {
                        // For anything other than NVR channel 0, one OSD slot receives the
                        // standard colours and the time, rate and resolution flags.
                        axobj.get_SetRGBColor(osdChannel, 1, colorFont.R, colorFont.G, colorFont.B);
                        axobj.get_SetRGBColor(osdChannel, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                        axobj.get_SetRGBColor(osdChannel, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);
                        axobj.get_SetLiveConfig(osdChannel, 1 , iTime, 0, 0); // on when 1
                        axobj.get_SetLiveConfig(osdChannel, 6 , iRate, 0, 0); // off when 0
                        axobj.get_SetLiveConfig(osdChannel, 7 , iResolution, 0, 0); // on when 1
                    }
                    else
                    {
                        // NVR channel 0 shows every channel, so each slot gets the OSD settings
                        // and a title. Database names are used only when their count equals
                        // device_channels; otherwise titles become name_1 to name_n.
                        int iChannels = Int32.Parse(drTarget["device_channels"].ToString());
                        DataTable dtChannelsNames = GetChannelsNames(drTarget["SourceIp"].ToString(), drTarget["SourcePort"].ToString());
                        for (int i = 0; i < iChannels; i++)
                        {
                            if (dtChannelsNames.Rows.Count == iChannels)
                                axobj.get_SetChannelTitle(i, dtChannelsNames.Rows[i]["device_name"].ToString());
                            else
                                axobj.get_SetChannelTitle(i, strDeviceName + "_" + (i + 1));
                            axobj.get_SetRGBColor(i, 1, colorFont.R, colorFont.G, colorFont.B);
                            axobj.get_SetRGBColor(i, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                            axobj.get_SetRGBColor(i, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);
                            axobj.get_SetLiveConfig(i, 1, iTime, 0, 0); // on when 1
                            axobj.get_SetLiveConfig(i, 6, iRate, 0, 0); // off when 0
                            axobj.get_SetLiveConfig(i, 7, iResolution, 0, 0); // on when 1
                        }
                    }
                    //ptz device osd setting
                    if (dtDirectDevice.Rows.Contains(drTarget["device_id"]))
                    {
                        // PTZ settings are applied after the standard ones on the same slot, so
                        // where both set the same item, the PTZ value is the one left.
                        DataRow drDirectDeviceInfo = dtDirectDevice.Rows.Find(drTarget["device_id"]);
                        if (drDirectDeviceInfo["is_PTZ"].ToString() == "1")
                        {
                            axobj.get_SetRGBColor(osdChannel, (int)PTZosd.Frame, 0, 0, 255);
                            axobj.get_SetRGBColor(osdChannel, (int)PTZosd.Markstring, colorFontPTZ.R, colorFontPTZ.G, colorFontPTZ.B);
                            axobj.get_SetRGBColor(osdChannel, (int)PTZosd.TopGradient, colorTopGradientPTZ.R, colorTopGradientPTZ.G, colorTopGradientPTZ.B);
                            axobj.get_SetRGBColor(osdChannel, (int)PTZosd.BottomGradient, colorBottomGradientPTZ.R, colorBottomGradientPTZ.G, colorBottomGradientPTZ.B);
                            axobj.get_SetLiveConfig(osdChannel, (int)PTZosd.ShowText, iTimePTZ, 0, 0); // on when 1
                            axobj.get_SetLiveConfig(osdChannel, (int)PTZosd.ChangePosition, iRatePTZ, 0, 0); // off when 0
                            axobj.get_SetLiveConfig(osdChannel, (int)PTZosd.MarkResolution, iResolutionPTZ, 0, 0); // on when 1
                        }
                    }
                    // for software decoding
                    if (isSoftwareDecoding)
                    {
                        // Switches to software decoding, as the inline comment on this call
                        // states.
                        axobj.get_SetLiveConfig(0, 11, 1, 0, 0); //hardware off, soft on
                    }
                    //smooth play
                    axobj.get_SetLiveConfig(0, 12, 1, 0, 0);
                    // open
                    if (isMediaServer && DictProxy.ContainsKey(strDeviceId) && DictProxy[strDeviceId] != null && !(drTarget["is_NVR"].ToString() == "1" || drTarget["is_DVR"].ToString() == "1"))
                    {
                        // The proxy branch repeats the earlier test, so proxy-streamed devices
                        // open against the proxy's IP, port and account.
                        axobj.get_SetLiveConfig(0, 8, 0, 1, 1);
                        axobj.get_SetLiveConfig(0, 9, 1, 0, 0);
                        axobj.get_LiveOpen(0, DictProxy[strDeviceId].Ip, Int32.Parse(DictProxy[strDeviceId].Port), DictProxy[strDeviceId].Account, DictProxy[strDeviceId].Password);
                    }
                    else
                    {
                        //when onvif
                        if (drTarget["device_path"].ToString() != "0") //when make transfor method as udp all udp failed
                        {
                            // Devices with a device_path get items 8 and 9 set before opening, the
                            // same as on the proxy path.
                            axobj.get_SetLiveConfig(0, 8, 0, 1, 1);
                            axobj.get_SetLiveConfig(0, 9, 1, 0, 0);
                        }

                        // All other devices open against their own source address and credentials.
                        axobj.get_LiveOpen(0, drTarget["SourceIp"].ToString(), Convert.ToInt32(drTarget["SourcePort"]), drTarget["SourceUserId"].ToString(), drTarget["SourceUserPw"].ToString());
                    }
                    // The channel is not played again until something sets bNeedPlay back to true.
                    cvdp.bNeedPlay = false;
                }
            }
        }

        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            Debug.WriteLine("Live Info : " + e.theInfo);
            // Finds the grid entry by the sending decoder's Name, which SetupGUI set to the device
            // id.
            var channelPlay = this.lstVDChannelPlay.Find(cvdp =>
            {
                return cvdp.strDeviceId == ((AxVideoDecoderObj)sender).Name;
            });
            // A successful login either shows the form in full-screen mode or, in single-channel
            // view, starts the high-resolution stream. A "Login fail" message on a device without
            // device_path replaces its picture with a status image.
            if (e.theInfo.StartsWith("Status=Login success;"))
            {
                // 빈화면 작업~ 
                if (isHighResFullScreen)
                {
                    Debug.WriteLine("SHOW");
                    this.Show();
                }
                else
                {
                    // for direct select and drag devices 
                    if (this.iChannels_ == 1 && this.ConnectionType_ != "TCP" && this.ConnectionType_ != "UDP")
                    {
                        // The handler is detached first, so later status messages from this stream
                        // do not start the high-resolution play again. The handover happens only
                        // when the last method written to ConnectionType_ is neither TCP nor UDP.
                        channelPlay.DVObj.OnLiveInfo -= vdobj_OnLiveInfo;
                        DoPlayHighRes(channelPlay);
                    }
                }
            }
            else if (e.theInfo.StartsWith("Status=Login fail") && channelPlay.drOriginChInfo["device_path"].ToString() == "0") DoRemoveVDObj((AxVideoDecoderObj)sender, e.theInfo);
        }

        private void vdobj_OnLButtonDown(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e)
        {
            // Attached only in single mode. Clicking a direct PTZ camera, outside full-screen
            // mode, stores its id in the selections table on the configured host.
            var channelPlay = this.lstVDChannelPlay.Find(cvdp =>
            {
                return cvdp.strDeviceId == ((AxVideoDecoderObj)sender).Name;
            });
            var directDevice = dtDirectDevice.Rows.Find(channelPlay.strDeviceId);
            if(directDevice != null && directDevice["is_PTZ"].ToString() == "1" && !this.isHighResFullScreen) {//1130, check onvif ptz
                // The UPDATE has no WHERE clause, so it writes the id into every row of
                // selections.
                string strUpdate = string.Format("UPDATE selections SET deviceId='{0}'", EscapeSql(channelPlay.strDeviceId));
                DA.UpdateRemoteInfoData(strUpdate, strSelectionIp_, strSelectionPort_);
            }
        }

        private void vdobj_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            // Attached only when isHighResFullScreen is set; a double-click closes the player.
            this.Close();
        }

        private void vdobj_OnRButtonUp(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e)
        {
            // Saves the clicked decoder and its entry for the resolution handlers, then shows the
            // shared menu at the cursor's screen position.
            this.vdCurrent = (AxVideoDecoderObj)sender;
            this.vdCurrent.ContextMenuStrip.DropShadowEnabled = true;
            this.vdCurrent.ContextMenuStrip.Show(Cursor.Position.X, Cursor.Position.Y);
            this.cpCurrent = lstVDChannelPlay.Find(cvdp => { return cvdp.strDeviceId == vdCurrent.Name; } );
        }

        /// <summary>
        /// Builds a recorder-style path by channel and channel count, starting from pc/ch{n}. With
        /// bDefaultValue set, or for channel 0, the pc path is kept.
        /// </summary>
        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels, bool bDefaultValue)
        {
            int iChannel = GetDevicChNum(drDeviceInfo);
            Uri rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/pc/ch{iChannel}"); // default value
            if (!bDefaultValue)
            {
                if (iChannel != 0)
                {
                    if (iChannels == 1)
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/record/ch{iChannel}");
                    else if (iChannels > 1 && iChannels <= 36)
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/pc/ch{iChannel}");
                    else if (iChannels > 36)
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/mobile/ch{iChannel}");
                }
            }
            return rtspUri;
        }

        //RTSP test only when one channle.
        private Uri GetDeviceRTSP(DataRow drDeviceInfo, String strConnectionType, bool bIsSingle)
        {
            // Picks the live RTSP address for a device row. A device_path other than "0" is used
            // as the whole URI, and DVR channel 0 gets /live/video/h264.
            Uri rtspUri;
            // Cameras with both recorder flags at "0" get a path chosen by device_args. Every
            // other row, such as recorder channels, goes to the final branch.
            int iChannel = GetDevicChNum(drDeviceInfo);
            // onvif
            if (drDeviceInfo["device_path"].ToString() != "0" )
                // 이 화면 
                rtspUri = new Uri(drDeviceInfo["device_path"].ToString());
            else if (drDeviceInfo["is_DVR"].ToString() == "1" && iChannel == 0)
            {
                //v6
                rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264");
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            { 
                //v7
                if (drDeviceInfo["device_args"].ToString().Contains("Profile"))
                {
                    // Profile cameras use profile2, or profile1 in single view over TCP.
                    rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/profile2");
                    if (bIsSingle && strConnectionType == "TCP")
                    {
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/profile1");
                    }
                }
                else if (drDeviceInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    // ResolutionIndependent cameras use VGA, or SXGA in single view over TCP.
                    rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/h264/VGA");
                    if (bIsSingle && strConnectionType == "TCP")
                    {
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/h264/SXGA");
                    }
                }
                else
                {                    
                    // Other cameras use the base /live/h264 path in every mode.
                    rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/h264");
                }
            }
            else // v.14230 v8.107
            { 
                // NVR channel 0 is played as channel 1 and marked as the default channel, so it
                // keeps the pc path in single TCP view.
                bool isNVRDefatultCh = false;
                if (drDeviceInfo["is_NVR"].ToString() == "1" && iChannel == 0)
                {
                    iChannel = 1; //v135
                    isNVRDefatultCh = true;
                }
                rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/pc/ch{iChannel}");
                if (isHighResFullScreen)
                {
                    rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/record/ch{iChannel}");
                }
                else
                {
                    if (bIsSingle && strConnectionType == "TCP" && iChannel != 0 && !isNVRDefatultCh) //use record when defaultch, but not mobile
                    {
                        rtspUri = new Uri($"rtsp://{drDeviceInfo["SourceIp"]}:{drDeviceInfo["SourcePort"]}/live/video/h264/record/ch{iChannel}");
                    }
                }
            }
            return rtspUri;
        }

        private DataTable GetChannelsNames(string strIp, string strPort)
        {
            // Lists the names of the non-"/ch0" devices that share the recorder's IP and port,
            // ordered by device_id. The caller uses them only when their count equals the
            // recorder's channel count.
            string strQuery = string.Format("SELECT device_name FROM privilege_device JOIN avmediaserver ON privilege_device.device_id = avmediaserver.DeviceId WHERE SourceIp = '{0}' AND SourcePort = '{1}' AND SourceCh != '/ch0' ORDER BY device_id", EscapeSql(strIp), EscapeSql(strPort));
            DataSet ds = DA.GetInfoData(strQuery);
            // Returns an empty table when the query gives no table.
            if (ds.Tables.Count > 0)
                return DA.GetInfoData(strQuery).Tables[0];
            else
                return new DataTable();
        }

        private void DoPlayHighRes(ChannelVDPlay cvdp)
        {
            // Opens the single channel again on vdobjHigh, on a thread-pool thread, at record
            // resolution. It is started from vdobj_OnLiveInfo after the first login succeeds.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ChannelVDPlay cvdpp = (ChannelVDPlay)state;
                DataRow dr = cvdpp.drOriginChInfo;
                if (dr != null)
                {
                    // The same backup and go-back choice as DoPlayTargetVD, applied to the row
                    // this method plays.
                    if (cvdpp.bIsPlayBackup)
                    {
                        if (cvdpp.drBackupChInfo != null) dr = cvdpp.drBackupChInfo;
                    }
                    else
                    {
                        if (this.lstNeedGoBack.Contains(cvdpp)) this.lstNeedGoBack.Remove(cvdpp);
                    }
                }
                // vdobjHigh exists only when SetupGUI saw exactly one row; that is also when this
                // method is reached.
                this.vdobjHigh.get_LiveClose(0);

                //get current transfer method
                string strConnType = ConnectionType_;
                // The method starts from ConnectionType_, the value DoPlayTargetVD last wrote, and
                // StreamingState overrides it the same way as there.
                string strDeviceName = cvdp.strDeviceName;
                if (dr["StreamingState"].ToString() != "" && dr["StreamingState"].ToString() != "0")
                    strConnType = dr["StreamingState"].ToString().ToUpper();
                // A multicast device gets MULTICAST on both paths here, and a non-multicast device
                // gets TCP.
                if (strConnType != "TCP" && strConnType != "UDP")
                {
                    if (dr["is_multicast"].ToString() == "1")
                    {
                        if (ConnectionType_ == "MULTICAST_QUICK" && !cvdp.bIsPlayBackup) //multicst -> multicast quick
                        {
                            strConnType = "MULTICAST";
                        }
                        else strConnType = "MULTICAST";
                    }
                    else strConnType = "TCP";
                }
                // The shared value is written before the UDP override below, so device_path
                // devices leave a non-UDP value in it.
                ConnectionType_ = strConnType;
                if (dr["device_path"].ToString() != "0") strConnType = "UDP";//if onvif
                Debug.WriteLine($"Transfer High Method => Normal : {strConnType}");
                this.vdobjHigh.get_SetTransferMethod(0, strConnType);

                //start
                vdobjHigh.get_SetReceiveBufferSize(0, 0, 819200);
                vdobjHigh.get_SetTimeout(0, 1, 6000);
                vdobjHigh.get_SetStreamFormat(0, "H264");
                // The high decoder always asks for HD1080P on mobile path 2.
                string strMobilePathSize = "HD1080P";
                vdobjHigh.get_SetResolution(0, strMobilePathSize);
                vdobjHigh.get_SetMobilePath(0, 2);
                vdobjHigh.get_SetCacheTime(0, 0);

                int iChannel = GetDevicChNum(dr);
                int osdChannel = iChannel - 1; // for osd
                if (osdChannel < 0) osdChannel = 0;

                vdobjHigh.get_SetOverlayFlag(0, 1);
                // Adds " - HD" to the title on the channel's OSD slot.
                vdobjHigh.get_SetChannelTitle(osdChannel, strDeviceName + " - HD");
                vdobjHigh.get_SetAutoRelogin(0, -1, 3000);
                vdobjHigh.get_ShowErrorMsg(0, 0, 0);

                //RTSP
                cvdp.uRTSPPath = GetDeviceRTSPPath(dr, 1, false);
                // The path comes from GetDeviceRTSPPath with a count of 1, so channel n gets
                // record/ch{n}, and channel 0 keeps pc/ch0. This decoder sets the path for every
                // group.
                Debug.WriteLine($"Transfer High Method => RTSP : {cvdp.uRTSPPath}");
                vdobjHigh.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                // vdobjHigh_OnLiveInfo hides the first decoder once this stream logs in.
                vdobjHigh.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobjHigh_OnLiveInfo);
                if (isHighResFullScreen) vdobjHigh.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(vdobjHigh_OnLButtonDblClk); //when high fullscreen, double click close

                vdobjHigh.get_SetSingleChannel(0, GetDevicChNum(dr));

                vdobjHigh.get_SetLiveConfig(0, 0, 1, 0, 0); // show osd for default

                //set transfor method
                if (strConnType == "TCP") vdobjHigh.get_SetLiveConfig(0, 2, 1, 0, 0);
                // The cover flag is applied here whatever the channel number. Item 2 is set for
                // TCP just above.
                if (cvdp.bCoverNeedShowLive) vdobjHigh.get_SetLiveConfig(0, 3, 1, 0, 0);
                else vdobjHigh.get_SetLiveConfig(0, 3, 0, 0, 0);
                //standard osd setting
                if (!(dr["is_NVR"].ToString() == "1" && iChannel == 0))
                {
                    // Standard OSD for one slot, as in DoPlayTargetVD.
                    vdobjHigh.get_SetRGBColor(osdChannel, 1, colorFont.R, colorFont.G, colorFont.B);
                    vdobjHigh.get_SetRGBColor(osdChannel, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                    vdobjHigh.get_SetRGBColor(osdChannel, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);
                    vdobjHigh.get_SetLiveConfig(osdChannel, 1, iTime, 0, 0); // on when 1
                    vdobjHigh.get_SetLiveConfig(osdChannel, 6, iRate, 0, 0); // off when 0
                    vdobjHigh.get_SetLiveConfig(osdChannel, 7, iResolution, 0, 0); // on when 1
                }
                else
                {
                    // NVR channel 0 titles here are always name_1 to name_n, because database
                    // names are not looked up in this method.
                    int iChannels = Int32.Parse(dr["device_channels"].ToString());
                    for (int i = 0; i < iChannels; i++)
                    {
                        vdobjHigh.get_SetChannelTitle(i, strDeviceName + "_" + (i + 1));
                        vdobjHigh.get_SetRGBColor(i, 1, colorFont.R, colorFont.G, colorFont.B);
                        vdobjHigh.get_SetRGBColor(i, 2, colorTopGradient.R, colorTopGradient.G, colorTopGradient.B);
                        vdobjHigh.get_SetRGBColor(i, 3, colorBottomGradient.R, colorBottomGradient.G, colorBottomGradient.B);
                        vdobjHigh.get_SetLiveConfig(i, 1, iTime, 0, 0); // on when 1
                        vdobjHigh.get_SetLiveConfig(i, 6, iRate, 0, 0); // off when 0
                        vdobjHigh.get_SetLiveConfig(i, 7, iResolution, 0, 0); // on when 1
                    }
                }
                //ptz device osd setting
                if (dtDirectDevice.Rows.Contains(dr["device_id"]))
                {
                    // PTZ direct devices get the PTZ frame and colours after the standard OSD, as
                    // in DoPlayTargetVD.
                    DataRow drDirectDeviceInfo = dtDirectDevice.Rows.Find(dr["device_id"]);
                    if (drDirectDeviceInfo["is_PTZ"].ToString() == "1")
                    {
                        vdobjHigh.get_SetRGBColor(osdChannel, (int)PTZosd.Frame, 0, 0, 255);
                        vdobjHigh.get_SetRGBColor(osdChannel, (int)PTZosd.Markstring, colorFontPTZ.R, colorFontPTZ.G, colorFontPTZ.B);
                        vdobjHigh.get_SetRGBColor(osdChannel, (int)PTZosd.TopGradient, colorTopGradientPTZ.R, colorTopGradientPTZ.G, colorTopGradientPTZ.B);
                        vdobjHigh.get_SetRGBColor(osdChannel, (int)PTZosd.BottomGradient, colorBottomGradientPTZ.R, colorBottomGradientPTZ.G, colorBottomGradientPTZ.B);
                        vdobjHigh.get_SetLiveConfig(osdChannel, (int)PTZosd.ShowText, iTimePTZ, 0, 0); // on when 1
                        vdobjHigh.get_SetLiveConfig(osdChannel, (int)PTZosd.ChangePosition, iRatePTZ, 0, 0); // off when 0
                        vdobjHigh.get_SetLiveConfig(osdChannel, (int)PTZosd.MarkResolution, iResolutionPTZ, 0, 0); // on when 1
                    }
                }

                if (dr["device_path"].ToString() != "0")
                {
                    //those lines make onvif device's connection to udp
                    vdobjHigh.get_SetLiveConfig(0, 8, 0, 1, 1);
                    // device_path devices get items 8 and 9 before opening. The stream then opens
                    // with the device's own address and credentials, never through a proxy.
                    vdobjHigh.get_SetLiveConfig(0, 9, 1, 0, 0);
                }
                //start
                vdobjHigh.get_LiveOpen(0, dr["SourceIp"].ToString(), Convert.ToInt32(dr["SourcePort"]), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString());
            }, cvdp);
        }

        private void vdobjHigh_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            // Only the first "Login success" message matters, because the handler detaches itself
            // inside.
            if (e.theInfo.StartsWith("Status=Login success;"))
            {
                // The handover runs on the UI thread, since it changes controls.
                UIThreadWork(this, () =>
                {
                    if (isHighResFullScreen)
                    {
                        Debug.WriteLine("SHOW");
                        this.Show();
                    }
                    this.vdobjHigh.OnLiveInfo -= vdobjHigh_OnLiveInfo;
                    // Removes the lower-resolution decoder, leaving vdobjHigh visible in the same
                    // panel.
                    HideD1();                    
                });
            }
        }
        private void vdobjHigh_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            // Attached only in full-screen mode; a double-click closes the player.
            this.Close();
        }

        private void HideD1()
        {
            // Closes the first channel's stream and takes its decoder out of the panel. It relies
            // on single view, where entry 0 is the only channel.
            this.SuspendLayout();
            // close Video
            lstVDChannelPlay[0].DVObj.get_LiveClose(0);
            // remove Control
            lstVDChannelPlay[0].pVD.Controls.Remove(lstVDChannelPlay[0].DVObj);
            this.ResumeLayout(false);
        }

        private void DoRemoveVDObj(AxVideoDecoderObj vdobj, string strStatus)
        {
            // Finds the entry by decoder Name, as the live-info handler does.
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(cvdp =>
            {
                return cvdp.strDeviceId == ((AxVideoDecoderObj)vdobj).Name;
            });

            // Hides the failed decoder on the UI thread and shows a status image on its panel
            // instead.
            UIThreadWork(this, () => {
                vdobj.Visible = false;
                // A "Too many user login" status shows the too-many-users image; any other failure
                // shows the video-loss image.
                if (strStatus.Contains("Too many user login"))
                {
                    cvd.pVD.BackgroundImage = Properties.Resources.too_many_users;
                }
                else
                {
                    cvd.pVD.BackgroundImage = Properties.Resources.vloss;
                }
                cvd.pVD.BackgroundImageLayout = ImageLayout.Zoom;
            });
        }
    }
}
