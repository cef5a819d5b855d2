/*
 * Declares the managed interop surface for a COM video decoder component: a creatable class whose
 * extern members forward each call to the registered COM object, an IDispatch event interface that
 * the component calls back through, and the delegate types behind the managed events. A caller
 * creates VideoDecoderObjClass, attaches handlers to its events, and then invokes the get_
 * members. Every get_ member except get_SetOCXID takes an int theUid first and passes it to the
 * component unchanged. Strings cross the boundary as BSTRs. Results come back as ints, or as BSTRs
 * for the two Get*Info members. No member has a managed body, so the runtime routes every call to
 * the COM object.
 */
namespace VideoDecoderLib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnLiveInfo.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnLiveInfoEventHandler([System.Runtime.InteropServices.InAttribute()] int theUid, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string theInfo);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnLButtonDown.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnLButtonDownEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnLButtonDblClk.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnLButtonUp.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnLButtonUpEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnMouseMove.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnMouseMoveEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnNattInfo.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnNattInfoEventHandler([System.Runtime.InteropServices.InAttribute()] int theUid, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string theInfo);
    
    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnRButtonDblClk.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);

    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnRButtonDown. Its parameter types and
    /// order must stay identical to DispId 6 on the event interface so the runtime's sink can
    /// forward the call. ComVisible(false) keeps the delegate out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnRButtonDownEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);

    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnRButtonUp. It mirrors DispId 8 with
    /// the same three ints (button, X and Y) as the other mouse delegates.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnRButtonUpEventHandler([System.Runtime.InteropServices.InAttribute()] int theButton, [System.Runtime.InteropServices.InAttribute()] int theXPos, [System.Runtime.InteropServices.InAttribute()] int theYPos);

    /// <summary>
    /// Delegate definition of method _IVideoDecoderObjEvents.OnRealTimeInfo. theInfo arrives as a
    /// BSTR and is converted to a managed string before any handler runs.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler([System.Runtime.InteropServices.InAttribute()] int theUid, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string theInfo);

    /// <summary>
    /// ComImport with this Guid makes new VideoDecoderObjClass() ask COM to create the class
    /// registered under that CLSID; if nothing is registered there, construction throws a
    /// COMException. ClassInterfaceType.None means no class interface is generated.
    /// ComSourceInterfaces ties the extern events below to _IVideoDecoderObjEvents, so subscribing
    /// connects a sink to the component's connection point. The TypeLibType flags mark the class as
    /// creatable and as a control.
    /// </summary>
    [ComImport()]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(_IVideoDecoderObjEvents))]
    [Guid("51E7B612-8D5F-4367-84AD-83CA8CAB2848")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    public class VideoDecoderObjClass : IVideoDecoderObj, VideoDecoderObj, _IVideoDecoderObjEvents_Event
    {
        /// <summary>
        /// Sends IP, port, username and password for theUid in one call; all three strings are
        /// marshaled as BSTRs. SpecialName and the get_ prefix expose a parameterized property
        /// getter, so callers invoke it like a method and read back an int whose meaning is set by
        /// the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(1)]
        public virtual extern int get_LiveOpen([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theIp, [In()] int thePort, [In()] [MarshalAs(UnmanagedType.BStr)] string theUsername, [In()] [MarshalAs(UnmanagedType.BStr)] string thePassword);

        /// <summary>
        /// Takes only theUid, so the component alone decides what is closed for that id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(2)]
        public virtual extern int get_LiveClose([In()] int theUid);

        /// <summary>
        /// The transfer method is passed as free text; nothing on the managed side checks its value
        /// before it reaches the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(3)]
        public virtual extern int get_SetTransferMethod([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theTransfermethod);

        /// <summary>
        /// Same shape as get_SetTransferMethod: an id plus one BSTR, with the int result returned
        /// as-is.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(4)]
        public virtual extern int get_SetStreamFormat([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theStreamformat);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(5)]
        public virtual extern int get_SetResolution([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theResolution);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(6)]
        public virtual extern int get_SetMobilePath([In()] int theUid, [In()] int theMobilepath);

        /// <summary>
        /// get_AudioOn and get_AudioOff (DispIds 7 and 8) take only theUid and carry no state on
        /// the managed side. Any on/off tracking lives in the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(7)]
        public virtual extern int get_AudioOn([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(8)]
        public virtual extern int get_AudioOff([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(9)]
        public virtual extern int get_SetOverlayFlag([In()] int theUid, [In()] int theFlag);

        /// <summary>
        /// theKind is passed through untouched, and the three colour ints are not clamped to any
        /// range here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(10)]
        public virtual extern int get_SetRGBColor([In()] int theUid, [In()] int theKind, [In()] int theRColor, [In()] int theGColor, [In()] int theBColor);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(11)]
        public virtual extern int get_SetChannelTitle([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theChannelTitle);

        /// <summary>
        /// Both ints reach the component unchanged; a zero or negative count or delay gets no
        /// managed-side handling.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(12)]
        public virtual extern int get_SetAutoRelogin([In()] int theUid, [In()] int theCount, [In()] int theMillisecond);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(13)]
        public virtual extern int get_ShowErrorMsg([In()] int theUid, [In()] int theMsgKind, [In()] int theFlag);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(14)]
        public virtual extern int get_SetRtspPath([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theRtspPath);

        /// <summary>
        /// get_DecodeOn and get_DecodeOff form another pair keyed only by theUid, like the audio
        /// pair.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(15)]
        public virtual extern int get_DecodeOn([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(16)]
        public virtual extern int get_DecodeOff([In()] int theUid);

        /// <summary>
        /// get_SetTimeout and get_SetReceiveBufferSize share the (uid, type, value) shape; theType
        /// selects what the value applies to inside the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(17)]
        public virtual extern int get_SetTimeout([In()] int theUid, [In()] int theType, [In()] int theTimeout);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(18)]
        public virtual extern int get_SetReceiveBufferSize([In()] int theUid, [In()] int theType, [In()] int theRecvBufSize);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(19)]
        public virtual extern int get_SetFolderPath([In()] int theUid, [In()] int theType, [In()] [MarshalAs(UnmanagedType.BStr)] string theFolderpath);

        /// <summary>
        /// theFilepath is handed over as a BSTR and theFormat as an int; the component performs the
        /// file write.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(20)]
        public virtual extern int get_SaveCurrentImage([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theFilepath, [In()] int theFormat);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(21)]
        public virtual extern int get_SetCacheTime([In()] int theUid, [In()] int theCachetime);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(22)]
        public virtual extern int get_SetIPPort([In()] int theUid, [In()] int theType, [In()] [MarshalAs(UnmanagedType.BStr)] string theIp, [In()] int thePort);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(23)]
        public virtual extern int get_SetSingleChannel([In()] int theUid, [In()] int theChannel);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(24)]
        public virtual extern int get_Release([In()] int theUid);

        /// <summary>
        /// The only get_ member without a theUid argument, so its setting is not tied to a single
        /// id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(25)]
        public virtual extern int get_SetOCXID([In()] int theOCXID);

        /// <summary>
        /// Four untyped int parameters are forwarded in order. Swapping arguments compiles fine but
        /// changes what the component receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(26)]
        public virtual extern int get_SetLiveConfig([In()] int theUid, [In()] int theParam1, [In()] int theParam2, [In()] int theParam3, [In()] int theParam4);

        /// <summary>
        /// Ten arguments are forwarded positionally. The point coordinates travel as two BSTRs
        /// (theXInfo and theYInfo) next to thePointCount, so keeping the three consistent is the
        /// caller's job.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(27)]
        public virtual extern int get_SetObjectDetection([In()] int theUid, [In()] int theCmd, [In()] int theSubChannel, [In()] int theRectId, [In()] int thePointCount, [In()] [MarshalAs(UnmanagedType.BStr)] string theXInfo, [In()] [MarshalAs(UnmanagedType.BStr)] string theYInfo, [In()] int theRColor, [In()] int theGColor, [In()] int theBColor);

        /// <summary>
        /// Combines the connection details that get_LiveOpen, get_SetTransferMethod and
        /// get_SetRtspPath take separately into one call with seven arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(28)]
        public virtual extern int get_MetaDataOpen([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theIp, [In()] int thePort, [In()] [MarshalAs(UnmanagedType.BStr)] string theUsername, [In()] [MarshalAs(UnmanagedType.BStr)] string thePassword, [In()] [MarshalAs(UnmanagedType.BStr)] string theTransfermethod, [In()] [MarshalAs(UnmanagedType.BStr)] string theRtspPath);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(29)]
        public virtual extern int get_MetaDataClose([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(30)]
        public virtual extern int get_SetBitmapInfo([In()] int theUid, [In()] int theType, [In()] [MarshalAs(UnmanagedType.BStr)] string theBitmapPath, [In()] int theBitmapWidth, [In()] int theBitmapHeight);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(31)]
        public virtual extern int get_SetParameter([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theUsername, [In()] [MarshalAs(UnmanagedType.BStr)] string thePassword, [In()] [MarshalAs(UnmanagedType.BStr)] string theUrl);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(32)]
        public virtual extern int get_IVSOn([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(33)]
        public virtual extern int get_IVSOff([In()] int theUid);

        /// <summary>
        /// The member name is kept exactly as declared, because it must match the component's
        /// member at DispId 34.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(34)]
        public virtual extern int get_Destory([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(35)]
        public virtual extern int get_SetDeviceCmd([In()] int theUid, [In()] int theCmd);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(36)]
        public virtual extern int get_CheckDeviceOnLineOn([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theServerName, [In()] int thePort);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(37)]
        public virtual extern int get_CheckDeviceOnLineOff([In()] int theUid);

        /// <summary>
        /// Twelve positional parameters mixing ints and BSTRs. The call blocks until the component
        /// returns, so any wait governed by theTimeout happens on the calling thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(38)]
        public virtual extern int get_NATSocket_HostNameConnect([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theTargetHostName, [In()] int theTargetPort, [In()] int theTimeout, [In()] [MarshalAs(UnmanagedType.BStr)] string theAccount, [In()] [MarshalAs(UnmanagedType.BStr)] string thePassword, [In()] [MarshalAs(UnmanagedType.BStr)] string thePhoneTokenID, [In()] int theIsSettingMode, [In()] [MarshalAs(UnmanagedType.BStr)] string theCAPTCHAInput, [In()] [MarshalAs(UnmanagedType.BStr)] string theCAPTCHAKey, [In()] [MarshalAs(UnmanagedType.BStr)] string theDefaultServerAddr, [In()] int theConnectType);

        /// <summary>
        /// The result is an int like the other members; the component defines what it holds for
        /// theTargetHostName.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(39)]
        public virtual extern int get_NATSocket_GetVirtualServerPortForHostName([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theTargetHostName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(40)]
        public virtual extern int get_NATSocket_CloseAllNATSocket([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(41)]
        public virtual extern int get_NATSocket_CloseNATSocketForHostName([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theTargetHostName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(42)]
        public virtual extern int get_NATSocket_SetMACAddress([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theMACAddress);

        /// <summary>
        /// The returned BSTR is converted to a managed string, and the marshaler frees the native
        /// copy, so the caller holds only the managed string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(43)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_GetNattInfo([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(44)]
        public virtual extern int get_GetOpenFileName([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theTitle);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(45)]
        public virtual extern int get_SetEaZyInfo([In()] int theUid, [In()] int theType, [In()] [MarshalAs(UnmanagedType.BStr)] string theInfo);

        /// <summary>
        /// Sends theInfo in and returns a BSTR, which is converted and freed the same way as in
        /// get_GetNattInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(46)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_GetEaZyInfo([In()] int theUid, [In()] int theType, [In()] [MarshalAs(UnmanagedType.BStr)] string theInfo);

        /// <summary>
        /// Username, password and the CGI URL go to the component as three BSTRs in this order.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(47)]
        public virtual extern int get_SendCgiUrl([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theUsername, [In()] [MarshalAs(UnmanagedType.BStr)] string thePassword, [In()] [MarshalAs(UnmanagedType.BStr)] string theCgiUrl);

        /// <summary>
        /// get_AudioOutOn and get_AudioOutOff have the same shape as the get_AudioOn pair but use
        /// their own DispIds, 48 and 49.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(48)]
        public virtual extern int get_AudioOutOn([In()] int theUid);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(49)]
        public virtual extern int get_AudioOutOff([In()] int theUid);

        /// <summary>
        /// The runtime supplies add and remove for these extern events through the
        /// ComSourceInterfaces link. Adding a handler subscribes a sink to the component, and the
        /// handler then runs whenever the component invokes OnLiveInfo.
        /// </summary>
        public virtual extern event _IVideoDecoderObjEvents_OnLiveInfoEventHandler OnLiveInfo;
        /// <summary>
        /// The mouse events all pass a button value plus X and Y positions as raw ints; nothing is
        /// converted on the managed side.
        /// </summary>
        public virtual extern event _IVideoDecoderObjEvents_OnLButtonDownEventHandler OnLButtonDown;
        public virtual extern event _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler OnLButtonDblClk;
        public virtual extern event _IVideoDecoderObjEvents_OnLButtonUpEventHandler OnLButtonUp;
        public virtual extern event _IVideoDecoderObjEvents_OnMouseMoveEventHandler OnMouseMove;
        public virtual extern event _IVideoDecoderObjEvents_OnRButtonDownEventHandler OnRButtonDown;
        public virtual extern event _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler OnRButtonDblClk;
        public virtual extern event _IVideoDecoderObjEvents_OnRButtonUpEventHandler OnRButtonUp;
        /// <summary>
        /// Receives the uid and a string from the component, like OnLiveInfo, through its own
        /// DispId 9.
        /// </summary>
        public virtual extern event _IVideoDecoderObjEvents_OnNattInfoEventHandler OnNattInfo;
        /// <summary>
        /// The last event on the source interface; its handler receives the uid and a BSTR
        /// converted to a managed string.
        /// </summary>
        public virtual extern event _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler OnRealTimeInfo;
    }

    /// <summary>
    /// Dispatch-only source interface that the component calls into. Each event is raised through
    /// IDispatch::Invoke with the DispId below, so those numbers decide which managed member runs.
    /// Changing a DispId or parameter list here breaks the match with the component's events.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("59BF2E94-6926-4DE7-9428-13010728719F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IVideoDecoderObjEvents
    {
        /// <summary>
        /// DispId 1. The component passes an id and a BSTR, and the sink converts the BSTR to a
        /// managed string before calling the OnLiveInfo handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void OnLiveInfo([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theInfo);

        /// <summary>
        /// DispIds 2 to 8 share one signature of three ints. Handlers for the left and right button
        /// events can be told apart only by which event they are attached to, not by their
        /// arguments' types.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void OnLButtonDown([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void OnLButtonDblClk([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void OnLButtonUp([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        /// <summary>
        /// DispId 5 uses the same signature as the button events, with theButton supplied even for
        /// plain movement.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OnMouseMove([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void OnRButtonDown([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void OnRButtonDblClk([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void OnRButtonUp([In()] int theButton, [In()] int theXPos, [In()] int theYPos);

        /// <summary>
        /// DispId 9 carries an id and a BSTR, matching OnLiveInfo's signature under a different
        /// DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        void OnNattInfo([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theInfo);

        /// <summary>
        /// DispId 10. Like DispIds 1 and 9, it delivers a uid with a string converted from a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        void OnRealTimeInfo([In()] int theUid, [In()] [MarshalAs(UnmanagedType.BStr)] string theInfo);
    }
}
