/*
 * Delegate type for handlers taking a sender and an OnLButtonUp event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnLButtonUpEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonUpEvent e);
}
