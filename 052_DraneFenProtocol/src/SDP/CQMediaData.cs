namespace DraneFen.Protocol.SDP
{
    /// <summary>
    /// Media entry whose RTPmap starts non-null, so callers can set its fields directly.
    /// </summary>
    public class CQMediaData
    {
        public CQMediaData()
        {
            RTPmap = new CQrtpmap_data();
        }
        public CQrtpmap_data RTPmap
        {
            get;
            set;
        }
        /// <summary>
        /// The medium's kind, the media name of its "m=" line.
        /// </summary>
        public media_data.types Type
        {
            get;
            set;
        }


    }
}
