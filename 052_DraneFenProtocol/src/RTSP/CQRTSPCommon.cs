using System;
using System.Collections.Generic;
using System.Text;

namespace DraneFen.Protocol.RTSP
{
    /// <summary>
    /// The header fields that RTSP requests and answers share: CSeq, Session and every header by its name (any case).
    /// </summary>
    public class CQRTSPCommon
    {
        public CQRTSPCommon()
        {
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        public int CSeq { get; set; }
        /// <summary>
        /// The session id without its parameters (";timeout=..."); null when there is none.
        /// </summary>
        public string Session { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        /// <summary>
        /// The CSeq line and, when there is a session, its Session line, for an answer.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("CSeq: ").Append(CSeq).Append("\r\n");
            if (Session != null)
            {
                sb.Append("Session: ").Append(Session).Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
