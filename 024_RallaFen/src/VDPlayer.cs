/*
 * Shows a grid of live video decoders on one monitor, for the user and channel set given in the
 * constructor's argument array. Load reads device ids from the database into arrVDChannelPlay,
 * where "0" marks an empty slot. It then builds a TableLayoutPanel grid of panels that host
 * AxVideoDecoderObj controls, records each one in lstVDChannelPlay and opens the streams on a pool
 * thread through DoPlayTargetVD. For liveType 0 a duplex named-pipe WCF channel then carries
 * commands in, handled by MessageCallback_OnMessageReceived, and reports mouse and key actions out
 * with livePage attached. Enlarging swaps tlpLive for one channel's panel and is tracked in
 * IsScaled, HDLived and LDLived.
 */
using AxVideoDecoderLib;

using CMSMessageInterface;

using DataAccessLibrary;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace RallaFen
{
    /// <summary>
    /// The designer makes this form TopMost. All the grid, channel and pipe state below is shared
    /// by the UI thread, the pool threads of the play helpers and the message callback.
    /// </summary>
    public class VDPlayer : Form
    {
        /// <summary>
        /// Channel records for the cells that host a decoder. Lookups by device id use Find, which
        /// returns the first match, so a device id placed twice always resolves to its earlier
        /// entry. IndexHD and IndexLD are positions in this list.
        /// </summary>
        private List<ChannelVDPlay> lstVDChannelPlay = new List<ChannelVDPlay>();

        /// <summary>
        /// Slot count of arrVDChannelPlay after the last successful device query, padding zeros
        /// included.
        /// </summary>
        public int iChannels_ = 0;

        /// <summary>
        /// Proxy stream per device_id, rebuilt in DoPlayPreSettingDevice. Each value is whatever
        /// List.Find returned, so it is null when no proxy row matched that device.
        /// </summary>
        private Dictionary<string, Proxy> DictProxy;

        /// <summary>
        /// Device ids in slot order, with "0" for an empty slot. In the regular grids slot k maps
        /// to cell k in row-major order. In layouts 13 and 8 it maps to the k-th call in
        /// SetCustomLayout.
        /// </summary>
        private string[] arrVDChannelPlay;

        /// <summary>
        /// Its meaning depends on liveType, as the queries in DoPlayPreSettingDevice show: a layout
        /// id for 0, a device_id for 1 and -1, and a device group id for 2.
        /// </summary>
        private int liveId;
        /// <summary>
        /// Lock shared by DoSetLayoutByPreSetting, ReDoSetLayout and ResetLayout, so two rebuilds
        /// of the grid never interleave.
        /// </summary>
        private object syncRoot = new object();

        public delegate void VDEventHandler();

        /// <summary>
        /// Index into Screen.AllScreens, taken from the first argument.
        /// </summary>
        private int iScreenId = 0;
        /// <summary>
        /// Reset to "TCP" in the constructor. DoPlayTargetVD turns on the decoder's useTcp live
        /// config only while this equals "TCP".
        /// </summary>
        private string ConnectionType_ = "TCP";

        /// <summary>
        /// User id kept as text. Every query converts it with Convert.ToInt32 before it enters the
        /// SQL, so a non-numeric value throws there.
        /// </summary>
        private string strUserId_ = "0";
        public string SelectedDeviceId;
        /// <summary>
        /// Last level set by SetHighRes, SetMedRes or SetLowRes: "H", "M" or "L". The seventh
        /// argument can also set it.
        /// </summary>
        public string CurrentResolution = "M";

        /// <summary>
        /// Selects the device query in DoPlayPreSettingDevice: 0 for a saved layout, 1 or -1 for a
        /// single device, 2 for a device group. Only 0 connects the message pipe, and only 0 lets a
        /// left press start a drag.
        /// </summary>
        private int liveType = 0;
        /// <summary>
        /// Cells per page. It picks the grid shape for liveType 0 and 2 and sets the page offset
        /// liveLayout * (livePage - 1). The values 13 and 8 switch to the spanning layouts of
        /// SetCustomLayout.
        /// </summary>
        private int liveLayout = 0;
        /// <summary>
        /// A value of 1 turns audio out on for a channel as soon as it reports live. Any non-zero
        /// value also makes the live-info handler raise OnChannelLive and OnChannelDead.
        /// </summary>
        private int liveAudioOut = 0;
        /// <summary>
        /// One-based page number. It is appended to the pipe endpoint name and sent as a field of
        /// every outgoing message.
        /// </summary>
        private int livePage = 1;

        /// <summary>
        /// Serves every query of the form except the one in GetVideoSetting, using the database
        /// type from the ninth argument.
        /// </summary>
        private DataAccess DA;

        /// <summary>
        /// Set once any channel has reported live info.
        /// </summary>
        public bool Lived = false;
        /// <summary>
        /// HDLived is true after an enlarge to the high stream and LDLived after LowResAction.
        /// Every resolution action writes both, so at most one is true. While HDLived is set, the
        /// handlers ignore drags and click-selection.
        /// </summary>
        public bool HDLived = false;
        public bool LDLived = false;
        /// <summary>
        /// Positions in lstVDChannelPlay of the last channel enlarged to high or shown at low
        /// resolution, or -1. While the matching flag is set, the snapshot overload that takes a
        /// list of ids saves only that channel.
        /// </summary>
        private int IndexHD = -1;
        private int IndexLD = -1;
        /// <summary>
        /// Set by SetHotPoint. While it is true, drag, hover, click-select and double-click
        /// handling is skipped, and drag state is only cleared.
        /// </summary>
        public bool IsHotPoint = false;
        /// <summary>
        /// True while one channel panel sits directly on the form in place of tlpLive.
        /// </summary>
        public bool IsScaled = false;
        public bool IsStreamMediaServer = false;
        public bool IsSoftwareDecoding = false;
        /// <summary>
        /// Decoder and device id of a left press that may become a drag. They are cleared when a
        /// move arrives without the left button or when the press was not allowed.
        /// </summary>
        public AxVideoDecoderObj DraggedVD = null;
        public string DraggedDeviceId = "";
        /// <summary>
        /// Last device ids reported for close-hover, left-click selection and right-click.
        /// ClickedDeviceId also tells the next click whose audio to switch off.
        /// </summary>
        public string HoveredDeviceId = "";
        public string ClickedDeviceId = "";
        public string ContextDeviceId = "";

        /// <summary>
        /// Device id of the channel enlarged by HighMedResAction or HighResAction, and "0"
        /// otherwise.
        /// </summary>
        private string strCurretHDDeviceId = "0";
        /// <summary>
        /// DoPlayTargetVD drops a channel from this list whenever it replays that channel's primary
        /// row.
        /// </summary>
        private List<ChannelVDPlay> lstNeedGoBack = new List<ChannelVDPlay>();

        /// <summary>
        /// Counts every OnLiveInfo callback.
        /// </summary>
        private int iLiveInfo = 0;
        /// <summary>
        /// Slot count recorded next to iChannels_ by each device query.
        /// </summary>
        private int iTotalChs = 0;

        /// <summary>
        /// Device tables read for the grid. The builders use entry 0 because the outer grid is 1 by
        /// 1. DoPlayPreSettingDevice adds without clearing, while SwitchLayout and
        /// OpenChannelByDeviceId clear before adding.
        /// </summary>
        private List<DataTable> lstPlayAreaDevices = new List<DataTable>();

        private Hashtable htCheckedUriStatus = new Hashtable();

        /// <summary>
        /// Parses the "#FF1A1A1A" colour string used for every cell background.
        /// </summary>
        private ColorConverter Converter;

        /// <summary>
        /// Stays null unless ConnectMessageService ran, which happens only for liveType 0. Every
        /// send uses ?., so the other live types send nothing.
        /// </summary>
        private IMessageService messageService;

        /// <summary>
        /// Receives the service's messages. InstanceContext wraps it so the duplex channel can call
        /// back into it.
        /// </summary>
        private MessageCallback messageCallback;

        private InstanceContext instanceContext;

        /// <summary>
        /// Factory for the duplex named-pipe channel, kept in a field for the life of the form.
        /// </summary>
        private DuplexChannelFactory<IMessageService> pipeFactory;

        /// <summary>
        /// Written just before OnChannelLive or OnChannelDead is raised, so subscribers read the
        /// device concerned from here.
        /// </summary>
        public string NewLiveDeviceId = "";

        public string NewDiedDeviceId = "";

        private System.ComponentModel.IContainer components = null;

        public event VDEventHandler OnChannelHighRes;
        public event VDEventHandler OnChannelMedRes;
        public event VDEventHandler OnChannelLowRes;
        public event VDEventHandler OnRMouseButtonUp;
        public event VDEventHandler OnLMouseButtonDown;
        public event VDEventHandler OnLMouseButtonUp;
        public event VDEventHandler OnMouseMove;
        public event VDEventHandler OnCloseHover;
        public event VDEventHandler OnChannelClosed;
        public event VDEventHandler OnChannelLive;
        public event VDEventHandler OnChannelDead;

        /// <summary>
        /// arr holds, in order: screen index, user id, liveType, liveId, liveLayout, livePage,
        /// resolution letter, liveAudioOut and database type. Only the first two are required. With
        /// an empty array nothing below runs, so no grid, data access or window position is set.
        /// With a single element, reading arr[1] throws.
        /// </summary>
        public VDPlayer(string[] arr)
        {
            Lived = false;
            // Clears the default proxy for WebRequest calls made in this process, so HTTP requests
            // go direct.
            WebRequest.DefaultWebProxy = null;

            // Lets the form see key events before the focused decoder does, which VDPlayer_KeyUp
            // needs to catch F11 and Escape.
            KeyPreview = true;

            // Default database type when arr has no ninth element.
            string strDBType = "SQLite";

            if (arr.Length != 0)
            {
                // Convert.ToInt32 throws FormatException on non-numeric arguments. Later arguments
                // are read only when present, so their field defaults stay otherwise.
                iScreenId = Convert.ToInt32(arr[0]);
                strUserId_ = arr[1];
                if (arr.Length > 2) liveType = Convert.ToInt32(arr[2]);
                if (arr.Length > 3) liveId = Convert.ToInt32(arr[3]);
                if (arr.Length > 4) liveLayout = Convert.ToInt32(arr[4]);
                if (arr.Length > 5) livePage = Convert.ToInt32(arr[5]);
                if (arr.Length > 6) CurrentResolution = arr[6];
                if (arr.Length > 7) liveAudioOut = Convert.ToInt32(arr[7]);
                if (arr.Length > 8) strDBType = arr[8];

                DA = new DataAccess(strDBType, "");

                Converter = new ColorConverter();

                // Creates tlpLive and wires Load and FormClosing. It has to run before anything
                // touches tlpLive.
                InitializeComponent();

                Text = "Opening...";

                ConnectionType_ = "TCP";

                // Reads the stream-server and software-decoding flags now, so they are set before
                // Load opens any stream.
                GetVideoSetting();

                // Throws IndexOutOfRangeException when the screen index is not below the number of
                // connected monitors.
                SetWindowPosition(iScreenId);
            }
        }

        private void VDPlayer_Load(object sender, EventArgs e)
        {
            // Load runs once. Under Mono a window handle made again (FormClosing changes
            // FormBorderStyle) raises Load again, which would build and open the grid anew.
            Load -= VDPlayer_Load;

            // The layout is built and playback starts before the pipe connects. Only liveType 0
            // connects; the other live types send nothing.
            DoPlayPreSettingDevice();

            if (liveType == 0)
            {
                Text = "Opening...";
                ConnectMessageService();
            }
            else
            {
                Text = "E-map Live";
            }

            // Subscribed here rather than in the designer. Load removes itself first, so this line
            // runs, and subscribes, only once.
            KeyUp += VDPlayer_KeyUp;
        }

        /// <summary>
        /// F11 sends flag 1 and Escape flag 0 together with the page; for example, F11 on page 2
        /// sends "OnKeyUp=2,1". The receiving side decides what they do.
        /// </summary>
        private void VDPlayer_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F11)
            {
                messageService?.SendMessage(string.Format("OnKeyUp={0},1", livePage));
            }
            else if (e.KeyCode == Keys.Escape)
            {
                messageService?.SendMessage(string.Format("OnKeyUp={0},0", livePage));
            }
        }

        private void SetWindowPosition(int iScreenID)
        {
            Screen screen = Screen.AllScreens[iScreenID];

            // The bounds are set to that monitor's working area before maximising, so the
            // maximised window lands on the chosen screen.
            Left = screen.WorkingArea.Left;
            Top = screen.WorkingArea.Top;
            Width = screen.WorkingArea.Width;
            Height = screen.WorkingArea.Height;
            WindowState = FormWindowState.Maximized;
        }

        private void ConnectMessageService()
        {
            // The callback is hooked before the channel exists, so no message from the service can
            // arrive before the handler is in place.
            messageCallback = new MessageCallback();
            messageCallback.OnMessageReceived += MessageCallback_OnMessageReceived;
            instanceContext = new InstanceContext(messageCallback);

            NetNamedPipeBinding pipeBinding = new NetNamedPipeBinding();
            // ReceiveTimeout limits how long an idle duplex session stays open. Ten days keeps the
            // pipe alive through long quiet periods in which the shorter default would close it.
            pipeBinding.ReceiveTimeout = TimeSpan.FromDays(10);

            // The endpoint name gets the page number appended, so page 2 uses CMSMessageService2
            // and each page's player pairs with its own service.
            pipeFactory = new DuplexChannelFactory<IMessageService>(instanceContext, pipeBinding, new EndpointAddress("net.pipe://localhost/CMSMessageService" + livePage));
            messageService = pipeFactory.CreateChannel();
            // Connect is the first call on the new channel. The service's messages then arrive
            // through messageCallback.
            messageService.Connect();
        }

        /// <summary>
        /// Messages have the form Type=v0,v1,... The text before the first '=' picks the action,
        /// and the part after it, up to any second '=', is split on commas. A message without '='
        /// throws IndexOutOfRangeException, and a comma inside a value, such as a new name, cuts
        /// that value short.
        /// </summary>
        private void MessageCallback_OnMessageReceived(string message)
        {
            string messageType = message.Split('=')[0];
            string messageData = message.Split('=')[1];
            string[] values = messageData.Split(',');

            if (messageType == "OpenChannelByDeviceId")
            {
                // OpenChannelByDeviceId=id,dropX,dropY opens a device into the given cell of the
                // current layout and page.
                OpenChannelByDeviceId(values[0], liveLayout, livePage, int.Parse(values[1]), int.Parse(values[2]));
            }
            else if (messageType == "CloseChannelByDeviceId")
            {
                CloseChannelByDeviceId(values[0]);
            }
            else if (messageType == "MoveChannelsByDeviceId")
            {
                // MoveChannelsByDeviceId=dragged,dropped,layout,x,y, where dropped is "0" for an
                // empty target. The dragged panel gets a 1 by 1 span at its new cell.
                MoveChannelsByDeviceIds(values[0], values[1], int.Parse(values[2]), int.Parse(values[3]), int.Parse(values[4]), 1, 1);
            }
            else if (messageType == "HighResActionByDeviceId")
            {
                HighResActionByDeviceId(values[0]);
            }
            else if (messageType == "MedResActionByDeviceId")
            {
                // Passing true puts an enlarged panel back into the grid as well as lowering the
                // stream.
                MedResActionByDeviceId(values[0], true);
            }
            else if (messageType == "ReOpenDVR")
            {
                // ReOpenDVR=id,mode replays the channel, with mode overriding the row's
                // is_allinone value.
                ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == values[0];
                    }
                );

                // An unknown id does nothing.
                if (cvd != null)
                    DoPlayTargetVD(cvd, int.Parse(values[1]));
            }
            else if (messageType == "UnselectAll")
            {
                // UnselectAll drops the selection border from every cell.
                foreach (ChannelVDPlay cpDevice in lstVDChannelPlay)
                {
                    cpDevice.pVD.BorderWidth = 0;
                }
            }
            else if (messageType == "Snapshot")
            {
                // Snapshot=id,folder saves that channel's current image.
                SaveSnapshot(values[0], values[1]);
            }
            else if (messageType == "SetAudio")
            {
                // SetAudio=id,1 switches audio on. Any other flag switches it off, and SetAudioOut
                // follows the same rule.
                SetAudio(values[0], values[1] == "1");
            }
            else if (messageType == "SetAudioOut")
            {
                SetAudioOut(values[0], values[1] == "1");
            }
            else if (messageType == "LowResActionByDeviceId")
            {
                LowResActionByDeviceId(values[0]);
            }
            else if (messageType == "RenameChannelByDeviceId")
            {
                RenameChannelByDeviceId(values[0], values[1]);
            }
            else if (messageType == "Close")
            {
                // CloseVDPlayer releases the decoders before Close, and VDPlayer_FormClosing then
                // releases them a second time.
                CloseVDPlayer();
                Close();
            }
        }

        /// <summary>
        /// Only the first row of system_config counts; with no table or no row both flags stay
        /// false. The query always goes through SQLite_DataAccess, whatever database type DA uses.
        /// A DBNull in either column makes Convert.ToInt32 throw.
        /// </summary>
        private void GetVideoSetting()
        {
            // LIVE VIDEO CONFIG

            string strSql = "SELECT use_ms_stream, soft_decoding FROM system_config";
            SQLite_DataAccess SqlDA = new SQLite_DataAccess();
            DataSet ds = SqlDA.GetInfoData(strSql);

            IsStreamMediaServer = false;
            IsSoftwareDecoding = false;

            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    IsStreamMediaServer = (Convert.ToInt32(dr["use_ms_stream"]) == 1);
                    IsSoftwareDecoding = (Convert.ToInt32(dr["soft_decoding"]) == 1);
                }
            }
            
            // LIVE VIDEO CONFIG
        }

        /// <summary>
        /// Undoes ScaleAssignedChannel: the panel returns to cell iTableX, iTableY of its own
        /// sub-table and tlpLive comes back onto the form. Setting IsScaled is left to the caller.
        /// </summary>
        private void ScaleToOrigin(ChannelVDPlay cpDevice)
        {
            //add origin object
            this.Controls.Remove(cpDevice.pVD);
            cpDevice.tlpSub.Controls.Add(cpDevice.pVD, cpDevice.iTableX, cpDevice.iTableY);
            this.Controls.Add(tlpLive);
        }

        /// <summary>
        /// tlpLive is taken off the form and the channel's fill-docked panel is added in its place.
        /// Adding a control to another collection takes it out of its old parent, here the
        /// sub-table.
        /// </summary>
        private void ScaleAssignedChannel(ChannelVDPlay cpDevice)
        {
            // remove layout
            this.Controls.Remove(tlpLive);
            this.Controls.Add(cpDevice.pVD);
        }

        /// <summary>
        /// Toggles between the two states above and flips IsScaled itself.
        /// </summary>
        private void MoveSelectedOne(ChannelVDPlay cpDevice)
        {
            if (!IsScaled)
            {
                // remove layout
                this.Controls.Remove(tlpLive);
                this.Controls.Add(cpDevice.pVD);
                IsScaled = true;
            }
            else if (IsScaled)
            {
                // Resume Layout
                this.Controls.Remove(cpDevice.pVD);
                cpDevice.tlpSub.Controls.Add(cpDevice.pVD, cpDevice.iTableX, cpDevice.iTableY);
                this.Controls.Add(tlpLive);
                IsScaled = false;
            }
        }

        /// <summary>
        /// Switches every channel to the high stream. HighResAction also moves each panel onto the
        /// form and sets IsScaled, so after the loop the channels' panels sit on the form instead
        /// of in the grid.
        /// </summary>
        public void SetHighRes()
        {
            CurrentResolution = "H";

            foreach (ChannelVDPlay cpDevice in lstVDChannelPlay)
            {
                HighResAction(cpDevice);
            }
        }

        /// <summary>
        /// isScaleToOrigin is false, so the panels stay where they are and only the stream
        /// parameter changes.
        /// </summary>
        public void SetMedRes()
        {
            CurrentResolution = "M";

            foreach (ChannelVDPlay cpDevice in lstVDChannelPlay)
            {
                MedResAction(cpDevice, false);
            }
        }

        /// <summary>
        /// LowResAction enlarges as well, so every channel's panel ends up on the form, as in
        /// SetHighRes.
        /// </summary>
        public void SetLowRes()
        {
            CurrentResolution = "L";

            foreach (ChannelVDPlay cpDevice in lstVDChannelPlay)
            {
                LowResAction(cpDevice);
            }
        }

        /// <summary>
        /// Tells the service first, then lowers the stream and clears every selection border. An
        /// unknown id does nothing, and any exception is only written to the debug log.
        /// </summary>
        public void MedResActionByDeviceId(String deviceId, bool isScaleToOrigin)
        {
            try
            {
                ChannelVDPlay cpDevice = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == deviceId;
                    }
                );

                if (cpDevice != null)
                {
                    messageService?.SendMessage(string.Format("OnChannelMedRes={0},{1}", deviceId, livePage));

                    MedResAction(cpDevice, isScaleToOrigin);

                    foreach (ChannelVDPlay cp in lstVDChannelPlay)
                    {
                        cp.pVD.BorderWidth = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ZZZZZZZZZZZZzzzzzzzzzz " + ex.Message);
            }
        }

        /// <summary>
        /// deviceId must be in the list. OnChannelLowRes is raised before IndexLD is looked up.
        /// </summary>
        public void LowResActionByDeviceId(string deviceId)
        {
            // Set before OnChannelLowRes is raised, so handlers can read which device the event
            // concerns.
            SelectedDeviceId = deviceId;

            ChannelVDPlay cpDevice = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            OnChannelLowRes?.Invoke();
            IndexLD = this.lstVDChannelPlay.FindIndex(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );
            LowResAction(cpDevice);
        }

        /// <summary>
        /// Marks strCurrentId with a red panel behind a 3-pixel decoder margin and resets every
        /// other cell. The work runs on the UI thread of tlpLive.
        /// </summary>
        private void DoChangeChannelBorder(string strCurrentId)
        {
            UIThreadWork(tlpLive, delegate () {

                for (int i = 0; i < lstVDChannelPlay.Count; i++)
                {
                    ChannelVDPlay cpDevice = lstVDChannelPlay[i];
                    if (cpDevice.strDeviceId == strCurrentId)
                    {
                        cpDevice.DVObj.Margin = new Padding(3);
                        cpDevice.pVD.BackColor = Color.Red;
                    }
                    else
                    {
                        cpDevice.pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                        cpDevice.DVObj.Margin = new Padding(0);
                    }
                }
            });
        }

        /// <summary>
        /// Configures one decoder and opens its live stream. It is called on a pool thread by
        /// DoPlayListCh, DoPlayCh and DoPlayDeadCh, and from the message callback for ReOpenDVR.
        /// iDVRMode -1 keeps the row's is_allinone. A value of 0 or more replaces it, both for the
        /// single-channel choice below and in DeviceRTSP.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp, int iDVRMode = -1)
        {
            DataRow dr = cvdp.drOriginChInfo;

            string strIsAllInOne = dr["is_allinone"].ToString();
            if (iDVRMode > -1)
            {
                strIsAllInOne = iDVRMode.ToString();
            }

            AxVideoDecoderObj vd = cvdp.DVObj;

            // The name is cleared first and rebuilt only when bNeedPlay is set. When it is not
            // set, the method ends with an empty name and no stream change.
            cvdp.strDeviceName = "";

            if (cvdp.bNeedPlay)
            {
                // The backup row is played only when bIsPlayBackup is set and a backup row exists.
                // Otherwise the primary row is used and the channel leaves lstNeedGoBack.
                if (cvdp.bIsPlayBackup)
                {
                    if (cvdp.drBackupChInfo != null)
                        dr = cvdp.drBackupChInfo;
                }
                else
                {
                    if (lstNeedGoBack.Contains(cvdp))
                    {
                        lstNeedGoBack.Remove(cvdp);
                    }
                }

                // Any running session is closed before the settings below are applied, so a replay
                // starts from a closed decoder.
                vd.get_LiveClose(0);
                string strBackupConnectType = ConnectionType_;

                string strChId = "";

                // The title prefix appears only when mapping_ch_id is not -1; for example, mapping
                // 5 and name Lobby give "CH: 5, Name: Lobby".
                if (dr["mapping_ch_id"].ToString() != "-1")
                    strChId = String.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());

                cvdp.strDeviceName += string.Format("Name: {0}",
                    dr["device_name"].ToString());

                ConnectionType_ = strBackupConnectType;
                // Every stream gets the TCP transfer method here, whatever ConnectionType_ holds.
                vd.get_SetTransferMethod(0, "TCP");
                // 1024 * 800 gives a receive buffer of 819,200 bytes.
                vd.get_SetReceiveBufferSize(0, 0, 1024 * 800); //1024 * 800
                vd.get_SetTimeout(0, 1, 9000);
                vd.get_SetStreamFormat(0, "H264");

                string strResolution = "D1";

                // ScaledStreamingState overrides "D1" unless it is empty or "0". "D1" selects
                // mobile path 0, and any other value selects path 1.
                if (dr["ScaledStreamingState"].ToString() != "" && dr["ScaledStreamingState"].ToString() != "0")
                    strResolution = dr["ScaledStreamingState"].ToString();

                if (strResolution == "D1")
                    vd.get_SetMobilePath(0, 0);
                else
                    vd.get_SetMobilePath(0, 1);

                // Rows marked is_PTZ get a cache time of 0.
                if (dr["is_PTZ"].ToString() == "1")
                    vd.get_SetCacheTime(0, 0);

                // A replay subscribes again, so the handlers of the previous play are taken off
                // first; each event then runs its handler once.
                vd.OnLButtonDblClk -= vdobj_OnLButtonDblClk;
                vd.OnLButtonDown -= vdobj_OnLButtonDown;
                vd.OnLButtonUp -= vdobj_OnLButtonUp;
                vd.OnMouseMove -= vdobj_OnMouseMove;
                vd.OnRButtonUp -= vdobj_OnRButtonUp;
                vd.OnLiveInfo -= vdobj_OnLiveInfo;
                vd.OnLButtonDblClk += vdobj_OnLButtonDblClk;
                vd.OnLButtonDown += vdobj_OnLButtonDown;
                vd.OnLButtonUp += vdobj_OnLButtonUp;
                vd.OnMouseMove += vdobj_OnMouseMove;
                vd.OnRButtonUp += vdobj_OnRButtonUp;

                // index is the channel number minus one, never below 0. SourceCh "/ch3" on a
                // recorder gives 2, and a plain camera gives 0. ResetMappingChId later writes
                // titles at the same index.
                cvdp.index = 0;
                cvdp.index = GetDevicChNum(dr) - 1;
                if (cvdp.index < 0) cvdp.index = 0;

                vd.get_SetChannelTitle(cvdp.index, string.Format("{0}{1}", strChId, cvdp.strDeviceName));
                vd.get_SetAutoRelogin(0, 3, 3000);
                vd.get_ShowErrorMsg(0, 0, 0);

                // iCh is 0 for plain cameras and for recorder rows with SourceCh "/ch0". Together
                // with is_NVR and is_DVR it picks the stream-server path and the single-channel
                // mode below.
                int iCh = GetDevicChNum(dr);
                string strDeviceId = dr["device_id"].ToString();

                if (IsStreamMediaServer && (iCh != 0 || !(dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1")))
                {
                    cvdp.uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}{2}", DictProxy[strDeviceId].Ip, DictProxy[strDeviceId].Port, DictProxy[strDeviceId].Suffix));
                }
                else
                {
                    // Otherwise, liveType 0 with liveId 48 or 64 uses DeviceRTSP, which honours
                    // iDVRMode, and every other case uses GetDeviceRTSP.
                    if (liveType == 0 && (liveId == 48 || liveId == 64))
                        cvdp.uRTSPPath = new Uri(DeviceRTSP(dr, iDVRMode));
                    else
                        cvdp.uRTSPPath = GetDeviceRTSP(dr);
                }

                // Rows with device_group_id "78" skip these two calls, so their decoder gets no
                // resolution and no RTSP path from here.
                if (dr["device_group_id"].ToString() != "78")
                {
                    vd.get_SetResolution(0, strResolution);
                    vd.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                }

                Debug.WriteLine(string.Format("Live: RTSP -> {0}", cvdp.uRTSPPath.ToString()));
                // OnLiveInfo is hooked only after the path is set. The unhook above keeps it to
                // one subscription across replays.
                vd.OnLiveInfo += vdobj_OnLiveInfo;

                // For NVR rows on channel 0, device_channels picks the negative mode: 16, then 8
                // or 9, then 4, as the inline notes name them. Any other count passes iCh, which
                // is 0 here.
                if (dr["is_NVR"].ToString() == "1" && iCh == 0)
                {
                    if (dr["device_channels"].ToString() == "16")
                        vd.get_SetSingleChannel(0, -7); //quad continuous
                    else if (dr["device_channels"].ToString() == "8" || dr["device_channels"].ToString() == "9")
                        vd.get_SetSingleChannel(0, -5); //all continuous
                    else if (dr["device_channels"].ToString() == "4")
                        vd.get_SetSingleChannel(0, -1); //continuous
                    else
                        vd.get_SetSingleChannel(0, iCh);
                }
                else if (dr["is_DVR"].ToString() == "1" && iCh == 0)
                {
                    // An all-in-one DVR, whether marked in the row or set through iDVRMode, uses
                    // mode 0. Other DVRs follow the same device_channels rule as NVRs.
                    if (strIsAllInOne == "1")
                        vd.get_SetSingleChannel(0, 0);
                    else
                    {
                        if (dr["device_channels"].ToString() == "16")
                            vd.get_SetSingleChannel(0, -7); //quad continuous
                        else if (dr["device_channels"].ToString() == "8" || dr["device_channels"].ToString() == "9")
                            vd.get_SetSingleChannel(0, -5); //all continuous
                        else if (dr["device_channels"].ToString() == "4")
                            vd.get_SetSingleChannel(0, -1); //continuous
                        else
                            vd.get_SetSingleChannel(0, iCh);
                    }
                }
                else
                {
                    // Single channels and plain cameras pass their own channel number, which is 0
                    // for cameras.
                    vd.get_SetSingleChannel(0, iCh);
                }

                vd.get_SetLiveConfig(0, 0, 1, 0, 0); //autoRecover
                if (ConnectionType_ == "TCP")
                    vd.get_SetLiveConfig(0, 2, 1, 0, 0); //useTcp

                if (cvdp.bCoverNeedShowLive)
                    vd.get_SetLiveConfig(0, 3, 1, 0, 0); //cover

                // The open time is stamped before LiveOpen. IsAllChannelAlive waits up to 45
                // seconds from it for live info.
                cvdp.dtOpenTime = DateTime.Now;
                if (IsSoftwareDecoding)
                    vd.get_SetLiveConfig(0, 11, 1, 0, 0); //Software decoding.

                vd.get_SetLiveConfig(0, 12, 1, 0, 0); //image quality.

                // This is the same condition as the path choice above. The stream-server login
                // uses the proxy's address and account; otherwise the device's source address and
                // credentials are used. A device_path other than "0" also turns on the custom
                // streaming configs for the direct login.
                if (IsStreamMediaServer && (iCh != 0 || !(dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1")))
                {
                    vd.get_SetLiveConfig(0, 8, 0, 1, 1); //custom streaming
                    vd.get_SetLiveConfig(0, 9, 1, 0, 0);

                    vd.get_LiveOpen(0, DictProxy[strDeviceId].Ip, int.Parse(DictProxy[strDeviceId].Port), DictProxy[strDeviceId].Account, DictProxy[strDeviceId].Password);
                }
                else
                {
                    if (dr["device_path"].ToString() != "0")
                    {
                        vd.get_SetLiveConfig(0, 8, 0, 1, 1); //custom streaming
                        vd.get_SetLiveConfig(0, 9, 1, 0, 0);
                    }

                    // SourcePort goes through Convert.ToInt32, so a DBNull port throws
                    // InvalidCastException here.
                    vd.get_LiveOpen(0, dr["SourceIp"].ToString(), Convert.ToInt32(dr["SourcePort"]), dr["SourceUserId"].ToString(), dr["SourceUserPw"].ToString());
                }
            }
        }

        /// <summary>
        /// Shows a failed login on the cell. The decoder's Name is the device id, which finds the
        /// channel record. Only a status containing "Too many user login" hides the decoder and
        /// shows the matching image and tooltip; the zoom layout is set in every case. UIThreadWork
        /// moves the change onto the form's thread when this is called from another thread.
        /// </summary>
        private void DoRemoveVDObj(AxVideoDecoderObj vdobj, String strStatus)
        {
            ChannelVDPlay cvd = lstVDChannelPlay.Find(delegate (ChannelVDPlay cvdp)
            {
                return cvdp.strDeviceId == vdobj.Name;
            });

            UIThreadWork(this, delegate ()
            {
                if (strStatus.Contains("Too many user login"))
                {
                    vdobj.Visible = false;
                    cvd.pVD.BackgroundImage = Properties.Resources.too_many_users;
                    ToolTip tip = new ToolTip();
                    tip.BackColor = Color.DimGray;
                    tip.ForeColor = Color.White;
                    tip.SetToolTip(cvd.pVD, "Too many users.");
                    tip.ShowAlways = true;
                    tip.ToolTipIcon = ToolTipIcon.Info;
                    tip.ToolTipTitle = "Live Info";
                    tip.UseFading = true;
                }
                cvd.pVD.BackgroundImageLayout = ImageLayout.Zoom;
            });
        }

        /// <summary>
        /// Every live-info callback marks the channel alive, login failures included, so
        /// IsAllChannelAlive stops waiting for that channel either way. The channel is found by the
        /// sender's Name, which holds the device id.
        /// </summary>
        private void vdobj_OnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e)
        {
            iLiveInfo++;
            Lived = true;

            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == (sender as AxVideoDecoderObj).Name;
                }
            );

            cvd.bIsAlive = true;

            Debug.WriteLine("LIVE INFO STATUS: " + e.theInfo);
            // A status starting with "Status=Login fail" marks the device dead. Anything else
            // counts as live.
            if (e.theInfo.StartsWith("Status=Login fail"))
            {
                DoRemoveVDObj((AxVideoDecoderObj)sender, e.theInfo);

                NewDiedDeviceId = cvd.strDeviceId;

                // OnChannelDead and OnChannelLive are raised only when liveAudioOut is non-zero.
                if (liveAudioOut != 0) OnChannelDead?.Invoke();

                return;
            }
            else
            {
                // Audio out is switched on only when liveAudioOut is 1, while OnChannelLive fires
                // for any non-zero value.
                if (liveAudioOut == 1)
                {
                    cvd.DVObj.get_AudioOutOn(0);
                    Debug.WriteLine(cvd.strDeviceName + " AudioOutOn");
                }

                NewLiveDeviceId = cvd.strDeviceId;

                if (liveAudioOut != 0) OnChannelLive?.Invoke();

                return;
            }
        }

        /// <summary>
        /// A press starts a drag only when hot-point mode is off, liveType is 0 and no channel is
        /// enlarged to high; otherwise any earlier drag state is dropped. The service is told of
        /// the press, with the device and page.
        /// </summary>
        private void vdobj_OnLButtonDown(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e)
        {
            if (!IsHotPoint && liveType == 0 && !HDLived)
            {
                DraggedVD = (AxVideoDecoderObj)sender;
                DraggedDeviceId = DraggedVD.Name;
                messageService?.SendMessage(string.Format("OnLMouseButtonDown={0},{1}", DraggedDeviceId, livePage));
            }
            else
            {
                DraggedVD = null;
                DraggedDeviceId = "";
            }


        }

        /// <summary>
        /// While a drag is under way and the left button is down (theButton 1), each move reports
        /// the dragged device plus the cell of the decoder that raised the event. Any other move
        /// ends the drag.
        /// </summary>
        private void vdobj_OnMouseMove(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e)
        {
            if (!IsHotPoint && DraggedVD != null && DraggedDeviceId != "" && e.theButton == 1)
            {
                var cvd = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == (sender as AxVideoDecoderObj).Name;
                    }
                );

                messageService?.SendMessage(string.Format("OnMouseMove={0},{1},{2},{3}", DraggedDeviceId, livePage, cvd.iTableX, cvd.iTableY));
            }
            else
            {
                DraggedVD = null;
                DraggedDeviceId = "";

                var cvd = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == (sender as AxVideoDecoderObj).Name;
                    }
                );
                // DraggedVD and DraggedDeviceId were just cleared, so hover depends only on
                // hot-point mode, no button pressed (theButton 0) and a known channel.
                if (!IsHotPoint && DraggedVD == null && DraggedDeviceId == "" && e.theButton == 0 && cvd != null)
                {
                    int baseX = (sender as AxVideoDecoderObj).Width;
                    // Hover counts only in the 32 by 16 corner at the decoder's top right. For
                    // example, width 320 with x 300 and y 10 gives 320 - 300 = 20 <= 32 and 10 <=
                    // 16, so OnCloseHover is sent.
                    if ((baseX - e.theXPos) <= 32 && e.theYPos <= 16)
                    {
                        HoveredDeviceId = (sender as AxVideoDecoderObj).Name;
                        messageService?.SendMessage(string.Format("OnCloseHover={0},{1}", HoveredDeviceId, livePage));
                    }
                }
            }
        }

        /// <summary>
        /// Selects the clicked cell. The selection is skipped in hot-point mode, for liveType 1,
        /// while a channel is enlarged to high, and for NVR or DVR rows whose SourceCh is "/ch0".
        /// </summary>
        private void vdobj_OnLButtonUp(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e)
        {
            AxVideoDecoderObj vdobj = (AxVideoDecoderObj)sender;

            var cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == vdobj.Name;
                }
            );

            if (!IsHotPoint && liveType != 1 && !HDLived && !(cvd.drOriginChInfo["SourceCh"].ToString() == "/ch0" && (cvd.drOriginChInfo["is_NVR"].ToString() == "1" || cvd.drOriginChInfo["is_DVR"].ToString() == "1")))
            {
                // Only one cell keeps a 4-pixel border: all borders are cleared, then the clicked
                // cell's is set.
                foreach (ChannelVDPlay cp in lstVDChannelPlay)
                {
                    cp.pVD.BorderWidth = 0;
                }

                cvd.pVD.BorderWidth = 4;

                // Audio and audio out of the previously clicked device are switched off before the
                // new one is recorded, even when it is the same device.
                if (ClickedDeviceId != "")
                {
                    SetAudio(ClickedDeviceId, false);
                    SetAudioOut(ClickedDeviceId, false);
                }

                ClickedDeviceId = vdobj.Name;
                messageService?.SendMessage(string.Format("OnLMouseButtonUp={0},{1}", ClickedDeviceId, livePage));
            }
        }

        /// <summary>
        /// Every right-button release on a decoder reports it as the context device.
        /// TlpSubLive_MouseUp reports an empty id for releases on the grid itself.
        /// </summary>
        private void vdobj_OnRButtonUp(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e)
        {
            AxVideoDecoderObj vdobj = (AxVideoDecoderObj)sender;
            ContextDeviceId = vdobj.Name;
            messageService?.SendMessage(string.Format("OnRMouseButtonUp={0},{1}", ContextDeviceId, livePage));
        }

        /// <summary>
        /// A double-click toggles the enlarged view of a live channel, excluding NVR rows on
        /// "/ch0". The service gets OnChannelHighRes when nothing is scaled and OnChannelMedRes
        /// when something is, and HighMedResAction then performs the toggle.
        /// </summary>
        private void vdobj_OnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e)
        {
            if (!IsHotPoint)
            {
                AxVideoDecoderObj vdobj = (AxVideoDecoderObj)sender;

                var cvd = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == vdobj.Name;
                    }
                );

                if (cvd.bIsAlive && !(cvd.drOriginChInfo["SourceCh"].ToString() == "/ch0" && cvd.drOriginChInfo["is_NVR"].ToString() == "1"))
                {
                    if (!IsScaled)
                    {
                        SelectedDeviceId = vdobj.Name;
                        messageService?.SendMessage(string.Format("OnChannelHighRes={0},{1}", vdobj.Name, livePage));
                        Debug.WriteLine("Message Sent..");
                    }
                    else
                    {
                        messageService?.SendMessage(string.Format("OnChannelMedRes={0},{1}", vdobj.Name, livePage));
                    }

                    // IndexHD is recorded on both branches, so after a shrink it still points at
                    // this channel while HDLived turns false.
                    IndexHD = this.lstVDChannelPlay.FindIndex(
                        delegate (ChannelVDPlay cvdp)
                        {
                            return cvdp.strDeviceId == vdobj.Name;
                        }
                    );

                    Debug.WriteLine("Request Enlarge..");
                    HighMedResAction(cvd);
                }
            }
        }

        /// <summary>
        /// Enlarges a live channel to the high stream on request; dead or unknown channels are
        /// ignored. The service is told first, then the panel fills the form and gets the 4-pixel
        /// border. Exceptions are only logged.
        /// </summary>
        public void HighResActionByDeviceId(String deviceId)
        {
            try
            {
                ChannelVDPlay cpDevice = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == deviceId;
                    }
                );

                if (cpDevice != null && cpDevice.bIsAlive)
                {
                    SelectedDeviceId = deviceId;
                    messageService?.SendMessage(string.Format("OnChannelHighRes={0},{1}", deviceId, livePage));
                    IndexHD = this.lstVDChannelPlay.FindIndex(
                        delegate (ChannelVDPlay cvdp)
                        {
                            return cvdp.strDeviceId == deviceId;
                        }
                    );
                    HighResAction(cpDevice);

                    foreach (ChannelVDPlay cp in lstVDChannelPlay)
                    {
                        cp.pVD.BorderWidth = 0;
                    }

                    cpDevice.pVD.BorderWidth = 4;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("XXXXXXXXXXXxx " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the grid for a new layout and page and replays the channels not yet alive. The
        /// ids come from the device_live row with layout_id 0 for this user, whatever layout is
        /// passed. Nothing changes unless one of the first layout slots holds a device.
        /// </summary>
        public void SwitchLayout(int layout, int page)
        {
            liveLayout = layout;
            livePage = page;

            string deviceIds = "";
            // Cleared first, so when no row is found arrVDChannelPlay stays empty and the grid is
            // left as it was.
            arrVDChannelPlay = new string[0];
            bool found = false;

            string strSql = string.Format("SELECT device_ids FROM device_live WHERE layout_id = 0 AND user_id = {0}", Convert.ToInt32(strUserId_));
            DataSet ds = DA.GetInfoData(strSql);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // The ids are joined and split again, which drops a trailing empty entry:
                    // "3,7," becomes ["3","7"].
                    string[] arrDeviceIds = dr["device_ids"].ToString().Trim().Split(',');

                    for (int i = 0; i < arrDeviceIds.Length; i++)
                    {
                        deviceIds += arrDeviceIds[i] + ",";
                    }
                    deviceIds = deviceIds.TrimEnd(',');

                    arrVDChannelPlay = deviceIds.Split(',');

                    // layout must not exceed the number of stored ids, or this check reads past
                    // the array and throws.
                    for (int i = 0; i < layout; i++)
                    {
                        if (arrVDChannelPlay[i] != "0")
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        arrVDChannelPlay = deviceIds.Split(',');
                        // ToIdList turns each id into an integer before it enters the SQL. ORDER
                        // BY CASE maps each id to its slot position, so rows come back in slot
                        // order; ids 7,0,3 give WHEN 7 THEN 0 WHEN 0 THEN 1 WHEN 3 THEN 2. A
                        // repeated id keeps only its first position, because CASE uses the first
                        // matching WHEN.
                        strSql = string.Format("SELECT * FROM privilege_device AS PD LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId WHERE PD.device_id IN ({0}) ", ToIdList(deviceIds));
                        strSql += "ORDER BY CASE PD.device_id ";
                        string[] arrIds = deviceIds.Split(',');
                        for (int i = 0; i < arrIds.Length; i++)
                        {
                            strSql += string.Format("WHEN {0} THEN {1} ", Convert.ToInt32(arrIds[i]), i);
                        }
                        strSql += "END";
                        DataTable dtPlayAreaDevices = DA.GetInfoData(strSql).Tables[0];

                        // iTotalChs and iChannels_ both take the full count of stored ids, not
                        // only one page.
                        iTotalChs = arrVDChannelPlay.Length;
                        lstPlayAreaDevices.Clear();
                        lstPlayAreaDevices.Add(dtPlayAreaDevices);
                        iChannels_ = arrVDChannelPlay.Length;
                    }
                }
            }

            // The rebuild goes to the UI thread. DoPlayDeadCh then replays, on a pool thread, the
            // channels that have not reported live.
            if (found)
            {
                UIThreadWork(this, delegate () {
                    ResetLayout();
                });

                DoPlayDeadCh(lstVDChannelPlay);
            }
        }

        /// <summary>
        /// Places one device dropped from outside into cell dropX, dropY and plays it. The page's
        /// slots are rebuilt from the stored layout so the new device's row can be found. Nothing
        /// happens unless one of the first activeLayout slots holds a device.
        /// </summary>
        public void OpenChannelByDeviceId(String deviceId, int activeLayout, int currentPage, int dropX, int dropY)
        {
            Debug.WriteLine(string.Format("{0} {1} {2} {3} {4}", deviceId, activeLayout, currentPage, dropX, dropY));

            string deviceIds = "";
            arrVDChannelPlay = new string[0];
            bool found = false;

            string strSql = string.Format("SELECT device_ids FROM device_live WHERE layout_id = {0} AND user_id = {1}", liveId, Convert.ToInt32(strUserId_));
            DataSet ds = DA.GetInfoData(strSql);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    string[] arrDeviceIds = dr["device_ids"].ToString().Trim().Split(',');
                    // For liveType 0 with liveId 48 or 64, the ids are reordered through
                    // PermuteArray before the page is sliced.
                    if (liveType == 0 && (liveId == 48 || liveId == 64))
                        arrDeviceIds = PermuteArray(arrDeviceIds);

                    // The slice runs from liveLayout * (livePage - 1) up to this bound and is
                    // padded with "0" past the stored ids. liveType 0 with liveId 16, liveLayout
                    // 16 and page 2 takes slots 16 to 31. liveType 1 stops at 1, so only page 1
                    // yields a slot. liveType 2 takes every id.
                    int iLayoutId = liveId;

                    if (liveType == 0)
                    {
                        iLayoutId = liveId * livePage;
                    }
                    else if (liveType == 1)
                    {
                        iLayoutId = 1;
                    }
                    else if (liveType == 2)
                    {
                        iLayoutId = arrDeviceIds.Length;
                    }

                    int iTotal = 0;
                    iTotal = liveLayout * (livePage - 1);
                    
                    for (int i = iTotal; i < iLayoutId; i++)
                    {
                        if (i < arrDeviceIds.Length)
                        {
                            deviceIds += arrDeviceIds[i] + ",";
                        }
                        else
                        {
                            deviceIds += "0,";
                        }
                    }
                    deviceIds = deviceIds.TrimEnd(',');

                    arrVDChannelPlay = deviceIds.Split(',');

                    // activeLayout must not exceed the slot count, or this check reads past the
                    // array and throws.
                    for (int i = 0; i < activeLayout; i++)
                    {
                        if (arrVDChannelPlay[i] != "0")
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        arrVDChannelPlay = deviceIds.Split(',');
                        strSql = string.Format("SELECT * FROM privilege_device AS PD LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId WHERE PD.device_id IN ({0}) ", ToIdList(deviceIds));
                        strSql += "ORDER BY CASE PD.device_id ";
                        string[] arrIds = deviceIds.Split(',');
                        for (int i = 0; i < arrIds.Length; i++)
                        {
                            strSql += string.Format("WHEN {0} THEN {1} ", Convert.ToInt32(arrIds[i]), i);
                        }
                        strSql += "END";
                        DataTable dtPlayAreaDevices = DA.GetInfoData(strSql).Tables[0];
                        iTotalChs = arrVDChannelPlay.Length;
                        lstPlayAreaDevices.Clear();
                        lstPlayAreaDevices.Add(dtPlayAreaDevices);
                        iChannels_ = arrVDChannelPlay.Length;
                    }
                }
            }

            // DoPlayCh plays whichever entry is last in lstVDChannelPlay when its work item runs;
            // ReDoSetLayout appends the new channel there.
            if (found)
            {
                UIThreadWork(this, delegate () {
                    ReDoSetLayout(deviceId, 0, dropX, dropY);
                });

                DoPlayCh(lstVDChannelPlay);
            }
        }

        /// <summary>
        /// Renames a channel in place. The title keeps the CH prefix rule of DoPlayTargetVD and is
        /// written at the channel number minus one, never below 0. strDeviceName becomes the bare
        /// name.
        /// </summary>
        public void RenameChannelByDeviceId(String deviceId, String deviceName)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            if (cvd != null)
            {
                cvd.strDeviceName = deviceName;

                int index = cvd.iChannel - 1;
                if (index < 0) index = 0;

                string strChId = "";

                if (cvd.drOriginChInfo["mapping_ch_id"].ToString() != "-1")
                    strChId = String.Format("CH: {0}, ", cvd.drOriginChInfo["mapping_ch_id"].ToString());

                cvd.DVObj.get_SetChannelTitle(index, string.Format("{0}Name: {1}", strChId, deviceName));
            }
        }

        /// <summary>
        /// Stops and removes one channel: the decoder is released and closed, its panel is taken
        /// out of the inner grid and its record is dropped. The remaining titles are then refreshed
        /// from the database. An unknown id does nothing.
        /// </summary>
        public void CloseChannelByDeviceId(String deviceId)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            if (cvd != null)
            {
                // Release comes before LiveClose, the same order the close handlers use.
                cvd.DVObj.get_Release(0);
                cvd.DVObj.get_LiveClose(0);
                (tlpLive.Controls[0] as TableLayoutPanel).Controls.Remove(cvd.pVD);
                this.lstVDChannelPlay.Remove(cvd);
                ResetMappingChId(this.lstVDChannelPlay);
            }
        }

        /// <summary>
        /// Swaps a dragged channel with the target cell; panels are named "row_col", the key
        /// RemoveByKey uses. When droppedDeviceId is a device, the two panels trade cells and the
        /// dropped one takes the dragged one's spans. When it is "0", the control at the target, or
        /// a new empty panel, moves to the dragged cell. The dragged panel then lands on the target
        /// with the given spans.
        /// </summary>
        public void MoveChannelsByDeviceIds(String draggedDeviceId, String droppedDeviceId, int layout, int droppedX, int droppedY, int droppedColSpan, int droppedRowSpan)
        {
            ChannelVDPlay draggedCpDevice = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == draggedDeviceId;
                }
            );

            // The dragged cell and spans are captured first; the other device or placeholder moves
            // into exactly that cell.
            int draggedX = draggedCpDevice.iTableX;
            int draggedY = draggedCpDevice.iTableY;
            int draggedColSpan = (tlpLive.Controls[0] as TableLayoutPanel).GetColumnSpan(draggedCpDevice.pVD);
            int draggedRowSpan = (tlpLive.Controls[0] as TableLayoutPanel).GetRowSpan(draggedCpDevice.pVD);

            (tlpLive.Controls[0] as TableLayoutPanel).Controls.RemoveByKey(draggedCpDevice.pVD.Name);

            if (droppedDeviceId != "0")
            {
                ChannelVDPlay droppedCpDevice = this.lstVDChannelPlay.Find(
                    delegate (ChannelVDPlay cvdp)
                    {
                        return cvdp.strDeviceId == droppedDeviceId;
                    }
                );

                (tlpLive.Controls[0] as TableLayoutPanel).Controls.RemoveByKey(droppedCpDevice.pVD.Name);

                droppedCpDevice.iTableX = draggedX;
                droppedCpDevice.iTableY = draggedY;
                // Names follow the y_x pattern, so a panel moved to column 2, row 1 is named
                // "1_2".
                droppedCpDevice.pVD.Name = draggedY + "_" + draggedX;

                (tlpLive.Controls[0] as TableLayoutPanel).Controls.Add(droppedCpDevice.pVD, draggedX, draggedY);
                (tlpLive.Controls[0] as TableLayoutPanel).SetColumnSpan(droppedCpDevice.pVD, draggedColSpan);
                (tlpLive.Controls[0] as TableLayoutPanel).SetRowSpan(droppedCpDevice.pVD, draggedRowSpan);
            }
            else
            {
                CustomPanel childCopy = (CustomPanel)(tlpLive.Controls[0] as TableLayoutPanel).GetControlFromPosition(droppedX, droppedY);

                (tlpLive.Controls[0] as TableLayoutPanel).Controls.RemoveByKey(droppedY + "_" + droppedX);

                // When the target cell holds no control, a new placeholder panel with the grid
                // background is created.
                if (childCopy == null)
                {
                    childCopy = new CustomPanel();
                    childCopy.Dock = DockStyle.Fill;
                    childCopy.Margin = new Padding(0);
                    childCopy.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                }
                // The placeholder, found or new, takes the name of the cell it moves to.
                childCopy.Name = draggedY + "_" + draggedX;

                (tlpLive.Controls[0] as TableLayoutPanel).Controls.Add(childCopy, draggedX, draggedY);
                (tlpLive.Controls[0] as TableLayoutPanel).SetColumnSpan(childCopy, draggedColSpan);
                (tlpLive.Controls[0] as TableLayoutPanel).SetRowSpan(childCopy, draggedRowSpan);
            }

            draggedCpDevice.iTableX = droppedX;
            draggedCpDevice.iTableY = droppedY;
            draggedCpDevice.pVD.Name = droppedY + "_" + droppedX;

            (tlpLive.Controls[0] as TableLayoutPanel).Controls.Add(draggedCpDevice.pVD, droppedX, droppedY);
            (tlpLive.Controls[0] as TableLayoutPanel).SetColumnSpan(draggedCpDevice.pVD, droppedColSpan);
            (tlpLive.Controls[0] as TableLayoutPanel).SetRowSpan(draggedCpDevice.pVD, droppedRowSpan);

            // Titles are refreshed from the database after the swap.
            ResetMappingChId(this.lstVDChannelPlay);
        }

        /// <summary>
        /// Toggles one channel between an enlarged high stream and the grid with the medium stream,
        /// handing the decoder an http SET_PARAMETER address built from the row. Recorders get
        /// video_source with RECORD or PC plus the channel, Profile devices profile=1 or 2,
        /// ResolutionIndependent devices HD1080P or VGA, and others SXGA or VGA. Enlarging a DVR on
        /// "/ch3" gives OPTION:SET_PARAMETER&amp;video_source: RECORD&amp;CH=3.
        /// </summary>
        private void HighMedResAction(ChannelVDPlay cpDevice)
        {
            string NSD = "";
            string NSUsername = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string NSPassword = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string NSArgs = "";

            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" ||
                cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                NSD = "VR";
                NSArgs += "video_source: ";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    NSD = "pro";
                    NSArgs += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    NSD = "res";
                    NSArgs += "resolution=";
                }
                else
                {
                    NSD = "old";
                    NSArgs += "resolution=";
                }
            }

            int iChannel = cpDevice.iChannel - 1;

            if (iChannel < 0) iChannel = 0;

            // The branch follows IsScaled, which any enlarged channel sets, not only this one.
            if (!IsScaled)
            {
                IsScaled = true;
                ScaleAssignedChannel(cpDevice);
                strCurretHDDeviceId = cpDevice.strDeviceId;
                if (NSD == "VR")
                {
                    // Substring(3) drops "/ch" from SourceCh, leaving the channel number.
                    NSArgs += "RECORD&CH=" + cpDevice.drOriginChInfo["SourceCh"].ToString().Substring(3);
                }
                else if (NSD == "pro")
                {
                    NSArgs += "1";
                }
                else if (NSD == "res")
                {
                    NSArgs += "HD1080P";
                }
                else if (NSD == "old")
                {
                    NSArgs += "SXGA";
                }

                string createSxnURI = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}",
                                                    cpDevice.drOriginChInfo["SourceIp"].ToString(),
                                                    cpDevice.drOriginChInfo["SourcePort"].ToString(),
                                                    NSArgs);

                Debug.WriteLine(createSxnURI);

                cpDevice.DVObj.get_SetParameter(0, NSUsername, NSPassword, createSxnURI);
                HDLived = true;
                LDLived = false;
            }
            else
            {
                string strVRUpperGroup = "PC";
                string strProfileUpperGroup = "2";
                string strOldUpperGroup = "VGA";

                strCurretHDDeviceId = "0";

                ScaleToOrigin(cpDevice);
                IsScaled = false;
                if (NSD == "VR")
                {
                    NSArgs += strVRUpperGroup + "&CH=" + cpDevice.drOriginChInfo["SourceCh"].ToString().Substring(3);
                }
                else if (NSD == "pro")
                {
                    NSArgs += strProfileUpperGroup;
                }
                else if (NSD == "res")
                {
                    NSArgs += strOldUpperGroup;
                }
                else if (NSD == "old")
                {
                    NSArgs += strOldUpperGroup;
                }

                string createSxnURI = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}",
                                                    cpDevice.drOriginChInfo["SourceIp"].ToString(),
                                                    cpDevice.drOriginChInfo["SourcePort"].ToString(),
                                                    NSArgs);

                cpDevice.DVObj.get_SetParameter(0, NSUsername, NSPassword, createSxnURI);
                HDLived = false;
                LDLived = false;
            }
        }

        /// <summary>
        /// Always enlarges and asks for the high stream, unlike the toggle above. Arguments are
        /// built as in HighMedResAction; for example, a Profile device gets profile=1 and a plain
        /// device resolution=SXGA.
        /// </summary>
        private void HighResAction(ChannelVDPlay cpDevice)
        {
            string NSD = "";
            string NSUsername = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string NSPassword = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string NSArgs = "";

            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" ||
                cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                NSD = "VR";
                NSArgs += "video_source:";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    NSD = "pro";
                    NSArgs += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    NSD = "res";
                    NSArgs += "resolution=";
                }
                else
                {
                    NSD = "old";
                    NSArgs += "resolution=";
                }
            }
            IsScaled = true;
            ScaleAssignedChannel(cpDevice);
            strCurretHDDeviceId = cpDevice.strDeviceId;

            int iChannel = cpDevice.iChannel - 1;

            if (iChannel < 0) iChannel = 0;

            if (NSD == "VR")
            {
                NSArgs += "RECORD&CH=" + cpDevice.drOriginChInfo["SourceCh"].ToString().Substring(3);
            }
            else if (NSD == "pro")
            {
                NSArgs += "1";
            }
            else if (NSD == "res")
            {
                NSArgs += "HD1080P";
            }
            else if (NSD == "old")
            {
                NSArgs += "SXGA";
            }

            string createSxnURI = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}",
                                                cpDevice.drOriginChInfo["SourceIp"].ToString(),
                                                cpDevice.drOriginChInfo["SourcePort"].ToString(),
                                                NSArgs);

            cpDevice.DVObj.get_SetParameter(0, NSUsername, NSPassword, createSxnURI);
            HDLived = true;
            LDLived = false;
        }

        /// <summary>
        /// Asks for the medium stream: PC&amp;CH for recorders, profile=2, or VGA. The panel goes
        /// back into the grid only with isScaleToOrigin. HDLived and LDLived both turn false.
        /// </summary>
        private void MedResAction(ChannelVDPlay cpDevice, bool isScaleToOrigin)
        {
            string NSD = "";
            string NSUsername = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string NSPassword = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string NSArgs = "";

            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" ||
                cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                NSD = "VR";
                NSArgs += "video_source:";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    NSD = "pro";
                    NSArgs += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    NSD = "res";
                    NSArgs += "resolution=";
                }
                else
                {
                    NSD = "old";
                    NSArgs += "resolution=";
                }
            }

            if (isScaleToOrigin)
            {
                ScaleToOrigin(cpDevice);
                IsScaled = false;
            }

            strCurretHDDeviceId = "0";

            int iChannel = cpDevice.iChannel - 1;

            if (iChannel < 0) iChannel = 0;

            if (NSD == "VR")
            {
                NSArgs += "PC&CH=" + cpDevice.drOriginChInfo["SourceCh"].ToString().Substring(3);
            }
            else if (NSD == "pro")
            {
                NSArgs += "2";
            }
            else if (NSD == "res")
            {
                NSArgs += "VGA";
            }
            else if (NSD == "old")
            {
                NSArgs += "VGA";
            }

            string createSxnURI = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}",
                                                cpDevice.drOriginChInfo["SourceIp"].ToString(),
                                                cpDevice.drOriginChInfo["SourcePort"].ToString(),
                                                NSArgs);

            cpDevice.DVObj.get_SetParameter(0, NSUsername, NSPassword, createSxnURI);
            HDLived = false;
            LDLived = false;
        }

        /// <summary>
        /// Asks for the low stream (MOBILE&amp;CH for recorders, profile=3, or QVGA) and moves the
        /// panel onto the form like an enlarge. strCurretHDDeviceId stays "0" and only LDLived is
        /// set.
        /// </summary>
        private void LowResAction(ChannelVDPlay cpDevice)
        {
            string NSD = "";
            string NSUsername = cpDevice.drOriginChInfo["SourceUserId"].ToString();
            string NSPassword = cpDevice.drOriginChInfo["SourceUserPw"].ToString();
            string NSArgs = "";

            if (cpDevice.drOriginChInfo["is_NVR"].ToString() == "1" ||
                cpDevice.drOriginChInfo["is_DVR"].ToString() == "1")
            {
                NSD = "VR";
                NSArgs += "video_source:";
            }
            else
            {
                if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("Profile"))
                {
                    NSD = "pro";
                    NSArgs += "profile=";
                }
                else if (cpDevice.drOriginChInfo["device_args"].ToString().Contains("ResolutionIndependent"))
                {
                    NSD = "res";
                    NSArgs += "resolution=";
                }
                else
                {
                    NSD = "old";
                    NSArgs += "resolution=";
                }
            }
            IsScaled = true;
            ScaleAssignedChannel(cpDevice);
            strCurretHDDeviceId = "0";

            int iChannel = cpDevice.iChannel - 1;

            if (iChannel < 0) iChannel = 0;

            if (NSD == "VR")
            {
                NSArgs += "MOBILE&CH=" + cpDevice.drOriginChInfo["SourceCh"].ToString().Substring(3);
            }
            else if (NSD == "pro")
            {
                NSArgs += "3";
            }
            else if (NSD == "res")
            {
                NSArgs += "QVGA";
            }
            else if (NSD == "old")
            {
                NSArgs += "QVGA";
            }

            string createSxnURI = string.Format("http://{0}:{1}/OPTION:SET_PARAMETER&{2}",
                                                cpDevice.drOriginChInfo["SourceIp"].ToString(),
                                                cpDevice.drOriginChInfo["SourcePort"].ToString(),
                                                NSArgs);

            cpDevice.DVObj.get_SetParameter(0, NSUsername, NSPassword, createSxnURI);
            HDLived = false;
            LDLived = true;
        }

        /// <summary>
        /// Sends the hot-point live config (code 5) with the given machine type and channel to the
        /// device's decoder. IsHotPoint follows iHotPointOn == 1 even when the device is not in the
        /// grid.
        /// </summary>
        public void SetHotPoint(String deviceId, int iHotPointOn, int iMachineType, int iChannel)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            if (cvd != null)
            {
                cvd.DVObj.get_SetLiveConfig(0, 5, iHotPointOn, iMachineType, iChannel); //hotPoint
            }

            if (iHotPointOn == 1)
            {
                IsHotPoint = true;
            }
            else
            {
                IsHotPoint = false;
            }
        }

        /// <summary>
        /// Switches one decoder's audio on or off. An unknown id does nothing.
        /// </summary>
        public void SetAudio(String deviceId, Boolean isAudioOn)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            if (cvd != null)
            {
                if (isAudioOn)
                {
                    cvd.DVObj.get_AudioOn(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOn");
                }
                else
                {
                    cvd.DVObj.get_AudioOff(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOff");
                }
            }
        }

        /// <summary>
        /// Switches one decoder's audio out on or off. An unknown id does nothing.
        /// </summary>
        public void SetAudioOut(String deviceId, Boolean isAudioOutOn)
        {
            ChannelVDPlay cvd = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvdp)
                {
                    return cvdp.strDeviceId == deviceId;
                }
            );

            if (cvd != null)
            {
                if (isAudioOutOn)
                {
                    cvd.DVObj.get_AudioOutOn(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOutOn");
                }
                else
                {
                    cvd.DVObj.get_AudioOutOff(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOutOff");
                }
            }
        }

        /// <summary>
        /// Applies audio out on or off to every channel in the grid.
        /// </summary>
        public void SetAudioOut(bool isAudioOutOn)
        {
            foreach (ChannelVDPlay cvd in lstVDChannelPlay)
            {
                if (isAudioOutOn)
                {
                    cvd.DVObj.get_AudioOutOn(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOutOn");
                }
                else
                {
                    cvd.DVObj.get_AudioOutOff(0);
                    Debug.WriteLine(cvd.strDeviceName + " set AudioOutOff");
                }
            }
        }

        /// <summary>
        /// Returns false while any listed channel has neither reported live info nor passed 45
        /// seconds since its open time. A channel opened 10 seconds ago without info gives false;
        /// at 50 seconds it no longer blocks. Unlisted channels and an empty grid never block.
        /// </summary>
        public bool IsAllChannelAlive(List<string> listDeviceIds)
        {
            if (lstVDChannelPlay.Count > 0)
            {
                foreach (ChannelVDPlay cv in lstVDChannelPlay)
                {
                    if (!cv.bIsAlive && DateTime.Now.Subtract(cv.dtOpenTime).TotalSeconds < 45 && listDeviceIds.Contains(cv.strDeviceId))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds the first grid at load. The query for device ids depends on liveType, and the
        /// layout size comes from the user's layoutchannels value. The page slice, device rows and
        /// proxies follow; then the grid is built on the UI thread and every channel is played.
        /// </summary>
        private void DoPlayPreSettingDevice()
        {
            string deviceIds = "";
            arrVDChannelPlay = new string[0];

            string strSql = "";
            if (liveType == 0)
            {
                // liveType 0: the user's device_live row whose layout_id equals the user's own
                // layoutchannels value.
                strSql = string.Format("SELECT device_ids FROM device_live WHERE layout_id = (SELECT layoutchannels FROM privilege_controller_user WHERE user_controller_id = {0}) AND user_id = {0}", Convert.ToInt32(strUserId_));
            }
            else if (liveType == 1 || liveType == -1)
            {
                // liveType 1 or -1: one device, returned under the column name device_ids so the
                // code below reads it the same way.
                strSql = "SELECT device_id AS device_ids FROM privilege_device WHERE device_id = " + liveId;
            }
            else if (liveType == 2)
            {
                // liveType 2: the group's stored id list.
                strSql = "SELECT device_ids FROM device_group WHERE group_id = " + liveId;
            }

            DataSet ds = DA.GetInfoData(strSql);
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    DataRow drLive = dt.Rows[0];
                    // An empty id text leaves deviceIds empty, so no grid is built and nothing
                    // plays.
                    deviceIds = drLive["device_ids"].ToString().Trim();

                    if (deviceIds != "")
                    {
                        strSql = "SELECT layoutchannels FROM privilege_controller_user WHERE user_controller_id = " + Convert.ToInt32(strUserId_);
                        // Reads the user's layoutchannels. A user without a row makes Rows[0]
                        // throw.
                        int iLayout = int.Parse(DA.GetInfoData(strSql).Tables[0].Rows[0]["layoutchannels"].ToString());
                        string[] arrDeviceIds = deviceIds.Split(',');

                        // For liveType 0 with liveId 48 or 64, the ids are reordered through
                        // PermuteArray before the page is sliced.
                        if (liveType == 0 && (liveId == 48 || liveId == 64))
                            arrDeviceIds = PermuteArray(arrDeviceIds);

                        string tmpDeviceIds = "";
                        // Slice end: iLayout * livePage for liveType 0, 1 for liveType 1, every id
                        // for liveType 2, and iLayout otherwise. With iLayout 9, page 1 and ids
                        // "4,5", the slots become 4, 5 and seven "0"s.
                        int iLayoutId = iLayout;
                        if (liveType == 0)
                        {
                            iLayoutId = iLayout * livePage;
                        }
                        else if (liveType == 1)
                        {
                            iLayoutId = 1;
                        }
                        else if (liveType == 2)
                        {
                            iLayoutId = arrDeviceIds.Length;
                        }
                        int iTotal = 0;
                        // The start uses liveLayout from the arguments, not iLayout, so liveLayout
                        // 9 on page 2 starts at slot 9.
                        iTotal = liveLayout * (livePage - 1);
                        
                        for (int i = iTotal; i < iLayoutId; i++)
                        {
                            if (i < arrDeviceIds.Length)
                            {
                                tmpDeviceIds += arrDeviceIds[i] + ",";
                            }
                            else
                            {
                                tmpDeviceIds += "0,";
                            }
                        }
                        // Drops the last comma. The slice must hold at least one slot, or
                        // Substring gets a length of -1 and throws.
                        tmpDeviceIds = tmpDeviceIds.Substring(0, tmpDeviceIds.Length - 1);

                        arrVDChannelPlay = tmpDeviceIds.Split(',');
                        // Besides the device data, the PARENT subquery finds a recorder row on
                        // "/ch0" with the same SourceIp and either the same SourcePort or a
                        // direct-camera port from that port up to 16 above it. Its DeviceId comes
                        // back as parent_id for the proxy lookup below.
                        strSql = string.Format("SELECT *, PARENT.deviceId AS parent_id FROM privilege_device AS PD LEFT JOIN privilege_device_group AS PDG ON PD.device_group_id = PDG.device_group_id LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId LEFT JOIN privilege_device_camera_direct AS PDCD ON AVM.DeviceId = PDCD.DeviceId LEFT JOIN (SELECT DeviceId, SourceIp, SourcePort, is_NVR, is_DVR FROM avmediaserver AS AVM_PARENT LEFT JOIN privilege_device AS PD_PARENT ON AVM_PARENT.DeviceId = PD_PARENT.device_id LEFT JOIN privilege_device_group AS PDG_PARENT ON PD_PARENT.device_group_id = PDG_PARENT.device_group_id WHERE SourceCh='/ch0' AND (is_DVR=1 OR is_NVR=1)) AS PARENT ON AVM.SourceIp = PARENT.SourceIp AND (AVM.SourcePort = PARENT.SourcePort OR (PDCD.SourcePort >= PARENT.SourcePort AND PDCD.SourcePort <= PARENT.SourcePort+16)) WHERE PD.device_id IN ({0}) ", ToIdList(tmpDeviceIds));
                        strSql += "ORDER BY CASE PD.device_id ";
                        string[] arrIds = tmpDeviceIds.Split(',');
                        for (int i = 0; i < arrIds.Length; i++)
                        {
                            strSql += string.Format("WHEN {0} THEN {1} ", Convert.ToInt32(arrIds[i]), i);
                        }
                        strSql += "END";
                        DataTable dtPlayAreaDevices = DA.GetInfoData(strSql).Tables[0];

                        iTotalChs = arrVDChannelPlay.Length;
                        // Added without clearing. Load runs once, so the list holds this single
                        // table.
                        lstPlayAreaDevices.Add(dtPlayAreaDevices);
                        iChannels_ = arrVDChannelPlay.Length;

                        //---------------------------------Proxy Query Check Starts---------------------------------

                        List<Proxy> listProxy = new List<Proxy>();
                        listProxy.Clear();

                        // Every proxy stream row is read, joined to its server by key.
                        strSql = "SELECT proxy_server.DeviceID, Proxy_IP, Proxy_Port, Proxy_Account, Proxy_Password, Proxy_Suffix, Suffix_Source " +
                                 "FROM proxy_stream LEFT JOIN proxy_server ON ServerKey = proxy_server.Key";

                        DataSet dsProxy = DA.GetInfoData(strSql);

                        if (dsProxy.Tables.Count > 0)
                        {
                            DataTable dtProxy = dsProxy.Tables[0];

                            for (int i = 0; i < dtProxy.Rows.Count; i++)
                            {
                                DataRow drProxy = dtProxy.Rows[i];

                                listProxy.Add(new Proxy(drProxy["DeviceID"].ToString(), drProxy["Proxy_IP"].ToString(), drProxy["Proxy_Port"].ToString(), drProxy["Proxy_Account"].ToString(), drProxy["Proxy_Password"].ToString(), drProxy["Proxy_Suffix"].ToString(), drProxy["Suffix_Source"].ToString()));
                            }
                        }

                        // One entry per device row. A repeated device_id overwrites the earlier
                        // entry.
                        DictProxy = new Dictionary<string, Proxy>();
                        DictProxy.Clear();
                        foreach (DataRow dr in dtPlayAreaDevices.Rows)
                        {
                            if (dr["is_NVR"].ToString() == "1" || dr["is_DVR"].ToString() == "1")
                            {
                                // A recorder channel takes the proxy of its parent whose Source
                                // carries the channel in element 4 after splitting on '/'. An rtsp
                                // URL puts host and port at element 2, so an element 4 of "ch3"
                                // yields "3" and matches SourceCh "/ch3". A Source with fewer
                                // elements throws inside Find.
                                DictProxy[dr["device_id"].ToString()] = listProxy.Find(delegate (Proxy pxy) { return pxy.Id == dr["parent_id"].ToString() && pxy.Source.Split('/')[4].Replace("ch", "") == dr["SourceCh"].ToString().Substring(3); });
                            }
                            else
                            {
                                // Other devices take their own proxy stream whose Suffix contains
                                // "pc".
                                DictProxy[dr["device_id"].ToString()] = listProxy.Find(delegate (Proxy pxy) { return pxy.Id == dr["device_id"].ToString() && pxy.Suffix.Contains("pc"); });
                            }
                        }

                        //---------------------------------Proxy Query Check Ends---------------------------------
                    }
                }
            }

            // This runs from Load on the UI thread, so UIThreadWork builds the grid inline and the
            // list is filled before DoPlayListCh queues the playback.
            if (deviceIds != "")
            {
                // Created anew only when ids were found. With no ids the list stays empty.
                lstVDChannelPlay = new List<ChannelVDPlay>();

                UIThreadWork(this, delegate () {
                    DoSetLayoutByPreSetting();
                });
                DoPlayListCh(lstVDChannelPlay);
            }
        }

        /// <summary>
        /// Rewrites each id as an integer, so "3, 7" gives "3,7" because Convert.ToInt32 accepts
        /// surrounding spaces. An empty or non-numeric id throws FormatException, so only integers
        /// reach the SQL.
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", Array.ConvertAll(ids.Split(','), id => Convert.ToInt32(id).ToString()));
        }

        /// <summary>
        /// Deals ids in blocks of four into four columns, then joins the columns. Even-numbered
        /// blocks move col down, except the block starting at liveId / 2, which moves it up; odd
        /// blocks move it up. For liveId 48 and 48 ids the blocks go to columns
        /// 0,1,0,1,0,1,2,3,2,3,2,3, so the result is blocks 0,2,4,1,3,5,6,8,10,7,9,11.
        /// </summary>
        private string[] PermuteArray(string[] arrOri)
        {
            List<string>[] tmpArr = new List<string>[4];

            for (int i = 0; i < tmpArr.Length; i++)
            {
                tmpArr[i] = new List<string>();
            }

            // col starts at 1, so the first block, moving down, lands in column 0.
            int col = 1;
            for (int i = 0; i < arrOri.Length; i++)
            {
                if (i % 4 == 0)
                {
                    if ((i / 4) % 2 == 0)
                    {
                        if (i == (liveId / 2))
                            col++;
                        else
                            col--;
                    }
                    else
                        col++;
                }
                tmpArr[col].Add(arrOri[i]);
            }

            List<string> lstStr = new List<string>();

            for (int i = 0; i < tmpArr.Length; i++)
            {
                lstStr.AddRange(tmpArr[i]);
            }

            return lstStr.ToArray();
        }

        /// <summary>
        /// Plays each entry in order on a single pool thread. The list itself is the work item's
        /// state and its Count is read on every pass, so entries added before the loop ends are
        /// played too.
        /// </summary>
        private void DoPlayListCh(List<ChannelVDPlay> lstTragetCh)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                List<ChannelVDPlay> lstCh = (List<ChannelVDPlay>)state;
                for (int i = 0; i < lstCh.Count; i++)
                {
                    ChannelVDPlay cvdp = lstCh[i];
                    DoPlayTargetVD(cvdp);
                }
            }, lstTragetCh);
        }

        /// <summary>
        /// Plays only the last entry, on a pool thread. The title refresh runs at once on the
        /// calling thread, without waiting for the play.
        /// </summary>
        private void DoPlayCh(List<ChannelVDPlay> lstTragetCh)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                List<ChannelVDPlay> lstCh = (List<ChannelVDPlay>)state;
                ChannelVDPlay cvdp = lstCh[lstCh.Count - 1];
                DoPlayTargetVD(cvdp);
            }, lstTragetCh);

            ResetMappingChId(lstTragetCh);
        }

        /// <summary>
        /// Replays, on one pool thread, every entry that has not reported live info. Titles are
        /// refreshed on the calling thread.
        /// </summary>
        private void DoPlayDeadCh(List<ChannelVDPlay> lstTragetCh)
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                List<ChannelVDPlay> lstCh = (List<ChannelVDPlay>)state;
                for (int i = 0; i < lstCh.Count; i++)
                {
                    ChannelVDPlay cvdp = lstCh[i];
                    if (!cvdp.bIsAlive)
                    {
                        DoPlayTargetVD(cvdp);
                    }
                }
            }, lstTragetCh);

            ResetMappingChId(lstTragetCh);
        }

        /// <summary>
        /// From another thread the code is posted with BeginInvoke and the caller carries on before
        /// it runs. On the control's own thread it runs inline.
        /// </summary>
        private void UIThreadWork(Control ctl, MethodInvoker code)
        {
            if (ctl.InvokeRequired)
                ctl.BeginInvoke(code);
            else
                code.Invoke();
        }

        /// <summary>
        /// Reads mapping_ch_id for each channel and rewrites its title at its index. Unlike the
        /// builders it always adds the prefix, so a mapping of -1 shows "CH: -1, ". A device with
        /// no avmediaserver row makes Rows[0] throw.
        /// </summary>
        private void ResetMappingChId(List<ChannelVDPlay> lstTragetCh)
        {
            for (int i = 0; i < lstTragetCh.Count; i++)
            {
                ChannelVDPlay cvdp = lstTragetCh[i];

                string sql = "SELECT mapping_ch_id FROM avmediaserver WHERE DeviceId = " + Convert.ToInt32(cvdp.strDeviceId);

                DataRow dr = DA.GetInfoData(sql).Tables[0].Rows[0];

                string strChId = String.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());

                cvdp.DVObj.get_SetChannelTitle(cvdp.index, string.Format("{0}{1}", strChId, cvdp.strDeviceName));
            }
        }

        /// <summary>
        /// Builds the load-time grid: a 1 by 1 tlpLive holding one sub-table sized from the device
        /// rows and liveLayout, with a panel per non-zero slot and a decoder per real device. Every
        /// record gets bNeedPlay true and bIsAlive false, ready for DoPlayListCh.
        /// </summary>
        private void DoSetLayoutByPreSetting()
        {
            lock (syncRoot)
            {
                this.SuspendLayout();
                // The old tlpLive leaves the form before the new one is built. The form stays
                // empty until the new one is added at the end.
                this.Controls.Remove(tlpLive);
                tlpLive = new TableLayoutPanel();
                tlpLive.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                tlpLive.Dock = DockStyle.Fill;
                tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
                tlpLive.Margin = new Padding(0);

                int iMainColumnCount = 1;
                int iMainRowCount = 1;

                tlpLive.ColumnCount = iMainColumnCount;
                for (int i = 0; i < iMainColumnCount; i++) tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iMainColumnCount));
                tlpLive.RowCount = iMainRowCount;
                for (int i = 0; i < iMainRowCount; i++) tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iMainRowCount));

                int iIndex = 0;
                for (int i = 0; i < iMainRowCount; i++)
                {
                    for (int j = 0; j < iMainColumnCount; j++)
                    {
                        TableLayoutPanel tlpSubLive = new TableLayoutPanel();
                        tlpSubLive.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                        tlpSubLive.Dock = DockStyle.Fill;
                        tlpSubLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                        tlpSubLive.Margin = new Padding(0);
                        tlpSubLive.MouseUp += TlpSubLive_MouseUp;

                        int iColumnCount = 1;
                        int iRowCount = 1;

                        DataTable dt = lstPlayAreaDevices[iIndex];

                        // The shape comes from the row count first: 7 rows give 3 by 3 and 10 give
                        // 4 by 3. Zero rows, or more than 16, keep 1 by 1.
                        int iChs = dt.Rows.Count;

                        if (iChs > 12 && iChs <= 16)
                        {
                            iColumnCount = 4;
                            iRowCount = 4;
                        }
                        else if (iChs > 9 && iChs <= 12)
                        {
                            iColumnCount = 4;
                            iRowCount = 3;
                        }
                        else if (iChs > 6 && iChs <= 9)
                        {
                            iColumnCount = 3;
                            iRowCount = 3;
                        }
                        else if (iChs > 4 && iChs <= 6)
                        {
                            iColumnCount = 3;
                            iRowCount = 2;
                        }
                        else if (iChs > 1 && iChs <= 4)
                        {
                            iColumnCount = 2;
                            iRowCount = 2;
                        }
                        else if (iChs == 1)
                        {
                            iColumnCount = 1;
                            iRowCount = 1;
                        }

                        // For liveType 0 and 2, liveLayout overrides that shape, and 13 and 8 use
                        // a 4 by 4 grid filled by SetCustomLayout. Layout 256 uses
                        // floor(sqrt(rows)) columns and enough rows to hold them all: 10 rows give
                        // 3 columns and ceil(10 / 3) = 4 rows.
                        if (liveType == 0 || liveType == 2)
                        {
                            if (liveLayout == 4)
                            {
                                iColumnCount = 2;
                                iRowCount = 2;
                            }
                            else if (liveLayout == 6)
                            {
                                iColumnCount = 3;
                                iRowCount = 2;
                            }
                            else if (liveLayout == 9)
                            {
                                iColumnCount = 3;
                                iRowCount = 3;
                            }
                            else if (liveLayout == 12)
                            {
                                iColumnCount = 4;
                                iRowCount = 3;
                            }
                            else if (liveLayout == 16 || liveLayout == 13 || liveLayout == 8)
                            {
                                iColumnCount = 4;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 20)
                            {
                                iColumnCount = 5;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 24)
                            {
                                iColumnCount = 6;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 25)
                            {
                                iColumnCount = 5;
                                iRowCount = 5;
                            }
                            else if (liveLayout == 32)
                            {
                                iColumnCount = 8;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 36)
                            {
                                iColumnCount = 6;
                                iRowCount = 6;
                            }
                            else if (liveLayout == 48)
                            {
                                iColumnCount = 8;
                                iRowCount = 6;
                            }
                            else if (liveLayout == 64)
                            {
                                iColumnCount = 8;
                                iRowCount = 8;
                            }
                            else if (liveLayout == 256)
                            {
                                iColumnCount = (int)Math.Sqrt(iChs);
                                iRowCount = (int)Math.Ceiling((float)iChs / (float)iColumnCount);
                            }
                        }

                        // Each column and row gets an equal percentage, such as 25% each in a 4 by
                        // 4 grid.
                        tlpSubLive.ColumnCount = iColumnCount;
                        for (int m = 0; m < iColumnCount; m++) tlpSubLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iColumnCount));
                        tlpSubLive.RowCount = iRowCount;
                        for (int n = 0; n < iRowCount; n++) tlpSubLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iRowCount));

                        tlpLive.Controls.Add(tlpSubLive, j, i);

                        // The spanning layouts start at slot 0 here, with no page offset.
                        if (liveLayout == 13 || liveLayout == 8)
                            SetCustomLayout(dt, tlpSubLive, j, i, 0);
                        else
                        {
                            // iSlot walks every slot of arrVDChannelPlay. iRow walks the rows of dt
                            // and advances only after a device is placed, so it always points at
                            // the row of the next non-zero slot.
                            int iSlot = 0;
                            int iRow = 0;
                            for (int y = 0; y < tlpSubLive.RowCount; y++)
                            {
                                for (int x = 0; x < tlpSubLive.ColumnCount; x++)
                                {
                                    if (iSlot < arrVDChannelPlay.Length)
                                    {
                                        // Slots holding "0" get no panel, so their cell shows only
                                        // the sub-table background.
                                        if (arrVDChannelPlay[iSlot] != "0")
                                        {
                                            try
                                            {
                                                DataRow drOriginCh = dt.Rows[iRow];
                                                // Panels are named "y_x", the key that
                                                // MoveChannelsByDeviceIds and ReDoSetLayout use with
                                                // RemoveByKey.
                                                CustomPanel pVD = new CustomPanel();
                                                pVD.Name = y + "_" + x;
                                                pVD.Dock = DockStyle.Fill;
                                                pVD.Margin = new Padding(0);
                                                pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                                                tlpSubLive.Controls.Add(pVD, x, y);

                                                // A row whose device_id is "0" keeps an empty panel.
                                                if (drOriginCh["device_id"].ToString() != "0")
                                                {
                                                    // BeginInit and EndInit bracket the ActiveX host
                                                    // setup. The decoder is named with the device id,
                                                    // which every event handler uses to find its record.
                                                    AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                                                    ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                                                    vdobj.Margin = new Padding(0);
                                                    vdobj.Dock = DockStyle.Fill;
                                                    vdobj.Name = drOriginCh["DeviceId"].ToString();
                                                    pVD.Controls.Add(vdobj);
                                                    ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                                                    ChannelVDPlay cvdp = new ChannelVDPlay();
                                                    cvdp.bIsAlive = false;
                                                    cvdp.pVD = pVD;
                                                    cvdp.drOriginChInfo = drOriginCh;
                                                    cvdp.strDeviceBackupId = "0";
                                                    cvdp.tlpSub = tlpSubLive;
                                                    cvdp.iRootTableX = j;
                                                    cvdp.iRootTableY = i;
                                                    cvdp.iTableX = x;
                                                    cvdp.iTableY = y;
                                                    // iChannel holds the recorder channel number, or 0
                                                    // for a plain camera. The resolution actions and
                                                    // RenameChannelByDeviceId derive their index from
                                                    // it.
                                                    cvdp.iChannel = GetDevicChNum(drOriginCh);
                                                    cvdp.strDeviceId = drOriginCh["DeviceId"].ToString();

                                                    string strChId = "";

                                                    if (drOriginCh["mapping_ch_id"].ToString() != "-1")
                                                        strChId = String.Format("CH: {0}, ", drOriginCh["mapping_ch_id"].ToString());

                                                    cvdp.strDeviceName = string.Format("Name: {0}",
                                                        drOriginCh["device_name"].ToString());

                                                    if (drOriginCh["device_args"] != DBNull.Value)
                                                        cvdp.strStreamSource = drOriginCh["device_args"].ToString();

                                                    cvdp.bNeedPlay = true;
                                                    cvdp.bIsPlayBackup = false;
                                                    cvdp.DVObj = vdobj;

                                                    lstVDChannelPlay.Add(cvdp);

                                                    iRow++;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failing cell is logged and skipped, and iRow is
                                                // not advanced for it.
                                                Debug.WriteLine("EXCPETION IN LiveLayout init: " + ex.Message);
                                                Debug.WriteLine("EXCPETION IN LiveLayout init: " + ex.Source);
                                                Debug.WriteLine("EXCPETION IN LiveLayout init: " + ex.StackTrace);
                                            }
                                        }
                                    }
                                    // iSlot advances for every cell, empty or not.
                                    iSlot++;
                                }
                            }

                            iIndex++;
                        }
                    }
                }

                // The new grid is added whole, and a single layout pass runs at
                // ResumeLayout(true).
                this.Controls.Add(tlpLive);
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Any button released on the grid area itself clears the context device and reports it
        /// with an empty id.
        /// </summary>
        private void TlpSubLive_MouseUp(object sender, MouseEventArgs e)
        {
            ContextDeviceId = "";
            messageService?.SendMessage(string.Format("OnRMouseButtonUp={0},{1}", ContextDeviceId, livePage));
        }

        /// <summary>
        /// Fills the spanning layouts in a fixed order on a 4 by 4 grid. Layout 13: a 2 by 2 cell
        /// at column 1, row 1, then row 0, then columns 0 and 3 of rows 1 and 2, then row 3, 13
        /// slots in all. Layout 8: a 3 by 3 cell at the top left, column 3 of rows 0 to 2, then row
        /// 3, 8 slots. offset starts both indexes part-way for later pages.
        /// </summary>
        private void SetCustomLayout(DataTable dt, TableLayoutPanel tlpSubLive, int j, int i, int offset)
        {
            int iSubIndex = 0;

            iSubIndex += offset; //offset

            int iDevIndex = 0;

            iDevIndex += offset;

            if (liveLayout == 13)
            {
                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 2, 1, 1, i, j);
                iSubIndex++;

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 0, i, j);
                    iSubIndex++;
                }

                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 0, 1, i, j);
                iSubIndex++;

                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 0, 2, i, j);
                iSubIndex++;

                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, 1, i, j);
                iSubIndex++;

                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, 2, i, j);
                iSubIndex++;

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 3, i, j);
                    iSubIndex++;
                }
            }
            else if (liveLayout == 8)
            {
                iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 3, 0, 0, i, j);
                iSubIndex++;

                for (int k = 0; k < 3; k++)
                {
                    iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, k, i, j);
                    iSubIndex++;
                }

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = SetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 3, i, j);
                    iSubIndex++;
                }
            }
        }

        /// <summary>
        /// Places slot iSubIndex at column n, row m with the given span and returns the next device
        /// row index. A device already in lstVDChannelPlay keeps its panel and decoder and only
        /// changes cell; a new device gets both. A failure, such as a row index past the table, is
        /// logged and the index is returned unchanged.
        /// </summary>
        private int SetLayoutCell(DataTable dt, int iSubIndex, int iDevIndex, TableLayoutPanel tlpSubLive, int span, int n, int m, int j, int i)
        {
            if (iSubIndex < arrVDChannelPlay.Length)
            {
                try
                {
                    // dr is read before the slot is checked, so even a "0" slot needs a row at
                    // iDevIndex.
                    DataRow dr = dt.Rows[iDevIndex];

                    int iIndex = lstVDChannelPlay.FindIndex(
                        delegate (ChannelVDPlay cv)
                        {
                            return cv.strDeviceId == dr["device_id"].ToString();
                        }
                    );

                    CustomPanel pVD;
                    if (iIndex >= 0)
                    {
                        pVD = lstVDChannelPlay[iIndex].pVD;
                    }
                    else
                    {
                        pVD = new CustomPanel();
                        pVD.Dock = DockStyle.Fill;
                        pVD.Margin = new Padding(0);
                        pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                    }

                    // The name follows y_x, with row m and column n.
                    pVD.Name = m + "_" + n;
                    tlpSubLive.Controls.Add(pVD, n, m);
                    tlpSubLive.SetRowSpan(pVD, span);
                    tlpSubLive.SetColumnSpan(pVD, span);

                    // Only a non-zero slot with a real device gets a decoder and uses up a row, so
                    // "0" slots do not consume rows.
                    if (arrVDChannelPlay[iSubIndex] != "0" && dr["device_id"].ToString() != "0")
                    {
                        if (iIndex >= 0)
                        {
                            lstVDChannelPlay[iIndex].tlpSub = tlpSubLive;
                            lstVDChannelPlay[iIndex].iTableX = n;
                            lstVDChannelPlay[iIndex].iTableY = m;
                            lstVDChannelPlay[iIndex].DVObj.Visible = true;
                        }
                        else
                        {
                            AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                            ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                            vdobj.Margin = new Padding(0);
                            vdobj.Dock = DockStyle.Fill;
                            vdobj.Name = dr["DeviceId"].ToString();
                            pVD.Controls.Add(vdobj);
                            ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                            ChannelVDPlay cvdp = new ChannelVDPlay();
                            cvdp.bIsAlive = false;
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

                            string strChId = "";

                            if (dr["mapping_ch_id"].ToString() != "-1")
                                strChId = String.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());

                            cvdp.strDeviceName = string.Format("Name: {0}",
                                dr["device_name"].ToString());

                            if (dr["device_args"] != DBNull.Value)
                                cvdp.strStreamSource = dr["device_args"].ToString();

                            cvdp.bNeedPlay = true;
                            cvdp.bIsPlayBackup = false;
                            cvdp.DVObj = vdobj;

                            lstVDChannelPlay.Add(cvdp);
                        }

                        iDevIndex++;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("EXCPETION IN SetLayoutCell init/reset: " + ex.Message);
                    Debug.WriteLine("EXCPETION IN SetLayoutCell init/reset: " + ex.Source);
                    Debug.WriteLine("EXCPETION IN SetLayoutCell init/reset: " + ex.StackTrace);
                }
            }

            return iDevIndex;
        }

        /// <summary>
        /// Adds the one device opened by OpenChannelByDeviceId into cell dropX, dropY without
        /// rebuilding the grid. Slots are scanned in row-major order, and every non-zero slot
        /// before the match moves iRow on, so the match reads its own row; slots 5, 0, 9 with
        /// device 9 give iRow 1.
        /// </summary>
        private void ReDoSetLayout(String deviceId, int offset, int dropX, int dropY)
        {
            lock (syncRoot)
            {
                this.SuspendLayout();
                // Only table 0 is read, the one SwitchLayout or OpenChannelByDeviceId stored last.
                DataTable dt = lstPlayAreaDevices[0];
                if (liveLayout == 13 || liveLayout == 8)
                    ReSetCustomLayout(dt, tlpLive.Controls[0] as TableLayoutPanel, 0, 0, deviceId, offset, dropX, dropY);
                else
                {
                    int iSlot = 0;
                    iSlot += offset;
                    int iRow = 0;
                    iRow += offset;

                    for (int y = 0; y < (tlpLive.Controls[0] as TableLayoutPanel).RowCount; y++)
                    {
                        for (int x = 0; x < (tlpLive.Controls[0] as TableLayoutPanel).ColumnCount; x++)
                        {
                            if (iSlot < arrVDChannelPlay.Length)
                            {
                                if (arrVDChannelPlay[iSlot] == deviceId)
                                {
                                    try
                                    {
                                        DataRow drOriginCh = dt.Rows[iRow];
                                        // The control already at the drop cell is reused, or a new
                                        // panel is made. It is renamed to the drop cell's key,
                                        // taken out by that key and added again at the cell.
                                        CustomPanel pVD = (CustomPanel)(tlpLive.Controls[0] as TableLayoutPanel).GetControlFromPosition(dropX, dropY);
                                        if (pVD == null)
                                        {
                                            pVD = new CustomPanel();
                                        }
                                        pVD.Name = dropY + "_" + dropX;
                                        pVD.Dock = DockStyle.Fill;
                                        pVD.Margin = new Padding(0);
                                        pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                                        (tlpLive.Controls[0] as TableLayoutPanel).Controls.RemoveByKey(dropY + "_" + dropX);

                                        (tlpLive.Controls[0] as TableLayoutPanel).Controls.Add(pVD, dropX, dropY);

                                        // Only a row whose device_id equals the opened id gets a
                                        // decoder, and the panel's old contents are cleared first.
                                        if (drOriginCh["device_id"].ToString() == deviceId)
                                        {
                                            AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                                            ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                                            vdobj.Margin = new Padding(0);
                                            vdobj.Dock = DockStyle.Fill;
                                            vdobj.Name = drOriginCh["DeviceId"].ToString();

                                            pVD.Controls.Clear();
                                            pVD.Controls.Add(vdobj);
                                            ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                                            ChannelVDPlay cvd = new ChannelVDPlay();
                                            cvd.bIsAlive = false;
                                            cvd.pVD = pVD;
                                            cvd.drOriginChInfo = drOriginCh;
                                            cvd.strDeviceBackupId = "0";
                                            // The record points at the inner grid with root
                                            // position 0, 0, because the outer grid is 1 by 1.
                                            cvd.tlpSub = tlpLive.Controls[0] as TableLayoutPanel;
                                            cvd.iRootTableX = 0;
                                            cvd.iRootTableY = 0;
                                            cvd.iTableX = dropX;
                                            cvd.iTableY = dropY;
                                            cvd.iChannel = GetDevicChNum(drOriginCh);
                                            cvd.strDeviceId = drOriginCh["DeviceId"].ToString();

                                            string strChId = "";

                                            if (drOriginCh["mapping_ch_id"].ToString() != "-1")
                                                strChId = String.Format("CH: {0}, ", drOriginCh["mapping_ch_id"].ToString());

                                            cvd.strDeviceName = string.Format("Name: {0}",
                                                drOriginCh["device_name"].ToString());

                                            if (drOriginCh["device_args"] != DBNull.Value)
                                                cvd.strStreamSource = drOriginCh["device_args"].ToString();

                                            cvd.bNeedPlay = true;
                                            cvd.bIsPlayBackup = false;
                                            cvd.DVObj = vdobj;

                                            lstVDChannelPlay.Add(cvd);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Debug.WriteLine("EXCPETION IN LiveLayout open channel: " + ex.Message);
                                        Debug.WriteLine("EXCPETION IN LiveLayout open channel: " + ex.Source);
                                        Debug.WriteLine("EXCPETION IN LiveLayout open channel: " + ex.StackTrace);
                                    }
                                }
                                else if (arrVDChannelPlay[iSlot] != "0")
                                {
                                    // Non-zero slots that are not the opened device only move the
                                    // row index on.
                                    iRow++;
                                }
                            }
                            iSlot++;
                        }
                    }
                }

                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Walks the same cell order as SetCustomLayout but fills only the slot whose id matches.
        /// It places that slot at dropX, dropY with the span of its position, so in layout 13 the
        /// first slot gets a span of 2.
        /// </summary>
        private void ReSetCustomLayout(DataTable dt, TableLayoutPanel tlpSubLive, int j, int i, string deviceId, int offset, int dropX, int dropY)
        {
            int iSubIndex = 0;
            iSubIndex += offset; //offset

            int iDevIndex = 0;
            iDevIndex += offset;

            if (liveLayout == 13)
            {
                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 2, 1, 1, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 0, i, j, deviceId, dropX, dropY);
                    iSubIndex++;
                }

                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 0, 1, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 0, 2, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, 1, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, 2, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 3, i, j, deviceId, dropX, dropY);
                    iSubIndex++;
                }
            }
            else if (liveLayout == 8)
            {
                iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 3, 0, 0, i, j, deviceId, dropX, dropY);
                iSubIndex++;

                for (int k = 0; k < 3; k++)
                {
                    iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, 3, k, i, j, deviceId, dropX, dropY);
                    iSubIndex++;
                }

                for (int k = 0; k < 4; k++)
                {
                    iDevIndex = ReSetLayoutCell(dt, iSubIndex, iDevIndex, tlpSubLive, 1, k, 3, i, j, deviceId, dropX, dropY);
                    iSubIndex++;
                }
            }
        }

        /// <summary>
        /// Counts rows like ReDoSetLayout: the matching slot reads its row and gets a fresh
        /// decoder, other non-zero slots only advance the row index, and "0" slots leave it alone.
        /// A failure is logged and the index is returned unchanged.
        /// </summary>
        private int ReSetLayoutCell(DataTable dt, int iSubIndex, int iDevIndex, TableLayoutPanel tlpSubLive, int span, int n, int m, int j, int i, string deviceId, int dropX, int dropY)
        {
            if (iSubIndex < arrVDChannelPlay.Length)
            {
                if (arrVDChannelPlay[iSubIndex] == deviceId)
                {
                    try
                    {
                        DataRow dr = dt.Rows[iDevIndex];

                        // The control at the drop cell is reused, or a new panel is made. It is
                        // then renamed, re-seated by key and given the span.
                        CustomPanel pVD = (CustomPanel)tlpSubLive.GetControlFromPosition(dropX, dropY);
                        if (pVD == null)
                        {
                            pVD = new CustomPanel();
                        }
                        pVD.Name = dropY + "_" + dropX;
                        pVD.Dock = DockStyle.Fill;
                        pVD.Margin = new Padding(0);
                        pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");

                        tlpSubLive.Controls.RemoveByKey(dropY + "_" + dropX);
                        tlpSubLive.Controls.Add(pVD, dropX, dropY);

                        tlpSubLive.SetRowSpan(pVD, span);
                        tlpSubLive.SetColumnSpan(pVD, span);

                        if (dr["device_id"].ToString() == deviceId)
                        {
                            AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                            ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                            vdobj.Margin = new Padding(0);
                            vdobj.Dock = DockStyle.Fill;
                            vdobj.Name = dr["DeviceId"].ToString();

                            pVD.Controls.Clear();
                            pVD.Controls.Add(vdobj);
                            ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                            ChannelVDPlay cvd = new ChannelVDPlay();
                            cvd.bIsAlive = false;
                            cvd.pVD = pVD;
                            cvd.drOriginChInfo = dr;
                            cvd.strDeviceBackupId = "0";
                            cvd.tlpSub = tlpSubLive;
                            cvd.iRootTableX = j;
                            cvd.iRootTableY = i;
                            cvd.iTableX = dropX;
                            cvd.iTableY = dropY;
                            cvd.iChannel = GetDevicChNum(dr);
                            cvd.strDeviceId = dr["DeviceId"].ToString();

                            string strChId = "";

                            if (dr["mapping_ch_id"].ToString() != "-1")
                                strChId = String.Format("CH: {0}, ", dr["mapping_ch_id"].ToString());

                            cvd.strDeviceName = string.Format("Name: {0}",
                                dr["device_name"].ToString());

                            if (dr["device_args"] != DBNull.Value)
                                cvd.strStreamSource = dr["device_args"].ToString();

                            cvd.bNeedPlay = true;
                            cvd.bIsPlayBackup = false;
                            cvd.DVObj = vdobj;

                            lstVDChannelPlay.Add(cvd);

                            iDevIndex++;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCPETION IN SetLayoutCell open channel: " + ex.Message);
                        Debug.WriteLine("EXCPETION IN SetLayoutCell open channel: " + ex.Source);
                        Debug.WriteLine("EXCPETION IN SetLayoutCell open channel: " + ex.StackTrace);
                    }
                }
                else if (arrVDChannelPlay[iSubIndex] != "0")
                {
                    iDevIndex++;
                }
            }

            return iDevIndex;
        }

        /// <summary>
        /// Rebuilds the grid for the current layout and page, keeping the panels and decoders of
        /// channels already in lstVDChannelPlay. The shape rules match DoSetLayoutByPreSetting,
        /// with liveLayout 1 added as 1 by 1. Slot and row indexes start at liveLayout * (livePage
        /// - 1), which is 9 for layout 9 on page 2.
        /// </summary>
        private void ResetLayout()
        {
            lock (syncRoot)
            {
                this.SuspendLayout();
                this.Controls.Remove(tlpLive);
                tlpLive = new TableLayoutPanel();
                tlpLive.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                tlpLive.Dock = DockStyle.Fill;
                tlpLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.None;
                tlpLive.Margin = new Padding(0);

                int iMainColumnCount = 1;
                int iMainRowCount = 1;

                tlpLive.ColumnCount = iMainColumnCount;
                for (int i = 0; i < iMainColumnCount; i++) tlpLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iMainColumnCount));
                tlpLive.RowCount = iMainRowCount;
                for (int i = 0; i < iMainRowCount; i++) tlpLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iMainRowCount));

                int iTotal = 0;
                iTotal = liveLayout * (livePage - 1);

                int iIndex = 0;
                for (int i = 0; i < iMainRowCount; i++)
                {
                    for (int j = 0; j < iMainColumnCount; j++)
                    {
                        TableLayoutPanel tlpSubLive = new TableLayoutPanel();
                        tlpSubLive.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                        tlpSubLive.Dock = DockStyle.Fill;
                        tlpSubLive.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
                        tlpSubLive.Margin = new Padding(0);
                        tlpSubLive.MouseUp += TlpSubLive_MouseUp;

                        int iColumnCount = 1;
                        int iRowCount = 1;

                        DataTable dt = lstPlayAreaDevices[iIndex];

                        int iChs = dt.Rows.Count;

                        if (iChs > 12 && iChs <= 16)
                        {
                            iColumnCount = 4;
                            iRowCount = 4;
                        }
                        else if (iChs > 9 && iChs <= 12)
                        {
                            iColumnCount = 4;
                            iRowCount = 3;
                        }
                        else if (iChs > 6 && iChs <= 9)
                        {
                            iColumnCount = 3;
                            iRowCount = 3;
                        }
                        else if (iChs > 4 && iChs <= 6)
                        {
                            iColumnCount = 3;
                            iRowCount = 2;
                        }
                        else if (iChs > 1 && iChs <= 4)
                        {
                            iColumnCount = 2;
                            iRowCount = 2;
                        }
                        else if (iChs == 1)
                        {
                            iColumnCount = 1;
                            iRowCount = 1;
                        }

                        if (liveType == 0 || liveType == 2)
                        {
                            if (liveLayout == 1)
                            {
                                iColumnCount = 1;
                                iRowCount = 1;
                            }
                            else if (liveLayout == 4)
                            {
                                iColumnCount = 2;
                                iRowCount = 2;
                            }
                            else if (liveLayout == 6)
                            {
                                iColumnCount = 3;
                                iRowCount = 2;
                            }
                            else if (liveLayout == 9)
                            {
                                iColumnCount = 3;
                                iRowCount = 3;
                            }
                            else if (liveLayout == 12)
                            {
                                iColumnCount = 4;
                                iRowCount = 3;
                            }
                            else if (liveLayout == 16 || liveLayout == 13 || liveLayout == 8)
                            {
                                iColumnCount = 4;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 20)
                            {
                                iColumnCount = 5;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 24)
                            {
                                iColumnCount = 6;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 25)
                            {
                                iColumnCount = 5;
                                iRowCount = 5;
                            }
                            else if (liveLayout == 32)
                            {
                                iColumnCount = 8;
                                iRowCount = 4;
                            }
                            else if (liveLayout == 36)
                            {
                                iColumnCount = 6;
                                iRowCount = 6;
                            }
                            else if (liveLayout == 48)
                            {
                                iColumnCount = 8;
                                iRowCount = 6;
                            }
                            else if (liveLayout == 64)
                            {
                                iColumnCount = 8;
                                iRowCount = 8;
                            }
                            else if (liveLayout == 256)
                            {
                                iColumnCount = (int)Math.Sqrt(iChs);
                                iRowCount = (int)Math.Ceiling((float)iChs / (float)iColumnCount);
                            }
                        }

                        tlpSubLive.ColumnCount = iColumnCount;
                        for (int m = 0; m < iColumnCount; m++) tlpSubLive.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / iColumnCount));
                        tlpSubLive.RowCount = iRowCount;
                        for (int n = 0; n < iRowCount; n++) tlpSubLive.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / iRowCount));

                        tlpLive.Controls.Add(tlpSubLive, j, i);

                        if (liveLayout == 13 || liveLayout == 8)
                            SetCustomLayout(dt, tlpSubLive, j, i, iTotal);
                        else
                        {
                            int k = 0;
                            k += iTotal;
                            int l = 0;
                            l += iTotal;
                            for (int y = 0; y < tlpSubLive.RowCount; y++)
                            {
                                for (int x = 0; x < tlpSubLive.ColumnCount; x++)
                                {
                                    // k walks the slots of the whole id list from the page offset.
                                    // Cells past the end of the list stay empty.
                                    if (k < arrVDChannelPlay.Length)
                                    {
                                        if (arrVDChannelPlay[k] != "0")
                                        {
                                            try
                                            {
                                                DataRow drOriginCh = dt.Rows[l];

                                                // A device already in the list keeps its panel, with
                                                // the selection border cleared, and only moves to
                                                // the new cell. Other devices get a new panel and
                                                // decoder.
                                                int iChannelIndex = this.lstVDChannelPlay.FindIndex(
                                                    delegate (ChannelVDPlay cv)
                                                    {
                                                        return cv.strDeviceId == drOriginCh["device_id"].ToString();
                                                    }
                                                );

                                                CustomPanel pVD;
                                                if (iChannelIndex >= 0)
                                                {
                                                    pVD = lstVDChannelPlay[iChannelIndex].pVD;
                                                    pVD.BorderWidth = 0;
                                                }
                                                else
                                                {
                                                    pVD = new CustomPanel();
                                                    pVD.Dock = DockStyle.Fill;
                                                    pVD.Margin = new Padding(0);
                                                    pVD.BackColor = (Color)Converter.ConvertFromString("#FF1A1A1A");
                                                }

                                                pVD.Name = y + "_" + x;
                                                tlpSubLive.Controls.Add(pVD, x, y);
                                                // Spans go back to 1 by 1, undoing any span left
                                                // from a spanning layout.
                                                tlpSubLive.SetRowSpan(pVD, 1);
                                                tlpSubLive.SetColumnSpan(pVD, 1);

                                                if (drOriginCh["device_id"].ToString() != "0")
                                                {
                                                    if (iChannelIndex >= 0)
                                                    {
                                                        lstVDChannelPlay[iChannelIndex].tlpSub = tlpSubLive;
                                                        lstVDChannelPlay[iChannelIndex].iTableX = x;
                                                        lstVDChannelPlay[iChannelIndex].iTableY = y;
                                                        lstVDChannelPlay[iChannelIndex].DVObj.Visible = true;
                                                    }
                                                    else
                                                    {
                                                        AxVideoDecoderObj vdobj = new AxVideoDecoderObj();
                                                        ((System.ComponentModel.ISupportInitialize)(vdobj)).BeginInit();
                                                        vdobj.Margin = new Padding(0);
                                                        vdobj.Dock = DockStyle.Fill;
                                                        vdobj.Name = drOriginCh["DeviceId"].ToString();
                                                        pVD.Controls.Add(vdobj);
                                                        ((System.ComponentModel.ISupportInitialize)(vdobj)).EndInit();

                                                        ChannelVDPlay cvdp = new ChannelVDPlay();
                                                        cvdp.bIsAlive = false;
                                                        cvdp.pVD = pVD;
                                                        cvdp.drOriginChInfo = drOriginCh;
                                                        cvdp.strDeviceBackupId = "0";
                                                        cvdp.tlpSub = tlpSubLive;
                                                        cvdp.iRootTableX = j;
                                                        cvdp.iRootTableY = i;
                                                        cvdp.iTableX = x;
                                                        cvdp.iTableY = y;
                                                        cvdp.iChannel = GetDevicChNum(drOriginCh);
                                                        cvdp.strDeviceId = drOriginCh["DeviceId"].ToString();

                                                        string strChId = "";

                                                        if (drOriginCh["mapping_ch_id"].ToString() != "-1")
                                                            strChId = String.Format("CH: {0}, ", drOriginCh["mapping_ch_id"].ToString());

                                                        cvdp.strDeviceName = string.Format("Name: {0}",
                                                            drOriginCh["device_name"].ToString());

                                                        if (drOriginCh["device_args"] != DBNull.Value)
                                                            cvdp.strStreamSource = drOriginCh["device_args"].ToString();

                                                        cvdp.bNeedPlay = true;
                                                        cvdp.bIsPlayBackup = false;
                                                        cvdp.DVObj = vdobj;

                                                        lstVDChannelPlay.Add(cvdp);
                                                    }

                                                    // The row index advances only for real devices.
                                                    l++;
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Debug.WriteLine("EXCPETION IN LiveLayout reset: " + ex.Message);
                                                Debug.WriteLine("EXCPETION IN LiveLayout reset: " + ex.Source);
                                                Debug.WriteLine("EXCPETION IN LiveLayout reset: " + ex.StackTrace);
                                            }
                                        }
                                    }
                                    k++;
                                }
                            }

                            iIndex++;
                        }
                    }
                }

                this.Controls.Add(tlpLive);
                this.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Recorder and multicast rows take the number after "/ch" in SourceCh, so "/ch12" gives
        /// 12; all other rows give 0. A non-numeric remainder throws FormatException.
        /// </summary>
        private int GetDevicChNum(DataRow dr)
        {
            int iCh = 0;
            if (dr["is_NVR"].ToString() == "1" || dr["is_multicast"].ToString() == "1" || dr["is_DVR"].ToString() == "1")
                iCh = Convert.ToInt32(dr["SourceCh"].ToString().Replace("/ch", ""));

            return iCh;
        }

        /// <summary>
        /// D1 and any unlisted value use the pc path, CIF the mobile path and HD1080P the record
        /// path, each at the row's channel number.
        /// </summary>
        private Uri GetDeviceRTSPPathFromResolution(DataRow drDeviceInfo, string strRes)
        {
            int iCh = GetDevicChNum(drDeviceInfo);

            Uri uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

            if (strRes == "D1")
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            else if (strRes == "CIF")
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            else if (strRes == "HD1080P")
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/record/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

            return uRTSPPath;
        }

        /// <summary>
        /// One channel uses the record path. Any other count, including 0, uses the pc path.
        /// </summary>
        private Uri GetDeviceRTSPPath(DataRow drDeviceInfo, int iChannels)
        {
            int iCh = GetDevicChNum(drDeviceInfo);

            Uri uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

            if (iChannels == 1)
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/record/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            else if (iChannels > 1 && iChannels <= 16)
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            else if (iChannels > 16)
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/pc/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

            return uRTSPPath;
        }

        /// <summary>
        /// Returns the RTSP text for a row, and a device_path other than "0" wins as is. DVRs on
        /// channel 0 use the combined path when all-in-one (from the row or iDVRMode), else
        /// ch0_ch1. DVR channels use ch{n}_ch{n}. Rows whose is_DVR and is_NVR are not plain "1" or
        /// "0" fall through to the last path.
        /// </summary>
        private string DeviceRTSP(DataRow drDeviceInfo, int iDVRMode = -1)
        {
            string strIsAllInOne = drDeviceInfo["is_allinone"].ToString();
            if (iDVRMode > -1)
            {
                strIsAllInOne = iDVRMode.ToString();
            }

            int iCh = GetDevicChNum(drDeviceInfo);
            if (drDeviceInfo["device_path"].ToString() != "0")
                return drDeviceInfo["device_path"].ToString();
            else if (drDeviceInfo["is_DVR"].ToString() == "1")
            {
                if (iCh == 0)
                {
                    if (strIsAllInOne == "1")
                        return string.Format("rtsp://{0}:{1}/live/video_audio/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]);
                    else
                        return string.Format("rtsp://{0}:{1}/live/h264_ulaw/pc/ch0_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]);
                }
                else
                {
                    return string.Format("rtsp://{0}:{1}/live/h264_ulaw/pc/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh);
                }
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1")
            {
                // NVR channel 0 always gets ch1_ch1, because the extra argument does not appear in
                // the format.
                if (iCh == 0)
                {
                    return string.Format("rtsp://{0}:{1}/live/video_audio/ch1_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh);
                }
                else
                {
                    // For an NVR channel the port is lowered by the channel number, so SourcePort
                    // 8003 on channel 3 gives port 8000.
                    int port = int.Parse(drDeviceInfo["SourcePort"].ToString()) - iCh;
                    return string.Format("rtsp://{0}:{1}/live/video_audio/ch{2}_ch{2}", drDeviceInfo["SourceIp"], port, iCh);
                }
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                // Plain cameras pick their path from device_info, device_group_id and whether
                // device_args names a Profile.
                if (drDeviceInfo["device_info"].ToString().Contains("80X") || drDeviceInfo["device_info"].ToString().Contains("AVN362") || drDeviceInfo["device_group_id"].ToString() == "14")
                {
                    return string.Format("rtsp://{0}:{1}/live/h264_ulaw", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]);
                }
                else if (drDeviceInfo["device_args"].ToString().Contains("Profile"))
                {
                    return string.Format("rtsp://{0}:{1}/live/video_audio/profile2", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]);
                }
                else
                {
                    return string.Format("rtsp://{0}:{1}/live/h264_ulaw/VGA", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]);
                }
            }
            else
            {
                return string.Format("rtsp://{0}:{1}/live/video_audio/h264/pc/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh);
            }
        }

        /// <summary>
        /// Returns the playback Uri for a row. A device_path other than "0" is used directly, and
        /// new Uri throws UriFormatException if it is not absolute. DVR channel 0 uses ch0_ch1, DVR
        /// rows matched by group or device_info use the record path per channel, and plain cameras
        /// use HD720P. NVRs use the record path, with ch1_ch1 on channel 0.
        /// </summary>
        private Uri GetDeviceRTSP(DataRow drDeviceInfo)
        {
            Uri uRTSPPath;
            int iCh = GetDevicChNum(drDeviceInfo);
            if (drDeviceInfo["device_path"].ToString() != "0")
                uRTSPPath = new Uri(drDeviceInfo["device_path"].ToString());
            else if (drDeviceInfo["is_DVR"].ToString() == "1" && iCh == 0)
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/pc/ch0_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "1" && iCh != 0 && (drDeviceInfo["device_group_id"].ToString() == "26" || drDeviceInfo["device_info"].ToString() == "AVC792PV" ||
                drDeviceInfo["device_group_id"].ToString() == "116" || drDeviceInfo["device_info"].ToString() == "AVT208" ||
                drDeviceInfo["device_group_id"].ToString() == "92" || drDeviceInfo["device_info"].ToString() == "KPD679B" ||
                drDeviceInfo["device_info"].ToString() == "STYLE1_AVD746B"))
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/record/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/HD720P", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1")
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/h264/record/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

                if (iCh == 0)
                {
                    uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/ch1_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
                }
            }
            else
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/h264/record/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            }

            return uRTSPPath;
        }

        /// <summary>
        /// Uses the same branch scheme with mobile and QQVGA paths, plus a StreamingURL column.
        /// That value gets a leading '/', then "/live/h264" becomes "/live/h264_ulaw",
        /// "/live/h264/VGA" becomes "/live/h264_ulaw/QQVGA" and "/live/video/h264/profile2" becomes
        /// "/live/video_audio/profile3". Other values pass unchanged.
        /// </summary>
        private Uri GetDeviceRTSP_TEST(DataRow drDeviceInfo)
        {
            Uri uRTSPPath;
            int iCh = GetDevicChNum(drDeviceInfo);

            if (drDeviceInfo["is_DVR"].ToString() == "1" && iCh == 0)
            {
                if (drDeviceInfo["device_group_id"].ToString() == "26" || drDeviceInfo["device_info"].ToString() == "AVC792PV" ||
                    drDeviceInfo["device_group_id"].ToString() == "92" || drDeviceInfo["device_info"].ToString() == "KPD679B")
                {
                    uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/mobile/ch0_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                }
                else
                {
                    uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/h264", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
                }
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "1" && iCh != 0 && (drDeviceInfo["device_group_id"].ToString() == "26" || drDeviceInfo["device_info"].ToString() == "AVC792PV" ||
                drDeviceInfo["device_group_id"].ToString() == "116" || drDeviceInfo["device_info"].ToString() == "AVT208" ||
                drDeviceInfo["device_group_id"].ToString() == "92" || drDeviceInfo["device_info"].ToString() == "KPD679B"))
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/mobile/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            }
            else if (drDeviceInfo["StreamingURL"] != DBNull.Value)
            {
                string strStreamingURL = drDeviceInfo["StreamingURL"].ToString();
                if (!strStreamingURL.StartsWith("/"))
                    strStreamingURL = "/" + strStreamingURL;
                if (strStreamingURL == "/live/h264")
                    strStreamingURL += "_ulaw";
                else if (strStreamingURL == "/live/h264/VGA")
                    strStreamingURL = "/live/h264_ulaw/QQVGA";
                else if (strStreamingURL == "/live/video/h264/profile2")
                    strStreamingURL = "/live/video_audio/profile3";
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], strStreamingURL));
            }
            else if (drDeviceInfo["is_DVR"].ToString() == "0" && drDeviceInfo["is_NVR"].ToString() == "0")
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/h264_ulaw/QQVGA", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"]));
            }
            else if (drDeviceInfo["is_NVR"].ToString() == "1")
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video/h264/mobile/ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));

                if (iCh == 0)
                {
                    uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/ch1_ch1", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
                }
            }
            else
            {
                uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}/live/video_audio/h264/mobile/ch{2}_ch{2}", drDeviceInfo["SourceIp"], drDeviceInfo["SourcePort"], iCh));
            }

            return uRTSPPath;
        }

        /// <summary>
        /// Saves one channel's current image as a JPEG under folder\CMS\ plus a timestamp folder.
        /// The file is named id_name_fraction.jpg, with "Name: " removed from the name, and "ffff"
        /// adds ten-thousandths of a second. A failed folder creation is only logged and the save
        /// still runs. An unknown id or empty path does nothing.
        /// </summary>
        public void SaveSnapshot(String deviceId, string strSnapshotPath)
        {
            ChannelVDPlay cvdp = this.lstVDChannelPlay.Find(
                delegate (ChannelVDPlay cvd)
                {
                    return cvd.strDeviceId == deviceId;
                }
            );

            if (cvdp != null && strSnapshotPath != "")
            {
                string strPath = string.Format("{0}\\CMS\\{1}\\", strSnapshotPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));

                if (!Directory.Exists(strPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCEPTION IN SaveSnapshot: " + ex.Message);
                    }
                }

                Debug.WriteLine(string.Format("{0}\\{1}_{2}_{3}.jpg", strPath, deviceId, cvdp.strDeviceName, DateTime.Now.ToString("ffff")));
                cvdp.DVObj.get_SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}.jpg", strPath, deviceId, cvdp.strDeviceName.Replace("Name: ", ""), DateTime.Now.ToString("ffff")), 0);
            }
        }

        /// <summary>
        /// Saves under folder\CMSLite\ plus a timestamp folder. While a channel is enlarged to
        /// high, only the IndexHD channel is saved, with an HQ tag. While one is at low, only
        /// IndexLD is saved, with LQ. Otherwise every channel whose id is in listLiveId is saved.
        /// </summary>
        public void SaveSnapshot(string strSnapshotPath, List<string> listLiveId)
        {
            if (strSnapshotPath != "")
            {
                string strPath = string.Format("{0}\\CMSLite\\{1}\\", strSnapshotPath, DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));

                if (!Directory.Exists(strPath))
                {
                    try
                    {
                        Directory.CreateDirectory(strPath);
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("EXCEPTION IN SaveSnapshot: " + ex.Message);
                    }
                }

                if (HDLived && IndexHD != -1)
                {
                    lstVDChannelPlay[IndexHD].DVObj.get_SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}_{4}.jpg", strPath, lstVDChannelPlay[IndexHD].strDeviceId, lstVDChannelPlay[IndexHD].drOriginChInfo["device_name"], "HQ", DateTime.Now.ToString("ffff")), 0);
                }
                else if (LDLived && IndexLD != -1)
                {
                    lstVDChannelPlay[IndexLD].DVObj.get_SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}_{4}.jpg", strPath, lstVDChannelPlay[IndexLD].strDeviceId, lstVDChannelPlay[IndexLD].drOriginChInfo["device_name"], "LQ", DateTime.Now.ToString("ffff")), 0);
                }
                else
                {
                    for (int i = 0; i < lstVDChannelPlay.Count; i++)
                    {
                        if (listLiveId.Contains(lstVDChannelPlay[i].strDeviceId))
                        {
                            lstVDChannelPlay[i].DVObj.get_SaveCurrentImage(0, string.Format("{0}\\{1}_{2}_{3}.jpg", strPath, lstVDChannelPlay[i].strDeviceId, lstVDChannelPlay[i].drOriginChInfo["device_name"], DateTime.Now.ToString("ffff")), 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shrinks the window to nothing and drops it from the taskbar, then releases and closes
        /// every decoder.
        /// </summary>
        public void CloseVDPlayer()
        {
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(0, 0);
            ShowInTaskbar = false;
            for (int i = 0; i < lstVDChannelPlay.Count; i++)
            {
                lstVDChannelPlay[i].DVObj.get_Release(0);
                lstVDChannelPlay[i].DVObj.get_LiveClose(0);
            }
        }

        /// <summary>
        /// Runs the same teardown on every close, so after CloseVDPlayer the decoders get Release
        /// and LiveClose a second time.
        /// </summary>
        private void VDPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            FormBorderStyle = FormBorderStyle.None;
            Size = new Size(0, 0);
            ShowInTaskbar = false;
            for (int i = 0; i < lstVDChannelPlay.Count; i++)
            {
                lstVDChannelPlay[i].DVObj.get_Release(0);
                lstVDChannelPlay[i].DVObj.get_LiveClose(0);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // base.Dispose disposes the child controls still on the form, including the panels and
            // the decoder hosts inside them.
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VDPlayer));
            this.tlpLive = new System.Windows.Forms.TableLayoutPanel();
            this.SuspendLayout();
            // 
            // tlpLive
            // 
            this.tlpLive.BackColor = System.Drawing.Color.Black;
            this.tlpLive.ColumnCount = 2;
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpLive.Location = new System.Drawing.Point(0, 0);
            this.tlpLive.Name = "tlpLive";
            this.tlpLive.RowCount = 2;
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpLive.Size = new System.Drawing.Size(784, 561);
            this.tlpLive.TabIndex = 0;
            // 
            // FixedVDPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.tlpLive);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "FixedVDPlayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "E-map Live";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.VDPlayer_FormClosing);
            this.Load += new System.EventHandler(this.VDPlayer_Load);
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Replaced by DoSetLayoutByPreSetting and ResetLayout. The per-channel methods reach the
        /// cell grid as tlpLive.Controls[0].
        /// </summary>
        private TableLayoutPanel tlpLive;
    }
}
