/*
 * Starts or restarts the live stream of one layout cell on its ActiveX decoder. It picks the
 * device row to play (origin, backup or an event's device), settles the transport, configures the
 * decoder, takes the RTSP path from a media-server proxy or from the device, and opens the live
 * session. DoPlayListCh calls DoPlayTargetVD on pool threads for whole lists, and
 * DoCheckEventMonitor calls it from the timer with the event's row. GetAllChannelsPermissions
 * turns per-channel permission rows into a bitmask that the recorder-parent branch hands to the
 * decoder. ConnectionType_ is shared between calls and is both read and rewritten here.
 */
using AxVideoDecoderLib;
using FixedMonitor.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace FixedMonitor
{
    partial class FixedVDPlayer
    {
        #region "Load CH"

        /// <summary>
        /// Does nothing unless cvdp.bNeedPlay is set. The row played is chosen in this order:
        /// drTarget when given, then drBackupChInfo when bIsPlayBackup is set and that row is
        /// non-null, then drOriginChInfo.
        /// </summary>
        private void DoPlayTargetVD(ChannelVDPlay cvdp, DataRow drTarget = null)
        {
            AxVideoDecoderObj vdobj = cvdp.DVObj;
            DataRow drTargetCh = cvdp.drOriginChInfo;
            cvdp.strDeviceName = "";

            if (cvdp.bNeedPlay)
            {
                if (cvdp.bIsPlayBackup)
                {
                    if (cvdp.drBackupChInfo != null)
                        drTargetCh = cvdp.drBackupChInfo;
                }
                else
                {
                    // Playing the origin completes a return from backup, so the cell is taken off
                    // the list that the timer replays every tick.
                    if (lstNeedGoBack.Contains(cvdp))
                        lstNeedGoBack.Remove(cvdp);
                }

                // 事件監看專用
                if (drTarget != null)
                {
                    drTargetCh = drTarget;
                    // The event's device is what the cell now shows; a double-click acts on it.
                    cvdp.drOriginChInfo = drTarget;
                    // The title built below gets this marker as a prefix; calls without drTarget
                    // start from the empty name set at the top.
                    cvdp.strDeviceName = "Event Trigger! ";
                    // 直接於 Thread 中加入 Control 會有問題，所以使用 this.Invoke 的方式
                    UIThreadWork(this, () => {
                        // Event cells have their decoder detached from the panel at layout time
                        // and after their display timeout, so it is attached again before playing.
                        cvdp.DVObj.BeginInit();
                        vdobj.Margin = new Padding(0);
                        vdobj.Dock = DockStyle.Fill;
                        cvdp.pVD.Controls.Add(vdobj);
                        cvdp.DVObj.EndInit();
                    });
                }

                // OCX
                vdobj.get_LiveClose(0);
                // Starts from whatever transport the previous call left in the shared field, which
                // is "TCP" after the constructor. A non-empty StreamingState other than "0" on the
                // row overrides it.
                string strType = ConnectionType_;
                string strMapping = "";
                if(drTargetCh["mapping_ch_id"].ToString()!= "-1")
                    strMapping = string.Format("CH: {0}, ", drTargetCh["mapping_ch_id"].ToString());
                cvdp.strDeviceName += string.Format("{0}Name: {1}", strMapping, drTargetCh["device_name"].ToString());
                string strShow = cvdp.strDeviceName;
                string strId = drTargetCh["device_id"].ToString();
                // OSD indexes start at 0 while device channels count from 1. Channel 3 is titled
                // on OSD index 2, and channel 0 stays on index 0.
                int chNum = GetDevicChNum(drTargetCh);
                int iOsdCH = chNum - 1;
                if (iOsdCH < 0) iOsdCH = 0;
                if (drTargetCh["StreamingState"].ToString() != "" && drTargetCh["StreamingState"].ToString() != "0")
                    strType = drTargetCh["StreamingState"].ToString();

                ConnectionType_ = strType;

                // Any value other than TCP or UDP is resolved here. It becomes multicast when the
                // row is flagged multicast and is not an NVR parent on channel 0; otherwise it
                // becomes TCP. MULTICAST_QUICK is kept only for a non-backup play whose row has
                // both a non-zero PC multicast IP and a non-zero port, which are pushed to the
                // decoder; otherwise it falls back to MULTICAST.
                if (strType != "TCP" && strType != "UDP")
                {
                    if (drTargetCh["is_multicast"].ToString() == "1" && (drTargetCh["is_NVR"].ToString() != "1" || chNum != 0))
                    {
                        if (ConnectionType_ == "MULTICAST_QUICK" && !cvdp.bIsPlayBackup)
                        {
                            if (drTargetCh["multicastIp_pc"].ToString() != "0" && drTargetCh["multicastPort_pc"].ToString() != "0")
                                vdobj.get_SetIPPort(0, 0, drTargetCh["multicastIp_pc"].ToString(), Convert.ToInt32(drTargetCh["multicastPort_pc"].ToString()));
                            else
                                strType = "MULTICAST";
                        }
                        else
                            strType = "MULTICAST";
                    }
                    else
                        strType = "TCP";
                }

                Debug.WriteLine(string.Format("FixedLiveMonitor: Multicast IP -> {0}, Multicast Port -> {1}", drTargetCh["multicastIp_pc"].ToString(), drTargetCh["multicastPort_pc"].ToString()));
                Debug.WriteLine(string.Format("FixedLiveMonitor: Connection Type -> {0}", strType));
                // 紀錄此設備目前使用的管道
                // 如果監看的這台為備援的 ipcam，但在主視窗的連接為 multicast，那在此會被修改為 TCP or Multicast，之後主視窗監看的這台 ipcam 就會 fail
                ConnectionType_ = strType;

                // 新版串流的協定
                vdobj.get_SetTransferMethod(0, strType);
                vdobj.get_SetReceiveBufferSize(0, 0, (819200));
                vdobj.get_SetTimeout(0, (short)1, 6000);
                vdobj.get_SetStreamFormat(0, "H264");

                // ScaledStreamingState picks the mobile-path flag. "D1", which is also the default
                // for an empty value or "0", gives 0; any other value gives 1.
                string strResolution = "D1";
                if (drTargetCh["ScaledStreamingState"].ToString() != "" && drTargetCh["ScaledStreamingState"].ToString() != "0")
                    strResolution = drTargetCh["ScaledStreamingState"].ToString();

                if (strResolution == "D1")
                    vdobj.get_SetMobilePath(0, 0);
                else
                    vdobj.get_SetMobilePath(0, 1);

                if (drTargetCh["is_PTZ"].ToString() == "1")
                    vdobj.get_SetCacheTime(0, 0);
                // 訂閱 Double Click
                // A replay subscribes again, so the handlers of the previous play are taken off first.
                vdobj.OnLButtonDblClk -= vdobj_OnLButtonDblClk;
                vdobj.OnLiveInfo -= vdobj_OnLiveInfo;
                // Double-click enlarging is wired only when iChannels_ exceeds 1.
                // DoPlayPreSettingDevice sets it to the layout's total device count.
                if (iChannels_ > 1)
                    vdobj.OnLButtonDblClk += new _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(vdobj_OnLButtonDblClk);
                vdobj.get_SetOverlayFlag(0, 1);
                // osdCH = 0 也可以顯示 osd 標題
                vdobj.get_SetChannelTitle(iOsdCH, strShow);
                vdobj.get_SetAutoRelogin(0, -1, 3000);
                vdobj.get_ShowErrorMsg(0, 0, 0);
                // Media Server
                if (isMediaServer && DictProxy.ContainsKey(strId) && DictProxy[strId] != null && (chNum != 0 || (drTargetCh["is_NVR"].ToString() != "1" && drTargetCh["is_DVR"].ToString() != "1")))
                {
                    // A proxy is used only when a non-null entry exists and the row is not a
                    // recorder parent on channel 0.
                    cvdp.uRTSPPath = new Uri(string.Format("rtsp://{0}:{1}{2}", DictProxy[strId].Ip, DictProxy[strId].Port, DictProxy[strId].SuffixPc));
                }
                else
                {
                    // Without a usable proxy entry, the path comes from DeviceRTSP, which chooses
                    // it by the row's DVR and NVR flags and its channel.
                    cvdp.uRTSPPath = DeviceRTSP(drTargetCh);
                }

                // For device group 78 the decoder's RTSP path is left unset, though uRTSPPath is
                // still computed and logged.
                if (drTargetCh["device_group_id"].ToString() != "78")
                {
                    Debug.WriteLine(string.Format("FixedLiveMonitor: Resolution -> {0}", strResolution));
                    vdobj.get_SetRtspPath(0, cvdp.uRTSPPath.ToString());
                }
                Debug.WriteLine(string.Format("FixedLiveMonitor: RTSP -> {0}", cvdp.uRTSPPath.ToString()));

                vdobj.OnLiveInfo += new _IVideoDecoderObjEvents_OnLiveInfoEventHandler(vdobj_OnLiveInfo);

                // 設定通道，這邊表示該設定是串接的模式 DVR、NVR
                // 在此處理 ALL in One 的問題
                if ((drTargetCh["is_NVR"].ToString() == "1" || drTargetCh["is_DVR"].ToString() == "1") && chNum == 0)
                {
                    // An NVR or DVR parent on channel 0 gets a single-channel value chosen by its
                    // channel count: all-in-one gives 0, 16 channels give -7, 8 or 9 give -5, 4
                    // give -1, and any other count gives chNum, which is 0 here.
                    if (drTargetCh["is_allinone"].ToString() == "1")
                        vdobj.get_SetSingleChannel(0, 0);
                    else if (drTargetCh["device_channels"].ToString() == "16")
                        vdobj.get_SetSingleChannel(0, -7);
                    // 8 or 9
                    else if (drTargetCh["device_channels"].ToString() == "8" || drTargetCh["device_channels"].ToString() == "9")
                        vdobj.get_SetSingleChannel(0, -5);
                    // 4
                    else if (drTargetCh["device_channels"].ToString() == "4")
                        vdobj.get_SetSingleChannel(0, -1);
                    // 1 or 2
                    else
                        vdobj.get_SetSingleChannel(0, chNum);
                    // Get ALL permission for this nvr_id
                    int all_channels_permission = 0;
                    if ((drTargetCh["is_NVR"].ToString() == "1" ||
                        drTargetCh["is_DVR"].ToString() == "1") && chNum == 0)
                        all_channels_permission = GetAllChannelsPermissions(strUserId_, drTargetCh["SourceIp"].ToString(), drTargetCh["SourcePort"].ToString(), "live");
                    // The permission mask from GetAllChannelsPermissions is passed as the third
                    // argument of live config 10 for this parent.
                    vdobj.get_SetLiveConfig(0, 10, all_channels_permission, 0, 0);
                }
                else
                {
                    vdobj.get_SetSingleChannel(0, chNum);
                }

                // 設定 live 會收到封包
                vdobj.get_SetLiveConfig(0, 0, 1, 0, 0);

                // 設定 tcp always connect
                if (strType == "TCP")
                    vdobj.get_SetLiveConfig(0, 2, 1, 0, 0);

                // 設定 Cover Need to Show Live
                if (cvdp.bCoverNeedShowLive)
                    vdobj.get_SetLiveConfig(0, 3, 1, 0, 0);

                // NVR 為 all in one 時，設定所有顯示各自的 Mapping CH OSD Seting
                if ((drTargetCh["is_NVR"].ToString() == "1" ||
                    drTargetCh["is_DVR"].ToString() == "1") && chNum == 0 && drTargetCh["is_allinone"].ToString() == "0")
                {
                    // int.Parse throws on a non-numeric device_channels. For a 4-channel recorder,
                    // the titles strShow_1 to strShow_4 go on OSD indexes 0 to 3.
                    int iChs = int.Parse(drTargetCh["device_channels"].ToString());
                    for (int i = 0; i < iChs; i++)
                    {
                        vdobj.get_SetChannelTitle(i, strShow + "_" + (i + 1));
                    }
                }

                // software_decoding
                if (isSoftwareDecoding)
                {
                    vdobj.get_SetLiveConfig(0, 11, 1, 0, 0);
                }

                // 所有設備都添加show decode config
                vdobj.get_SetLiveConfig(0, 12, 1, 0, 0);

                // 使用Media Server ( Proxy中有此設備 )
                if (isMediaServer && DictProxy.ContainsKey(strId) && DictProxy[strId] != null && (chNum != 0 || (drTargetCh["is_NVR"].ToString() != "1" && drTargetCh["is_DVR"].ToString() != "1")))
                {
                    // This condition must stay identical to the one that chose uRTSPPath above, so
                    // that the session opens against the same proxy whose path was set.
                    vdobj.get_SetLiveConfig(0, 8, 0, 1, 1);
                    vdobj.get_SetLiveConfig(0, 9, 1, 0, 0);
                    vdobj.get_LiveOpen(0, DictProxy[strId].Ip, int.Parse(DictProxy[strId].Port), DictProxy[strId].Account, DictProxy[strId].Password);
                }
                else
                    vdobj.get_LiveOpen(0, drTargetCh["SourceIp"].ToString(), Convert.ToInt32(drTargetCh["SourcePort"]), drTargetCh["SourceUserId"].ToString(), drTargetCh["SourceUserPw"].ToString());

                // Only plain plays clear the flag, so the next list pass skips the cell until the
                // backup logic flags it again. Event plays leave it set, so an event cell stays
                // playable for the next event.
                if (drTarget == null)
                    cvdp.bNeedPlay = false;
            }
        }

        /** Get all channel permissions of the given type from db **/
        private int GetAllChannelsPermissions(string userId, string ip, string port, string type)
        {
            // The permission column is named by type. The rows are the non-parent channels of the
            // recorder at ip:port that have entries for userId, with the highest device id first.
            string strSQL = string.Format("SELECT CAST(AVM.DeviceId AS UNSIGNED) AS id, PERM.{0} FROM privilege_user_device_permission AS PERM " +
                "JOIN avmediaserver AS AVM ON PERM.deviceId = AVM.DeviceId " +
                "WHERE AVM.SourceIp = '{1}' AND AVM.SourcePort = {2} AND AVM.SourceCh != '/ch0' AND PERM.userId = {3} " +
                "ORDER BY id DESC", type, ip, port, userId);
            DataTable dt = DA.GetInfoData(strSQL).Tables[0];
            string all_channels_permission = "";
            // Each row adds one binary digit: "1" when its permission value is "0", otherwise "0".
            // The first row, which has the highest id, becomes the most significant bit.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                if (dr[type].ToString() == "0")
                    all_channels_permission += "1";
                else
                    all_channels_permission += "0";
            }
            if (all_channels_permission != "")
                all_channels_permission.TrimEnd(',');

            // The digits are read in base 2. Rows with values 0, 1, 0 give "101", which is 5. No
            // rows give 0. More than 32 digits make Convert.ToInt32 throw.
            return all_channels_permission != "" ? Convert.ToInt32(all_channels_permission, 2) : 0;
        }

        #endregion
    }
}
