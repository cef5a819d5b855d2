#pragma warning disable 1591

namespace VideoDecoderLib {
    
    
    /// <summary>
    /// ClassInterfaceType.None stops COM interop from generating a class interface, so the object
    /// is seen only through the interfaces it implements, and FHidden marks the type as hidden in
    /// type library browsers.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public sealed class _IVideoDecoderObjEvents_SinkHelper : _IVideoDecoderObjEvents {
        
        /// <summary>
        /// The constructor sets this to 0, and because it is public, code holding the helper can
        /// store an int here and read it back later.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Each delegate field pairs with the event method of the same name, and leaving a field
        /// null means that event is ignored.
        /// </summary>
        public _IVideoDecoderObjEvents_OnLiveInfoEventHandler m_OnLiveInfoDelegate;
        
        public _IVideoDecoderObjEvents_OnLButtonDownEventHandler m_OnLButtonDownDelegate;
        
        public _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler m_OnLButtonDblClkDelegate;
        
        public _IVideoDecoderObjEvents_OnLButtonUpEventHandler m_OnLButtonUpDelegate;
        
        public _IVideoDecoderObjEvents_OnMouseMoveEventHandler m_OnMouseMoveDelegate;
        
        public _IVideoDecoderObjEvents_OnRButtonDownEventHandler m_OnRButtonDownDelegate;
        
        public _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler m_OnRButtonDblClkDelegate;
        
        public _IVideoDecoderObjEvents_OnRButtonUpEventHandler m_OnRButtonUpDelegate;
        
        public _IVideoDecoderObjEvents_OnNattInfoEventHandler m_OnNattInfoDelegate;
        
        public _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler m_OnRealTimeInfoDelegate;
        
        public void OnLiveInfo(int a, string b) {
            // This null check makes an event with no handler harmless, because invoking a null
            // delegate would throw a NullReferenceException back to the caller.
            if ((this.m_OnLiveInfoDelegate != null)) {
                this.m_OnLiveInfoDelegate(a, b);
            }
            else {
            }
        }
        
        /// <summary>
        /// The three ints are forwarded in the same order a, b, c, and this class gives them no
        /// meaning.
        /// </summary>
        public void OnLButtonDown(int a, int b, int c) {
            if ((this.m_OnLButtonDownDelegate != null)) {
                this.m_OnLButtonDownDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnLButtonDblClk(int a, int b, int c) {
            if ((this.m_OnLButtonDblClkDelegate != null)) {
                this.m_OnLButtonDblClkDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnLButtonUp(int a, int b, int c) {
            if ((this.m_OnLButtonUpDelegate != null)) {
                this.m_OnLButtonUpDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnMouseMove(int a, int b, int c) {
            if ((this.m_OnMouseMoveDelegate != null)) {
                this.m_OnMouseMoveDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnRButtonDown(int a, int b, int c) {
            if ((this.m_OnRButtonDownDelegate != null)) {
                this.m_OnRButtonDownDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnRButtonDblClk(int a, int b, int c) {
            if ((this.m_OnRButtonDblClkDelegate != null)) {
                this.m_OnRButtonDblClkDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnRButtonUp(int a, int b, int c) {
            if ((this.m_OnRButtonUpDelegate != null)) {
                this.m_OnRButtonUpDelegate(a, b, c);
            }
            else {
            }
        }
        
        public void OnNattInfo(int a, string b) {
            if ((this.m_OnNattInfoDelegate != null)) {
                this.m_OnNattInfoDelegate(a, b);
            }
            else {
            }
        }
        
        /// <summary>
        /// OnRealTimeInfo works like OnLiveInfo: the int and the string go through untouched, so a
        /// null string reaches the handler as null.
        /// </summary>
        public void OnRealTimeInfo(int a, string b) {
            if ((this.m_OnRealTimeInfoDelegate != null)) {
                this.m_OnRealTimeInfoDelegate(a, b);
            }
            else {
            }
        }
        
        /// <summary>
        /// The constructor is internal, so only code in this assembly can create the helper, and it
        /// explicitly resets every field to the default value for an int or a delegate reference.
        /// </summary>
        internal _IVideoDecoderObjEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnLiveInfoDelegate = null;
            this.m_OnLButtonDownDelegate = null;
            this.m_OnLButtonDblClkDelegate = null;
            this.m_OnLButtonUpDelegate = null;
            this.m_OnMouseMoveDelegate = null;
            this.m_OnRButtonDownDelegate = null;
            this.m_OnRButtonDblClkDelegate = null;
            this.m_OnRButtonUpDelegate = null;
            this.m_OnNattInfoDelegate = null;
            this.m_OnRealTimeInfoDelegate = null;
        }
    }
}
#pragma warning restore 1591
