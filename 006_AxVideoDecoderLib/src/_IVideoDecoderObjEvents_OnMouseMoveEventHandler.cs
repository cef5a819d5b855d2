/*
 * Delegate type for handlers taking a sender and an OnMouseMove event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnMouseMoveEventHandler(object sender, _IVideoDecoderObjEvents_OnMouseMoveEvent e);
}
