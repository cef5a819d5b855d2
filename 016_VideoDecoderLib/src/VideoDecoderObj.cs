namespace VideoDecoderLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of the control: its methods and its events under one type.
    /// </summary>
    [ComImport()]
    [Guid("9ECD6342-87A7-4EF5-8C28-DBA22A8F517B")]
    [CoClass(typeof(VideoDecoderObjClass))]
    public interface VideoDecoderObj : IVideoDecoderObj, _IVideoDecoderObjEvents_Event
    {
    }

    /// <summary>
    /// The events of _IVideoDecoderObjEvents as .NET events, one per delegate.
    /// </summary>
    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _IVideoDecoderObjEvents_Event
    {
        event _IVideoDecoderObjEvents_OnLiveInfoEventHandler OnLiveInfo;
        event _IVideoDecoderObjEvents_OnLButtonDownEventHandler OnLButtonDown;
        event _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler OnLButtonDblClk;
        event _IVideoDecoderObjEvents_OnLButtonUpEventHandler OnLButtonUp;
        event _IVideoDecoderObjEvents_OnMouseMoveEventHandler OnMouseMove;
        event _IVideoDecoderObjEvents_OnRButtonDownEventHandler OnRButtonDown;
        event _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler OnRButtonDblClk;
        event _IVideoDecoderObjEvents_OnRButtonUpEventHandler OnRButtonUp;
        event _IVideoDecoderObjEvents_OnNattInfoEventHandler OnNattInfo;
        event _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler OnRealTimeInfo;
    }
}
