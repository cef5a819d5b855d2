/*
 * Delegate type for handlers taking a sender and an OnNattInfo event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnNattInfoEventHandler(object sender, _IVideoDecoderObjEvents_OnNattInfoEvent e);
}
