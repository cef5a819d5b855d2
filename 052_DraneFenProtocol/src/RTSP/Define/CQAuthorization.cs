namespace DraneFen.Protocol.RTSP.Define
{
    /// <summary>
    /// RTSP authorization; its Types name how a source asks for credentials.
    /// </summary>
    public class CQAuthorization
    {
        public enum Types
        {
            Anonymous,
            Basic,
            Digest
        }
    }
}
