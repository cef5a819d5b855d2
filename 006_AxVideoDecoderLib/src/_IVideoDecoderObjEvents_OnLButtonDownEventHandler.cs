/*
 * Delegate type for handlers taking a sender and an OnLButtonDown event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnLButtonDownEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonDownEvent e);
}
