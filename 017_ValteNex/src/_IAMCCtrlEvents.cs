using System.Runtime.InteropServices;

namespace ValteNex
{
#pragma warning disable 1591

    /// <summary>
    /// Outgoing dispatch interface through which the AMCCtrl control raises its events. The
    /// control's type library is not at hand, so its GUID and DispIds are not declared here; the
    /// interface is reached only from managed code (the sink helper and the AxAMCCtrl multicaster).
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IAMCCtrlEvents
    {
        /// <summary>
        /// nCh gives the control's channel in every event that has one; OnDownloadInfo and
        /// OnNattInfo carry no channel.
        /// </summary>
        void OnLiveInfo(int nCh, string nInfo);
        void OnDownloadInfo(string lpszInfo);
        void OnPlaybackInfo(int nCh, string lpszInfo);
        void OnMouseMove(int nCh, int nX, int nY);
        void OnLButtonDown(int nCh, int nX, int nY);
        void OnLButtonDblClk(int nCh, int nX, int nY);
        void OnLButtonUp(int nCh, int nX, int nY);
        /// <summary>
        /// Carries only the channel, with no text or position.
        /// </summary>
        void OnOcxReady(int nCh);
        void OnEventInfo(int nCh, string nInfo);
        void OnDevEventInfo(int nCh, string nInfo);
        void OnRButtonDown(int nCh, int nX, int nY);
        void OnRButtonDblClk(int nCh, int nX, int nY);
        void OnRButtonUp(int nCh, int nX, int nY);
        /// <summary>
        /// The only mouse event with flags besides the position.
        /// </summary>
        void OnMouseHover(int nCh, int nX, int nY, int nFlags);
        void OnNattInfo(int nConnected, string nInfo);
        void OnRealTimeInfo(int nCh, string nInfo);
    }

    /// <summary>
    /// Each delegate must keep the exact parameter list of its interface method, because the sink
    /// helper and multicaster forward the arguments one to one.
    /// </summary>
    public delegate void _IAMCCtrlEvents_OnLiveInfoEventHandler(int nCh, string nInfo);
    public delegate void _IAMCCtrlEvents_OnDownloadInfoEventHandler(string lpszInfo);
    public delegate void _IAMCCtrlEvents_OnPlaybackInfoEventHandler(int nCh, string lpszInfo);
    public delegate void _IAMCCtrlEvents_OnMouseMoveEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnLButtonDownEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnLButtonDblClkEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnLButtonUpEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnOcxReadyEventHandler(int nCh);
    public delegate void _IAMCCtrlEvents_OnEventInfoEventHandler(int nCh, string nInfo);
    public delegate void _IAMCCtrlEvents_OnDevEventInfoEventHandler(int nCh, string nInfo);
    public delegate void _IAMCCtrlEvents_OnRButtonDownEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnRButtonDblClkEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnRButtonUpEventHandler(int nCh, int nX, int nY);
    public delegate void _IAMCCtrlEvents_OnMouseHoverEventHandler(int nCh, int nX, int nY, int nFlags);
    public delegate void _IAMCCtrlEvents_OnNattInfoEventHandler(int nConnected, string nInfo);
    public delegate void _IAMCCtrlEvents_OnRealTimeInfoEventHandler(int nCh, string nInfo);

#pragma warning restore 1591
}
