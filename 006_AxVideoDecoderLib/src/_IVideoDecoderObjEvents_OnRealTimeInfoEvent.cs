/*
 * Carries a uid and an info string in public, writable fields.
 */
namespace AxVideoDecoderLib
{
    public class _IVideoDecoderObjEvents_OnRealTimeInfoEvent
    {
        public int theUid;
        public string theInfo;

        public _IVideoDecoderObjEvents_OnRealTimeInfoEvent(int theUid, string theInfo)
        {
            // The this prefix is needed because the parameters shadow the same-named fields.
            this.theUid = theUid;
            this.theInfo = theInfo;
        }
    }
}
