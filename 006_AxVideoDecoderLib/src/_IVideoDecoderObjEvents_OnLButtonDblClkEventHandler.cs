/*
 * Delegate type for handlers taking a sender and an OnLButtonDblClk event object.
 */
namespace AxVideoDecoderLib
{
    public delegate void _IVideoDecoderObjEvents_OnLButtonDblClkEventHandler(object sender, _IVideoDecoderObjEvents_OnLButtonDblClkEvent e);
}
