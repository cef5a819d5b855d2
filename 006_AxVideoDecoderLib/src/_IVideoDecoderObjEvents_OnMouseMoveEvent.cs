namespace AxVideoDecoderLib
{
    /// <summary>
    /// Mouse-move data: the buttons held and the position in the control's pixels.
    /// </summary>
    public class _IVideoDecoderObjEvents_OnMouseMoveEvent
    {
        public int theButton;
        public int theXPos;
        public int theYPos;

        public _IVideoDecoderObjEvents_OnMouseMoveEvent(int theButton, int theXPos, int theYPos)
        {
            this.theButton = theButton;
            this.theXPos = theXPos;
            this.theYPos = theYPos;
        }
    }
}
