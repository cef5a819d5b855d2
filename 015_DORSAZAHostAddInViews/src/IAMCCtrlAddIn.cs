/*
 * Host-side contract for a control add-in: the host subscribes to its events, embeds what
 * GetControl returns (an ElementHost, which places WPF content inside Windows Forms), reads status
 * properties and drives live, playback, recording and download work through calls that mostly
 * return int. Most calls name their target by uid, and several come in pairs: with and without
 * uid, or with an extra leading ctlId. Event payloads are the abstract cancelable argument classes
 * of this namespace.
 */
using System;
using System.Windows.Forms.Integration;

namespace DORSAZA.HostAddInViews
{
    public interface IAMCCtrlAddIn
    {
        /// <summary>
        /// The three info events carry a Uid with the text, so a handler can tell which session
        /// reported; OnDownloadInfo carries text only.
        /// </summary>
        event EventHandler<InfoByUserEventArgs> OnLiveInfo;
        event EventHandler<InfoByUserEventArgs> OnPlaybackInfo;
        event EventHandler<InfoByUserEventArgs> OnTriggerEventInfo;
        event EventHandler<InfoEventArgs> OnDownloadInfo;
        /// <summary>
        /// MouseEventArgs resolves to this namespace's abstract class, because System.Windows.Forms
        /// itself is not imported, only its Integration namespace.
        /// </summary>
        event EventHandler<MouseEventArgs> OnMouseMove;
        event EventHandler<MouseEventArgs> OnLButtonDown;
        event EventHandler<MouseEventArgs> OnLButtonDblClk;
        event EventHandler<MouseEventArgs> OnLButtonUp;
        event EventHandler<OcxReadyEventArgs> OnOcxReady;
        //Control
        ElementHost GetControl();
        ElementHost GetControl(int idx);
        void test_live();
        void test_download();
		void test_playback();
        //Property
        int ChannelCount { get; }
        /// <summary>
        /// Date and time values are exposed as strings, so callers must parse them.
        /// </summary>
        string SysDateTime { get; }
        string Version { get; }
        string FirmwareVer { get; }
        int AudioChannel { get;}
        int AlarmInput { get;}
        string FileDuration { get; }
        string LiveInfo { get; }
        int FocusChannel { get; }
        /// <summary>
        /// Action, Username, Password and _IPAddress are the only settable properties; every other
        /// property is read-only.
        /// </summary>
        string Action { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        string _IPAddress { get; set; }
        string PlaybackDateTime { get; }
        string ChannelInfo { get; }
		void ReleaseOCX();
		int IESnapshot(int uid);
		int SetOSDShow( int uid, int oSDKind,int flag);
		int SetChannelTitle(  int uid, string channelTitle);
		//다운로드 및 EVE 함수
		int MultiCHDownloadPBOpen(  int uid, string dVRPB_Username, string dVRPB_Password, string dVRPB_IPAddr,
		                                               int dVRPB_Port,  int dVRPB_Channel,  int dVRPB_HddNum,
		                                               string dVRPB_StartDateTime,  string dVRPB_EndDateTime,  int dVRPB_IsDisplay);
		/// <summary>
		/// MultiCHDownloadPBOpen, above, takes the same arguments as DownloadPBOpen with a uid in
		/// front; this Control, Close and ExtraControl set mirrors the uid-less DownloadPB calls in
		/// the same way.
		/// </summary>
		int MultiCHDownloadPBControl(  int uid,  int playControl,  int playDirection,  int playSpeed);
		int MultiCHDownloadPBClose(  int uid);
		int MultiCHDownloadPBExtraControl(  int uid,  int lParam1,  int lParam2,  int lParam3,  int lParam4);
		int ReConstructStart(  int uid,  string filepath,  int lParam1,  int lParam2);
		int ReConstructStop(  int uid);
		/// <summary>
		/// Progress is returned as a string, not as a number.
		/// </summary>
		string GetMultiCHDownloadPBPercent(  int uid);
		int SetIconShow(  int uid,  int iconKind,  int flag);
		int MultiCHDownloadPBCloseAll(  int uid);
		int SetBorderShow(  int uid,  int machineKind,  int flag);
		int SetNetworkIndependentOn(  int uid);
		int SetNetworkIndependentOff(  int uid);
		int AlarmRecordOn(  int uid);
		int AlarmRecordOff(  int uid);
		int SetRecordFileSize(  int recordfilesize);
		int SetScaleView(  int scaleindex);
		int SetSelectChannel( int selectchannel);
		/// <summary>
		/// Same playControl, playDirection, playSpeed triple as MultiCHDownloadPBControl and
		/// PlaybackControl, but with no uid argument.
		/// </summary>
		int DownloadPBControl(  int playControl,  int playDirection,  int playSpeed);
		int DownloadPBExtraControl(  int lParam1,  int lParam2,  int lParam3,  int lParam4);
		int AVC_GetNATSyncInfo(  string pServerName,  int lServerPort);
		int AVC_Request(  int uid,  string user,  string cGI);
		int AudioOutOn(  int uid);
		int AudioOutOff(  int uid);
		int DecodeOn(  int uid);
		int DecodeOff(  int uid);
		int PTZOn(  int uid);
		int PTZOff(  int uid);
		int SetTransferMethod( string transferMethod);
		int DownloadFilePath( string filepath);
		int SetFlip(  int uid,  int isFlip);
		int InitDeviceCmd(  int uid,  string info);
		int SetResizeResolution(  int uid,  int isResize);
		int SetPlusMinusChannel(  int uid,  int action);
		int SetSequence(  int uid,  int action,  int isSequence);
		int SetFocusRectFlag(  int flag);
		int SetAudioChannel(  int channel);
		int SetOverlayFlag(  int flag);
		/// <summary>
		/// One of the few calls that return a string instead of an int.
		/// </summary>
		string GetServerConfig(  string userInfo,  string cgiInfo);
		int LiveOpen( int uid,  string ip,  int port,  string uname,  string upassword);
		/// <summary>
		/// Overload with a leading ctlId; LiveClose, PlaybackOpen and PlaybackClose have the same
		/// pairing.
		/// </summary>
		int LiveOpen(  int ctlId,  int uid,  string ip,  int port,  string uname,  string upassword);
		int LiveClose(  int uid);
		int LiveClose(  int ctlId,  int uid);
		int SetDeviceCmd(  int uid,  int cmd);
		/// <summary>
		/// Takes the same arguments as MultiCHDownloadPBOpen, minus the leading uid.
		/// </summary>
		int DownloadPBOpen(  string dVRPB_Username,  string dVRPB_Password,  string dVRPB_IPAddr,
		                                      int dVRPB_Port, int dVRPB_Channel,  int dVRPB_HddNum,
		                                     string dVRPB_StartDateTime, string dVRPB_EndDateTime,  int dVRPB_IsDisplay);
		int DownloadPBClose(  int reserve);
		int PlaybackOpen(  int uid,  string filepath);
		int PlaybackOpen(  int ctlId,  int uid,  string filepath);
		int PlaybackClose(  int uid);
		int PlaybackClose(  int ctlId,  int uid);
		int PlaybackControl(  int uid,  int playControl,  int playDirection,  int playSpeed);
		int SaveCurrentImage(  string filepath,  int nFormat);
		int AudioOn(  int uid);
		int AudioOff(  int uid);
		int DvrPBOpen(  int uid,  string search);
		int DvrPBClose(  int uid);
		int SetMotDetChannel(  int channel);
		int SetMotDetInfo(  string motInfo);
		int RecordOn(  int uid,  string filepath);
		int RecordOff(  int uid);
		int SetStreamFormat( string streamFormat);
	}
}
