/*
 * Declares the managed binding of one COM dual interface so .NET code can drive an external
 * component through a runtime callable wrapper. Nothing here is implemented in managed code: a
 * caller gets this interface by casting a COM object that answers QueryInterface for the declared
 * GUID. Each of the 49 members takes only by-value int and BSTR inputs. Under default interop
 * rules, each returns the COM method's retval as an int or string, and a failing HRESULT is
 * rethrown as a COMException. Every member except get_SetOCXID takes theUid first, so one integer
 * key threads through a sequence of calls.
 */
namespace VideoDecoderLib
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// ComImport tells the runtime the type is defined by the COM component, and the GUID is the
    /// interface ID requested when a COM object is cast to this type. With no InterfaceType
    /// attribute, a ComImport interface is treated as dual, so early-bound calls go through vtable
    /// slots in declaration order after the seven IUnknown and IDispatch entries. That puts
    /// get_LiveOpen in slot 7 and get_AudioOutOff in slot 55. Inserting, removing or reordering
    /// members shifts every later slot and sends calls to the wrong native method, even if the
    /// DispIds stay correct.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    [System.Runtime.InteropServices.GuidAttribute("9ECD6342-87A7-4EF5-8C28-DBA22A8F517B")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface IVideoDecoderObj
    {
        /// <summary>
        /// DispIds must match the type library exactly. Late-bound callers dispatch by these
        /// numbers, not by member name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        int get_LiveOpen([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theIp, [System.Runtime.InteropServices.In()]int thePort, 
                 [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theUsername, 
                 [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePassword);
        
        /// <summary>
        /// Without PreserveSig, the int returned here is the native method's out-retval value, not
        /// the HRESULT. The marshaler checks the HRESULT itself, so a failure arrives as an
        /// exception and no return value is produced.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        int get_LiveClose([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// The managed string is copied into a newly allocated BSTR for the duration of the call
        /// and freed afterwards, so the component must copy the text if it needs it after
        /// returning. A null string is passed as a null BSTR, and how that is treated is decided on
        /// the native side.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3)]
        int get_SetTransferMethod([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTransfermethod);
        
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        int get_SetStreamFormat([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theStreamformat);
        
        [System.Runtime.InteropServices.DispIdAttribute(5)]
        int get_SetResolution([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theResolution);
        
        /// <summary>
        /// theMobilepath is an int, unlike the string path arguments of get_SetRtspPath and
        /// get_SetFolderPath. The interop layer passes the value through unchanged and applies no
        /// range check.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        int get_SetMobilePath([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theMobilepath);
        
        [System.Runtime.InteropServices.DispIdAttribute(7)]
        int get_AudioOn([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(8)]
        int get_AudioOff([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(9)]
        int get_SetOverlayFlag([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theFlag);
        
        /// <summary>
        /// The four ints after theUid are passed positionally with no managed validation, so the
        /// color channels must follow theKind in R, G, B order. Swapping them still compiles
        /// because all of them share the int type.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(10)]
        int get_SetRGBColor([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theKind, 
                    [System.Runtime.InteropServices.In()]int theRColor, [System.Runtime.InteropServices.In()]int theGColor, [System.Runtime.InteropServices.In()]int theBColor);
        
        [System.Runtime.InteropServices.DispIdAttribute(11)]
        int get_SetChannelTitle([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theChannelTitle);
        
        [System.Runtime.InteropServices.DispIdAttribute(12)]
        int get_SetAutoRelogin([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theCount, 
                       [System.Runtime.InteropServices.In()]int theMillisecond);
        
        /// <summary>
        /// Both theMsgKind and theFlag are plain ints forwarded as they are; any meaning attached
        /// to particular values is defined by the component.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(13)]
        int get_ShowErrorMsg([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theMsgKind, 
                     [System.Runtime.InteropServices.In()]int theFlag);
        
        [System.Runtime.InteropServices.DispIdAttribute(14)]
        int get_SetRtspPath([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theRtspPath);
        
        [System.Runtime.InteropServices.DispIdAttribute(15)]
        int get_DecodeOn([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(16)]
        int get_DecodeOff([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// A type selector precedes the value it applies to here, and the same pattern recurs in
        /// get_SetReceiveBufferSize and get_SetFolderPath. Because both arguments are ints, mixing
        /// up their order is not caught at compile time.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(17)]
        int get_SetTimeout([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, 
                   [System.Runtime.InteropServices.In()]int theTimeout);
        
        [System.Runtime.InteropServices.DispIdAttribute(18)]
        int get_SetReceiveBufferSize([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         int theType, [System.Runtime.InteropServices.In()]int theRecvBufSize);
        
        [System.Runtime.InteropServices.DispIdAttribute(19)]
        int get_SetFolderPath([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, 
                      [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theFolderpath);
        
        /// <summary>
        /// The target path crosses as a BSTR and theFormat as an int. Any file written is produced
        /// by the component, and the interop layer does not check that the path exists.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(20)]
        int get_SaveCurrentImage([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theFilepath, [System.Runtime.InteropServices.In()]int theFormat);
        
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        int get_SetCacheTime([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theCachetime);
        
        [System.Runtime.InteropServices.DispIdAttribute(22)]
        int get_SetIPPort([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theIp, 
                   [System.Runtime.InteropServices.In()]int thePort);
        
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        int get_SetSingleChannel([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theChannel);
        
        [System.Runtime.InteropServices.DispIdAttribute(24)]
        int get_Release([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// This is the only member whose first parameter is not theUid; its single int is passed
        /// straight to the native method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(25)]
        int get_SetOCXID([System.Runtime.InteropServices.In()]int theOCXID);
        
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        int get_SetLiveConfig([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theParam1, 
                      [System.Runtime.InteropServices.In()]int theParam2, [System.Runtime.InteropServices.In()]int theParam3, [System.Runtime.InteropServices.In()]int theParam4);
        
        /// <summary>
        /// Ten parameters cross in this exact order: five ints, then BSTRs for theXInfo and
        /// theYInfo, then three color ints. The content of the two strings is not checked here, so
        /// any text, including an empty string, reaches the component unchanged alongside
        /// thePointCount.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(27)]
        int get_SetObjectDetection([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theCmd, 
                       [System.Runtime.InteropServices.In()]int theSubChannel, [System.Runtime.InteropServices.In()]int theRectId, 
                       [System.Runtime.InteropServices.In()]int thePointCount, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theXInfo, 
                       [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theYInfo, 
                       [System.Runtime.InteropServices.In()]int theRColor, [System.Runtime.InteropServices.In()]int theGColor, [System.Runtime.InteropServices.In()]int theBColor);
        
        /// <summary>
        /// Seven inputs cross here: theUid, an int port placed between the address and the
        /// credentials, and five BSTRs. Each string is marshaled independently, so any one of them
        /// may be null without affecting the conversion of the others.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(28)]
        int get_MetaDataOpen([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theIp, 
                      [System.Runtime.InteropServices.In()]int thePort, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theUsername, 
                      [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePassword, 
                      [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTransfermethod, 
                      [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theRtspPath);
        
        [System.Runtime.InteropServices.DispIdAttribute(29)]
        int get_MetaDataClose([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(30)]
        int get_SetBitmapInfo([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, 
                      [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theBitmapPath, 
                      [System.Runtime.InteropServices.In()]int theBitmapWidth, [System.Runtime.InteropServices.In()]int theBitmapHeight);
        
        /// <summary>
        /// The three strings are converted to separate BSTRs in the listed order, and the marshaler
        /// frees them after the call returns.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(31)]
        int get_SetParameter([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theUsername, 
              [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePassword, 
              [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theUrl);
        
        [System.Runtime.InteropServices.DispIdAttribute(32)]
        int get_IVSOn([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(33)]
        int get_IVSOff([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// The native call is bound through vtable slot 40 for early binding or DispId 34 for late
        /// binding, so renaming this managed method does not change which native method an
        /// early-bound call reaches.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34)]
        int get_Destory([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(35)]
        int get_SetDeviceCmd([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theCmd);
        
        [System.Runtime.InteropServices.DispIdAttribute(36)]
        int get_CheckDeviceOnLineOn([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theServerName, 
                         [System.Runtime.InteropServices.In()]int thePort);
        
        [System.Runtime.InteropServices.DispIdAttribute(37)]
        int get_CheckDeviceOnLineOff([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// Twelve parameters alternate between ints and BSTRs, so this order must match the native
        /// signature exactly. theTargetPort and theTimeout sit next to each other as ints and would
        /// swap silently if reordered.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(38)]
        int get_NATSocket_HostNameConnect([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTargetHostName, 
                          [System.Runtime.InteropServices.In()]int theTargetPort, [System.Runtime.InteropServices.In()]int theTimeout, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theAccount, 
                          [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePassword, 
                          [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePhoneTokenID, 
                          [System.Runtime.InteropServices.In()]int theIsSettingMode, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theCAPTCHAInput, 
                          [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theCAPTCHAKey, 
                          [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theDefaultServerAddr, 
                          [System.Runtime.InteropServices.In()]int theConnectType);
        
        [System.Runtime.InteropServices.DispIdAttribute(39)]
        int get_NATSocket_GetVirtualServerPortForHostName([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTargetHostName);
        
        [System.Runtime.InteropServices.DispIdAttribute(40)]
        int get_NATSocket_CloseAllNATSocket([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(41)]
        int get_NATSocket_CloseNATSocketForHostName([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTargetHostName);
        
        [System.Runtime.InteropServices.DispIdAttribute(42)]
        int get_NATSocket_SetMACAddress([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theMACAddress);
        
        /// <summary>
        /// The marshaler converts the returned BSTR to a managed string and frees it, so the caller
        /// owns only the managed copy. A null BSTR comes back as null, and a failing HRESULT throws
        /// before any string is produced.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(43)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string get_GetNattInfo([System.Runtime.InteropServices.In()]int theUid);
        
        [System.Runtime.InteropServices.DispIdAttribute(44)]
        int get_GetOpenFileName([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theTitle);
        
        [System.Runtime.InteropServices.DispIdAttribute(45)]
        int get_SetEaZyInfo([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, 
                    [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theInfo);
        
        /// <summary>
        /// The return value is handled the same way as in get_GetNattInfo, but theInfo is also sent
        /// in, so text travels both ways through separate BSTRs.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(46)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string get_GetEaZyInfo([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]int theType, 
                       [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theInfo);
        
        [System.Runtime.InteropServices.DispIdAttribute(47)]
        int get_SendCgiUrl([System.Runtime.InteropServices.In()]int theUid, [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theUsername, 
               [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string thePassword, 
               [System.Runtime.InteropServices.In()]
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string theCgiUrl);
        
        /// <summary>
        /// Like the other On/Off pairs for audio, decode, IVS and the online check, this takes only
        /// theUid. The interface holds no state between the two calls of a pair, so any on/off
        /// state lives in the component.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(48)]
        int get_AudioOutOn([System.Runtime.InteropServices.In()]int theUid);
        
        /// <summary>
        /// This is the final member, at DispId 49 and vtable slot 55. New members belong after it
        /// so that every earlier slot keeps its position.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(49)]
        int get_AudioOutOff([System.Runtime.InteropServices.In()]int theUid);
    }
}
