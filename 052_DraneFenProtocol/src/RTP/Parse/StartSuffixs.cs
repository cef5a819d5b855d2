namespace DraneFen.Protocol.RTP.Parse
{
    /// <summary>
    /// The start code written before each NAL unit of a frame.
    /// </summary>
    public enum StartSuffixs
    {
        /// <summary>
        /// 00 00 00 01
        /// </summary>
        Start4,
        /// <summary>
        /// 00 00 01
        /// </summary>
        Start3,
        /// <summary>
        /// No start code.
        /// </summary>
        None
    }
}
