/*
 * Holds an HTTP request line, defaulting to GET / HTTP/1.1; ToString joins method, target and
 * protocol with spaces and ends the line with CRLF.
 */
namespace DraneFen.Protocol.Http.Define
{
    public class CQReqHeader {
        public string Protocol { get; set; }
        public string Query { get; set; }
        public string Method { get; set; }
        public CQReqHeader() {
            Method = "GET";
            Protocol = "HTTP/1.1";
            Query = "/";
        }
        public override string ToString() {
            string ret = string.Format("{0} {1} {2}\r\n", Method, Query, Protocol);
            return ret;
        }
    }
}
