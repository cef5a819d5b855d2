// Stand-in (stubs/OCX) for the VideoDecoderObj ActiveX control in its AxHost wrapper: a Control (AxHost cannot be
// shown under Mono) with the wrapper's events and the members its callers use, doing the work through OcxEngine.
// LiveOpen connects to the source (without an ip, the host of the RTSP path set), asks it for the stream with the
// user's credentials and reports "Status=Login success;" or "Status=Login fail;" through OnLiveInfo; mouse input raises
// the button events. Compiled into AxInterop.VideoDecoderLib (006).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OcxStandIn;

namespace AxVideoDecoderLib
{
    public class AxVideoDecoderObj : Control, ISupportInitialize
    {
        private readonly OcxEngine engine;
        private readonly VideoDecoderLib._IVideoDecoderObjEvents events;

        public AxVideoDecoderObj()
        {
            BackColor = Color.Black;
            engine = new OcxEngine(this);
            events = new AxVideoDecoderObjEventMulticaster(this);
            // The event OnMouseMove hides Control.OnMouseMove, so mouse moves come through the MouseMove event.
            MouseMove += (sender, e) => events.OnMouseMove(OcxEngine.Buttons(e.Button), e.X, e.Y);
        }

        public event _IVideoDecoderObjEvents_OnLiveInfoEventHandler OnLiveInfo;
        public event _IVideoDecoderObjEvents_OnLButtonDownEventHandler OnLButtonDown;
        public event _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler OnLButtonDblClk;
        public event _IVideoDecoderObjEvents_OnLButtonUpEventHandler OnLButtonUp;
        public event _IVideoDecoderObjEvents_OnMouseMoveEventHandler OnMouseMove;
        public event _IVideoDecoderObjEvents_OnRButtonDownEventHandler OnRButtonDown;
        public event _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler OnRButtonDblClk;
        public event _IVideoDecoderObjEvents_OnRButtonUpEventHandler OnRButtonUp;
        public event _IVideoDecoderObjEvents_OnNattInfoEventHandler OnNattInfo;
        public event _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler OnRealTimeInfo;

        internal void RaiseOnOnLiveInfo(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e) { if (OnLiveInfo != null) OnLiveInfo(sender, e); }
        internal void RaiseOnOnLButtonDown(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e) { if (OnLButtonDown != null) OnLButtonDown(sender, e); }
        internal void RaiseOnOnLButtonDblClk(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e) { if (OnLButtonDblClk != null) OnLButtonDblClk(sender, e); }
        internal void RaiseOnOnLButtonUp(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e) { if (OnLButtonUp != null) OnLButtonUp(sender, e); }
        internal void RaiseOnOnMouseMove(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e) { if (OnMouseMove != null) OnMouseMove(sender, e); }
        internal void RaiseOnOnRButtonDown(object sender, _IVideoDecoderObjEvents_OnRButtonDownEvent e) { if (OnRButtonDown != null) OnRButtonDown(sender, e); }
        internal void RaiseOnOnRButtonDblClk(object sender, _IVideoDecoderObjEvents_OnRButtonDblClkEvent e) { if (OnRButtonDblClk != null) OnRButtonDblClk(sender, e); }
        internal void RaiseOnOnRButtonUp(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e) { if (OnRButtonUp != null) OnRButtonUp(sender, e); }
        internal void RaiseOnOnNattInfo(object sender, _IVideoDecoderObjEvents_OnNattInfoEvent e) { if (OnNattInfo != null) OnNattInfo(sender, e); }
        internal void RaiseOnOnRealTimeInfo(object sender, _IVideoDecoderObjEvents_OnRealTimeInfoEvent e) { if (OnRealTimeInfo != null) OnRealTimeInfo(sender, e); }

        public void BeginInit() { }

        public void EndInit() { }

        public virtual int get_LiveOpen(int theUid, string theIp, int thePort, string theUsername, string thePassword)
        {
            if (string.IsNullOrEmpty(theIp)) theIp = new System.Uri(engine.Get(theUid, "RtspPath", "rtsp://127.0.0.1/")).Host;
            return engine.Open(theUid, new OcxStream(), theIp, thePort, engine.Get(theUid, "Timeout1", 5000),
                "Status=Login success;", "Status=Login fail;", events.OnLiveInfo, OcxEngine.LiveTime, theUsername, thePassword);
        }

        public virtual int get_LiveClose(int theUid) { return engine.Close(theUid); }
        public virtual int get_Release(int theUid) { return engine.Release(theUid); }
        public virtual int get_SetTransferMethod(int theUid, string theTransfermethod) { return engine.Set(theUid, "TransferMethod", theTransfermethod); }
        public virtual int get_SetStreamFormat(int theUid, string theStreamformat) { return engine.Set(theUid, "StreamFormat", theStreamformat); }
        public virtual int get_SetResolution(int theUid, string theResolution) { return engine.Set(theUid, "Resolution", theResolution); }
        public virtual int get_SetMobilePath(int theUid, int theMobilepath) { return engine.Set(theUid, "MobilePath", theMobilepath); }
        public virtual int get_AudioOn(int theUid) { return engine.Set(theUid, "Audio", true); }
        public virtual int get_AudioOff(int theUid) { return engine.Set(theUid, "Audio", false); }
        public virtual int get_AudioOutOn(int theUid) { return engine.Set(theUid, "AudioOut", true); }
        public virtual int get_AudioOutOff(int theUid) { return engine.Set(theUid, "AudioOut", false); }
        public virtual int get_SetOverlayFlag(int theUid, int theFlag) { return engine.Set(theUid, "OverlayFlag", theFlag); }
        public virtual int get_SetRGBColor(int theUid, int theKind, int theRColor, int theGColor, int theBColor) { return engine.Set(theUid, "RGBColor" + theKind, Color.FromArgb(theRColor, theGColor, theBColor)); }
        public virtual int get_SetChannelTitle(int theUid, string theChannelTitle) { return engine.Set(theUid, "ChannelTitle", theChannelTitle); }
        public virtual int get_SetAutoRelogin(int theUid, int theCount, int theMillisecond) { return engine.Set(theUid, "AutoRelogin", new[] { theCount, theMillisecond }); }
        public virtual int get_ShowErrorMsg(int theUid, int theMsgKind, int theFlag) { return engine.Set(theUid, "ShowErrorMsg" + theMsgKind, theFlag); }
        public virtual int get_SetRtspPath(int theUid, string theRtspPath) { return engine.Set(theUid, "RtspPath", theRtspPath); }
        public virtual int get_SetTimeout(int theUid, int theType, int theTimeout) { return engine.Set(theUid, "Timeout" + theType, theTimeout); }
        public virtual int get_SetReceiveBufferSize(int theUid, int theType, int theRecvBufSize) { return engine.Set(theUid, "ReceiveBufferSize" + theType, theRecvBufSize); }
        public virtual int get_SetFolderPath(int theUid, int theType, string theFolderpath) { return engine.Set(theUid, "FolderPath" + theType, theFolderpath); }
        public virtual int get_SaveCurrentImage(int theUid, string theFilepath, int theFormat) { return engine.SaveImage(theUid, theFilepath); }
        public virtual int get_SetCacheTime(int theUid, int theCachetime) { return engine.Set(theUid, "CacheTime", theCachetime); }
        public virtual int get_SetIPPort(int theUid, int theType, string theIp, int thePort) { return engine.Set(theUid, "IPPort" + theType, theIp + ":" + thePort); }
        public virtual int get_SetSingleChannel(int theUid, int theChannel) { return engine.Set(theUid, "SingleChannel", theChannel); }
        public virtual int get_SetLiveConfig(int theUid, int theParam1, int theParam2, int theParam3, int theParam4) { return engine.Set(theUid, "LiveConfig" + theParam1, new[] { theParam2, theParam3, theParam4 }); }
        public virtual int get_SetParameter(int theUid, string theUsername, string thePassword, string theUrl) { return engine.HttpGet(theUsername, thePassword, theUrl); }

        protected override void OnPaint(PaintEventArgs e)
        {
            engine.Paint(e.Graphics, ClientRectangle);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left) events.OnLButtonDown(OcxEngine.Buttons(e.Button), e.X, e.Y);
            else if (e.Button == MouseButtons.Right) events.OnRButtonDown(OcxEngine.Buttons(e.Button), e.X, e.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int buttons = OcxEngine.Buttons(MouseButtons & ~e.Button);
            if (e.Button == MouseButtons.Left) events.OnLButtonUp(buttons, e.X, e.Y);
            else if (e.Button == MouseButtons.Right) events.OnRButtonUp(buttons, e.X, e.Y);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left) events.OnLButtonDblClk(OcxEngine.Buttons(e.Button), e.X, e.Y);
            else if (e.Button == MouseButtons.Right) events.OnRButtonDblClk(OcxEngine.Buttons(e.Button), e.X, e.Y);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) engine.CloseAll();
            base.Dispose(disposing);
        }
    }
}
