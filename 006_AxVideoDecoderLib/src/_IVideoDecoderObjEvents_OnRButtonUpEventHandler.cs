/*
 * Delegate type for handlers taking a sender and an OnRButtonUp event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnRButtonUpEventHandler(object sender, _IVideoDecoderObjEvents_OnRButtonUpEvent e);
}
