/*
 * Carries a button value and x and y positions in public, writable fields that the constructor
 * fills.
 */
namespace AxVideoDecoderLib
{
    public class _IVideoDecoderObjEvents_OnRButtonDownEvent
    {
        public int theButton;
        public int theXPos;
        public int theYPos;

        public _IVideoDecoderObjEvents_OnRButtonDownEvent(int theButton, int theXPos, int theYPos)
        {
            // The this prefix is needed because each parameter shadows its same-named field.
            this.theButton = theButton;
            this.theXPos = theXPos;
            this.theYPos = theYPos;
        }
    }
}
