namespace DraneFen.Protocol.RTCP
{
    /// <summary>
    /// An RTCP receiver report of a received stream (held by the recorder's stream state).
    /// </summary>
    public class CQRTCP_RR
    {
    }
}
