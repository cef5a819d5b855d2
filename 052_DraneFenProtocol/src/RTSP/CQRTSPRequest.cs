using System;

namespace DraneFen.Protocol.RTSP
{
    /// <summary>
    /// An RTSP request as a server reads it: "METHOD url RTSP/1.0", its headers into CommonData (which must be set),
    /// then a body of Content-Length bytes.
    /// </summary>
    public class CQRTSPRequest
    {
        public CQRTSPCommon CommonData { get; set; }
        public string Method { get; set; }
        /// <summary>
        /// The request's absolute URL; null for another target ("*").
        /// </summary>
        public Uri URL { get; set; }
        public string Protocol { get; set; }
        /// <summary>
        /// The characters of the whole request, its body included.
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Reads the request at the start of data; false while its headers have not all come (Length is then 0).
        /// </summary>
        public bool Parse(string data)
        {
            Length = 0;
            int end = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (end < 0)
            {
                return false;
            }
            string[] lines = data.Substring(0, end).Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[] vs = lines[0].Split(' ');
            Method = vs[0];
            Uri url;
            URL = (vs.Length > 1 && Uri.TryCreate(vs[1], UriKind.Absolute, out url)) ? url : null;
            Protocol = vs.Length > 2 ? vs[2] : "";
            for (int i = 1; i < lines.Length; i++)
            {
                int colon = lines[i].IndexOf(':');
                if (colon > 0)
                {
                    CommonData.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
            }
            string value;
            int number;
            if (CommonData.Headers.TryGetValue("CSeq", out value) && int.TryParse(value, out number))
            {
                CommonData.CSeq = number;
            }
            if (CommonData.Headers.TryGetValue("Session", out value))
            {
                CommonData.Session = value.Split(';')[0].Trim();
            }
            Length = end + 4 + ((CommonData.Headers.TryGetValue("Content-Length", out value) && int.TryParse(value, out number)) ? number : 0);
            return true;
        }
    }
}
