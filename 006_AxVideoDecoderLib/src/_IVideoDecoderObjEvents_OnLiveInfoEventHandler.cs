/*
 * Delegate type for handlers taking a sender and an OnLiveInfo event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnLiveInfoEventHandler(object sender, _IVideoDecoderObjEvents_OnLiveInfoEvent e);
}
