/*
 * Delegate type for handlers taking a sender and an OnRButtonDown event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnRButtonDownEventHandler(object sender, _IVideoDecoderObjEvents_OnRButtonDownEvent e);
}
