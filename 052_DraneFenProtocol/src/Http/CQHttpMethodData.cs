/*
 * Holds a request's method name, account, password and authentication type as plain settable
 * properties.
 */
namespace DraneFen.Protocol.Http {
    public class CQHttpMethodData {
        public string Method
        {
            get;
            set;
        }
        public string Account
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
        public DraneFen.Protocol.Http.Define.AuthTypes Auth
        {
            get;
            set;
        }
    }
}
