namespace AxVideoDecoderLib
{
    /// <summary>
    /// Live status message keyed by theUid, such as "Status=Login success;".
    /// </summary>
    public class _IVideoDecoderObjEvents_OnLiveInfoEvent
    {
        public int theUid;
        public string theInfo;

        public _IVideoDecoderObjEvents_OnLiveInfoEvent(int theUid, string theInfo)
        {
            this.theUid = theUid;
            this.theInfo = theInfo;
        }
    }
}
