// Stand-in (stubs/OCX) for the AMCCtrl ActiveX control (live and playback player) in its AxHost wrapper: a Control
// (AxHost cannot be shown under Mono) with the wrapper's events and the members its callers use, doing the work through
// OcxEngine. It reports channels counting from 1 (uid 0 is channel 1). LiveOpen connects to the source, asks it for the
// stream with the user's credentials and reports "Status=Login success;" or "Status=Login fail;" through OnLiveInfo, then the time each second; playback connects to
// the recorder and reports "Status=Playback success;" (or fail, or "Status=No record data;" for an empty range), then
// its clock as "Time=yyyy/MM/dd HH:mm:ss"; a backup reports "Status=Backup success;" (or fail, or "Status=Backup No
// record data;") and is complete once connected, as no recording comes from the stand-in. Compiled into
// AxInterop.ValteNex (005).
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OcxStandIn;

namespace AxValteNex
{
    public class AxAMCCtrl : Control, ISupportInitialize
    {
        private const int Timeout = 5000;

        /// <summary>
        /// The playback speed that each CGIDownloadPBControl command sets: play, pause, fast, rewind and slow.
        /// </summary>
        private static readonly Dictionary<int, double> Speeds = new Dictionary<int, double> { { 0, 1 }, { 1, 0 }, { 2, 2 }, { 3, -1 }, { 5, 0.5 } };

        private readonly OcxEngine engine;
        private readonly ValteNex._IAMCCtrlEvents events;

        public AxAMCCtrl()
        {
            BackColor = Color.Black;
            engine = new OcxEngine(this);
            events = new AxAMCCtrlEventMulticaster(this);
            // The event OnMouseMove hides Control.OnMouseMove, so mouse moves come through the MouseMove event.
            MouseMove += (sender, e) => events.OnMouseMove(OcxEngine.Buttons(e.Button), e.X, e.Y);
        }

        public event _IAMCCtrlEvents_OnLiveInfoEventHandler OnLiveInfo;
        public event _IAMCCtrlEvents_OnDownloadInfoEventHandler OnDownloadInfo;
        public event _IAMCCtrlEvents_OnPlaybackInfoEventHandler OnPlaybackInfo;
        public event _IAMCCtrlEvents_OnMouseMoveEventHandler OnMouseMove;
        public event _IAMCCtrlEvents_OnLButtonDownEventHandler OnLButtonDown;
        public event _IAMCCtrlEvents_OnLButtonDblClkEventHandler OnLButtonDblClk;
        public event _IAMCCtrlEvents_OnLButtonUpEventHandler OnLButtonUp;
        public event _IAMCCtrlEvents_OnOcxReadyEventHandler OnOcxReady;
        public event _IAMCCtrlEvents_OnEventInfoEventHandler OnEventInfo;
        public event _IAMCCtrlEvents_OnDevEventInfoEventHandler OnDevEventInfo;
        public event _IAMCCtrlEvents_OnRButtonDownEventHandler OnRButtonDown;
        public event _IAMCCtrlEvents_OnRButtonDblClkEventHandler OnRButtonDblClk;
        public event _IAMCCtrlEvents_OnRButtonUpEventHandler OnRButtonUp;
        public event _IAMCCtrlEvents_OnMouseHoverEventHandler OnMouseHover;
        public event _IAMCCtrlEvents_OnNattInfoEventHandler OnNattInfo;
        public event _IAMCCtrlEvents_OnRealTimeInfoEventHandler OnRealTimeInfo;

        internal void RaiseOnOnLiveInfo(object sender, _IAMCCtrlEvents_OnLiveInfoEvent e) { if (OnLiveInfo != null) OnLiveInfo(sender, e); }
        internal void RaiseOnOnDownloadInfo(object sender, _IAMCCtrlEvents_OnDownloadInfoEvent e) { if (OnDownloadInfo != null) OnDownloadInfo(sender, e); }
        internal void RaiseOnOnPlaybackInfo(object sender, _IAMCCtrlEvents_OnPlaybackInfoEvent e) { if (OnPlaybackInfo != null) OnPlaybackInfo(sender, e); }
        internal void RaiseOnOnMouseMove(object sender, _IAMCCtrlEvents_OnMouseMoveEvent e) { if (OnMouseMove != null) OnMouseMove(sender, e); }
        internal void RaiseOnOnLButtonDown(object sender, _IAMCCtrlEvents_OnLButtonDownEvent e) { if (OnLButtonDown != null) OnLButtonDown(sender, e); }
        internal void RaiseOnOnLButtonDblClk(object sender, _IAMCCtrlEvents_OnLButtonDblClkEvent e) { if (OnLButtonDblClk != null) OnLButtonDblClk(sender, e); }
        internal void RaiseOnOnLButtonUp(object sender, _IAMCCtrlEvents_OnLButtonUpEvent e) { if (OnLButtonUp != null) OnLButtonUp(sender, e); }
        internal void RaiseOnOnOcxReady(object sender, _IAMCCtrlEvents_OnOcxReadyEvent e) { if (OnOcxReady != null) OnOcxReady(sender, e); }
        internal void RaiseOnOnEventInfo(object sender, _IAMCCtrlEvents_OnEventInfoEvent e) { if (OnEventInfo != null) OnEventInfo(sender, e); }
        internal void RaiseOnOnDevEventInfo(object sender, _IAMCCtrlEvents_OnDevEventInfoEvent e) { if (OnDevEventInfo != null) OnDevEventInfo(sender, e); }
        internal void RaiseOnOnRButtonDown(object sender, _IAMCCtrlEvents_OnRButtonDownEvent e) { if (OnRButtonDown != null) OnRButtonDown(sender, e); }
        internal void RaiseOnOnRButtonDblClk(object sender, _IAMCCtrlEvents_OnRButtonDblClkEvent e) { if (OnRButtonDblClk != null) OnRButtonDblClk(sender, e); }
        internal void RaiseOnOnRButtonUp(object sender, _IAMCCtrlEvents_OnRButtonUpEvent e) { if (OnRButtonUp != null) OnRButtonUp(sender, e); }
        internal void RaiseOnOnMouseHover(object sender, _IAMCCtrlEvents_OnMouseHoverEvent e) { if (OnMouseHover != null) OnMouseHover(sender, e); }
        internal void RaiseOnOnNattInfo(object sender, _IAMCCtrlEvents_OnNattInfoEvent e) { if (OnNattInfo != null) OnNattInfo(sender, e); }
        internal void RaiseOnOnRealTimeInfo(object sender, _IAMCCtrlEvents_OnRealTimeInfoEvent e) { if (OnRealTimeInfo != null) OnRealTimeInfo(sender, e); }

        public void BeginInit() { }

        /// <summary>
        /// Empty here, whereas AxHost's EndInit goes on to create the ActiveX control.
        /// </summary>
        public void EndInit() { }

        /// <summary>
        /// The channel that has the focus, counting from 1; the stand-in shows one picture.
        /// </summary>
        public int GetFocusChannel { get { return 1; } }

        public virtual int get_LiveOpen(int uid, string ip, int port, string user, string password)
        {
            return engine.Open(uid, new OcxStream(), ip, port, Timeout, "Status=Login success;", "Status=Login fail;",
                (u, info) => events.OnLiveInfo(u + 1, info), OcxEngine.LiveTime, user, password);
        }

        public virtual int get_LiveClose(int uid) { return engine.Close(uid); }
        public virtual int get_SetOverlayFlag(int flag) { return engine.Set(0, "OverlayFlag", flag); }
        public virtual int get_SetFocusRectFlag(int flag) { return engine.Set(0, "FocusRectFlag", flag); }
        public virtual int get_AudioOn(int uid) { return engine.Set(uid, "Audio", true); }
        public virtual int get_AudioOff(int uid) { return engine.Set(uid, "Audio", false); }
        public virtual int get_AudioOutOn(int uid) { return engine.Set(uid, "AudioOut", true); }
        public virtual int get_AudioOutOff(int uid) { return engine.Set(uid, "AudioOut", false); }
        public virtual int get_SetChannelTitle(int uid, string title) { return engine.Set(uid, "ChannelTitle", title); }
        public virtual int get_SetStreamFormat(int uid, string format) { return engine.Set(uid, "StreamFormat", format); }
        public virtual int get_SetResolution(int uid, string resolution) { return engine.Set(uid, "Resolution", resolution); }
        public virtual int get_DPTZOn(int uid, string scale) { return engine.Set(uid, "DPTZ", scale); }
        public virtual int get_DPTZOff(int uid, string scale) { return engine.Set(uid, "DPTZ", null); }
        public virtual int get_PTZOn(int uid) { return engine.Set(uid, "PTZ", true); }
        public virtual int get_PTZOff(int uid) { return engine.Set(uid, "PTZ", false); }
        public virtual int get_SetMobilePath(int uid, int path) { return engine.Set(uid, "MobilePath", path); }
        public virtual int get_SetSingleChannel(int uid, int channel) { return engine.Set(uid, "SingleChannel", channel); }
        public virtual int get_SetRtspPath(int uid, string path) { return engine.Set(uid, "RtspPath", path); }
        public virtual int get_SetDownloadPBConfig(int uid, int kind, int value1, int value2, int value3) { return engine.Set(uid, "DownloadPBConfig" + kind, new[] { value1, value2, value3 }); }
        public virtual int get_SetDownloadPBMode(int uid, int mode, int channel) { return engine.Set(uid, "DownloadPBMode", new[] { mode, channel }); }
        public virtual int get_SetFilePathName(int uid, int kind, string folder, string name) { return engine.Set(uid, "FilePathName" + kind, folder + name); }
        public virtual int get_SetObjectDetection(int uid, int cmd, int subChannel, int rectId, int pointCount, string xInfo, string yInfo, int r, int g, int b) { return engine.Set(uid, "ObjectDetection" + subChannel + "_" + rectId, new object[] { cmd, pointCount, xInfo, yInfo, Color.FromArgb(r, g, b) }); }

        /// <summary>
        /// Plays the recorder's channel from begin to end ("yyyy/MM/dd HH:mm:ss").
        /// </summary>
        public virtual int get_CGIDownloadPBOpen(int uid, string account, string password, string ip, int port, int channel, int mask, string begin, string end, int mode)
        {
            return OpenRange(uid, ip, port, begin, end, "Status=Playback success;", "Status=Playback fail;", "Status=No record data;", OcxEngine.PlaybackTime);
        }

        public virtual int get_CGIDownloadPBClose(int uid) { return engine.Close(uid); }

        public virtual int get_CGIDownloadPBControl(int uid, int cmd, int value1, int value2)
        {
            OcxStream stream = engine.Stream(uid);
            if (stream != null && Speeds.ContainsKey(cmd)) stream.Speed = Speeds[cmd];
            return 0;
        }

        public virtual int get_DownloadPBControl(int cmd, int value1, int value2) { return engine.Set(0, "DownloadPBControl", new[] { cmd, value1, value2 }); }

        /// <summary>
        /// Backs up the recorder's channels (mask) from begin to end into the file set by SetFilePathName.
        /// </summary>
        public virtual int get_BackupDataOpen(int uid, string account, string password, string ip, int port, int channel, int mask, string begin, string end, int mode)
        {
            return OpenRange(uid, ip, port, begin, end, "Status=Backup success;", "Status=Backup fail;", "Status=Backup No record data;", stream => null);
        }

        public virtual int get_BackupDataClose(int uid) { return engine.Close(uid); }

        public virtual int get_BackupDataPercent(int uid)
        {
            OcxStream stream = engine.Stream(uid);
            return stream != null && stream.Connected ? 100 : 0;
        }

        private int OpenRange(int uid, string ip, int port, string begin, string end, string success, string fail, string noData, System.Func<OcxStream, string> tick)
        {
            OcxStream stream = new OcxStream();
            if (!OcxEngine.Range(stream, begin, end))
            {
                engine.Close(uid);
                engine.Post(() => events.OnPlaybackInfo(uid + 1, noData));
                return 0;
            }
            return engine.Open(uid, stream, ip, port, Timeout, success, fail, (u, info) => events.OnPlaybackInfo(u + 1, info), tick);
        }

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
