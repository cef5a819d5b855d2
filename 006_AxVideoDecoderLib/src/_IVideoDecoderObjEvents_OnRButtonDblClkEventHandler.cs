/*
 * Delegate type for handlers taking a sender and an OnRButtonDblClk event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnRButtonDblClkEventHandler(object sender, _IVideoDecoderObjEvents_OnRButtonDblClkEvent e);
}
