using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


namespace DraneFen.Protocol.Http.Define
{
    public class CQAuth
    {
        public string UserName { get; set; }                      /* REQUIRED */
        public string Password { get; set; }                      /* REQUIRED */
        public string Uri { get; set; }                           /* REQUIRED */
        public string Nonce { get; set; }                         /* REQUIRED */
        public string Realm { get; set; }                         /* REQUIRED */
        public string Response { get; set; }                      /* REQUIRED */
        public string Method { get; set; }                        /* SHOULD */
        public string Qop { get; set; }                           /* with a challenge's qop */
        public string Nc { get; set; }                            /* with a challenge's qop */
        public string Cnonce { get; set; }                        /* with a challenge's qop */
        public AuthTypes Auth_Type { get; set; }
        /* Build a string that contains a Authorization-response.     */
        public string BuildResponse()
        {
            string cipher_string = "";

            /* Hash together the authentication parameters.                   */
            /* -- A1   = username + ":" + realm + ":" + passwd                */
            string A1 = this.UserName + ":" + this.Realm + ":" + this.Password;
            string md5Ha1 = CreateMD5Hash(A1);
            /* -- A2   = method + ":" + uri of client request                 */
            string A2 = this.Method + ":" + this.Uri;
            string md5Ha2 = CreateMD5Hash(A2);

            /* -- with qop, nonce count, client nonce and qop follow the nonce */
            cipher_string = CreateMD5Hash(md5Ha1 + ":" +
                 this.Nonce + ":" +
                 (string.IsNullOrEmpty(this.Qop) ? "" : this.Nc + ":" + this.Cnonce + ":" + this.Qop + ":") +
                md5Ha2
                );

            return cipher_string;
        }
        public string CreateMD5Hash(string input)
        {
            // Use input string to calculate MD5 hash
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// 가장 간단한 부분을 체크하다.
        /// (초기 Setup을 판단하는데 적합.)
        /// </summary>
        public AuthTypes PreCheck(string data)
        {
            AuthTypes ret = AuthTypes.Anonymous;

            //Basic
            //Digest
            //Authorization: Basic 
            string[] vs = data.Split(new string[] { " " }, StringSplitOptions.None);
            if (vs.Length >= 2)
            {
                switch (vs[0])
                {
                    case "Basic":
                        {
                            ret = AuthTypes.Basic;
                            break;
                        }
                    case "Digest":
                        {
                            ret = AuthTypes.Digest;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            return ret;
        }
    }
}
