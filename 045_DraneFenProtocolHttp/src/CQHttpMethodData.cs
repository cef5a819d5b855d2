/*
 * Per-URL settings returned by IsSupportMethod: the credentials and authentication scheme a
 * request is checked against.
 */
namespace DraneFen.Protocol.Http
{
    public class CQHttpMethodData
    {
        public string Method { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public DraneFen.Protocol.Http.Define.AuthTypes Auth { get; set; }
           
    }
}
