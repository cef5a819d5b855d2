/*
 * Delegate type for handlers taking a sender and an OnRealTimeInfo event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnRealTimeInfoEventHandler(object sender, _IVideoDecoderObjEvents_OnRealTimeInfoEvent e);
}
