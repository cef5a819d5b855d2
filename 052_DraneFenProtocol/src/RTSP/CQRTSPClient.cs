namespace DraneFen.Protocol.RTSP
{
    /// <summary>
    /// The RTSP client; here only the states that its messages (CQRTSPClinetMessgae) report.
    /// </summary>
    public class CQRTSPClient
    {
        public enum ClinetStates
        {
            Close,
            Connect,
            Handshake,
            RecvData,
            Error
        }
    }
}
