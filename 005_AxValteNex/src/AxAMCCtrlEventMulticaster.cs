namespace AxValteNex
{
    /// <summary>
    /// ClassInterfaceType.None keeps COM from generating a class interface, so COM callers reach
    /// this object only through the event interface it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class AxAMCCtrlEventMulticaster : ValteNex._IAMCCtrlEvents
    {
        
        /// <summary>
        /// Every callback dereferences this field, so it must be set before the control can deliver
        /// events.
        /// </summary>
        private AxAMCCtrl parent;
        
        /// <summary>
        /// Parent must not be null; otherwise each incoming notification throws
        /// NullReferenceException.
        /// </summary>
        public AxAMCCtrlEventMulticaster(AxAMCCtrl parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// Each callback wraps its arguments in a new event object and forwards it unchanged; the
        /// methods are virtual so a subclass can intercept a notification before it is relayed.
        /// </summary>
        public virtual void OnLiveInfo(int uid, string info)
        {
            _IAMCCtrlEvents_OnLiveInfoEvent e = new _IAMCCtrlEvents_OnLiveInfoEvent(uid, info);
            // The hosting control is passed as sender, so application handlers see the control
            // rather than this relay object.
            this.parent.RaiseOnOnLiveInfo(this.parent, e);
        }
        
        public virtual void OnDownloadInfo(string info)
        {
            _IAMCCtrlEvents_OnDownloadInfoEvent e = new _IAMCCtrlEvents_OnDownloadInfoEvent(info);
            this.parent.RaiseOnOnDownloadInfo(this.parent, e);
        }
        
        public virtual void OnPlaybackInfo(int uid, string info)
        {
            _IAMCCtrlEvents_OnPlaybackInfoEvent e = new _IAMCCtrlEvents_OnPlaybackInfoEvent(uid, info);
            this.parent.RaiseOnOnPlaybackInfo(this.parent, e);
        }
        
        /// <summary>
        /// Button and coordinate values are forwarded as received, with no conversion to form
        /// coordinates.
        /// </summary>
        public virtual void OnMouseMove(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnMouseMoveEvent e = new _IAMCCtrlEvents_OnMouseMoveEvent(nButton, fx, fy);
            this.parent.RaiseOnOnMouseMove(this.parent, e);
        }
        
        public virtual void OnLButtonDown(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnLButtonDownEvent e = new _IAMCCtrlEvents_OnLButtonDownEvent(nButton, fx, fy);
            this.parent.RaiseOnOnLButtonDown(this.parent, e);
        }
        
        public virtual void OnLButtonDblClk(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnLButtonDblClkEvent e = new _IAMCCtrlEvents_OnLButtonDblClkEvent(nButton, fx, fy);
            this.parent.RaiseOnOnLButtonDblClk(this.parent, e);
        }
        
        public virtual void OnLButtonUp(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnLButtonUpEvent e = new _IAMCCtrlEvents_OnLButtonUpEvent(nButton, fx, fy);
            this.parent.RaiseOnOnLButtonUp(this.parent, e);
        }
        
        public virtual void OnOcxReady(int status)
        {
            _IAMCCtrlEvents_OnOcxReadyEvent e = new _IAMCCtrlEvents_OnOcxReadyEvent(status);
            this.parent.RaiseOnOnOcxReady(this.parent, e);
        }
        
        public virtual void OnEventInfo(int uid, string info)
        {
            _IAMCCtrlEvents_OnEventInfoEvent e = new _IAMCCtrlEvents_OnEventInfoEvent(uid, info);
            this.parent.RaiseOnOnEventInfo(this.parent, e);
        }
        
        public virtual void OnDevEventInfo(int uid, string info)
        {
            _IAMCCtrlEvents_OnDevEventInfoEvent e = new _IAMCCtrlEvents_OnDevEventInfoEvent(uid, info);
            this.parent.RaiseOnOnDevEventInfo(this.parent, e);
        }
        
        public virtual void OnRButtonDown(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnRButtonDownEvent e = new _IAMCCtrlEvents_OnRButtonDownEvent(nButton, fx, fy);
            this.parent.RaiseOnOnRButtonDown(this.parent, e);
        }
        
        public virtual void OnRButtonDblClk(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnRButtonDblClkEvent e = new _IAMCCtrlEvents_OnRButtonDblClkEvent(nButton, fx, fy);
            this.parent.RaiseOnOnRButtonDblClk(this.parent, e);
        }
        
        public virtual void OnRButtonUp(int nButton, int fx, int fy)
        {
            _IAMCCtrlEvents_OnRButtonUpEvent e = new _IAMCCtrlEvents_OnRButtonUpEvent(nButton, fx, fy);
            this.parent.RaiseOnOnRButtonUp(this.parent, e);
        }
        
        /// <summary>
        /// Same as the other mouse callbacks plus nHoverCH, passed through untouched.
        /// </summary>
        public virtual void OnMouseHover(int nButton, int fx, int fy, int nHoverCH)
        {
            _IAMCCtrlEvents_OnMouseHoverEvent e = new _IAMCCtrlEvents_OnMouseHoverEvent(nButton, fx, fy, nHoverCH);
            this.parent.RaiseOnOnMouseHover(this.parent, e);
        }
        
        /// <summary>
        /// Forwarded like OnLiveInfo; only the parameter names differ.
        /// </summary>
        public virtual void OnNattInfo(int theUid, string theInfo)
        {
            _IAMCCtrlEvents_OnNattInfoEvent e = new _IAMCCtrlEvents_OnNattInfoEvent(theUid, theInfo);
            this.parent.RaiseOnOnNattInfo(this.parent, e);
        }
        
        public virtual void OnRealTimeInfo(int theUid, string theInfo)
        {
            _IAMCCtrlEvents_OnRealTimeInfoEvent e = new _IAMCCtrlEvents_OnRealTimeInfoEvent(theUid, theInfo);
            this.parent.RaiseOnOnRealTimeInfo(this.parent, e);
        }
    }
}
