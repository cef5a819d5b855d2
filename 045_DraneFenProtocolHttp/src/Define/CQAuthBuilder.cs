/*
 * Turns a server's WWW-Authenticate challenge into an Authorization request header. Build reads
 * the challenge, fills the inherited fields and stores the credential in m_Auth: Base64 of user
 * and password for Basic, or the BuildResponse hash for Digest. ToString then writes m_Auth and
 * those fields into one header line. UserName, Password and Method must be set before Build, and
 * ToString must come after it. m_Count lives as long as the instance, so the nonce count keeps
 * rising over repeated Build calls.
 */
using System;
using System.Linq;
using System.Text;
namespace DraneFen.Protocol.Http.Define
{
    public class CQAuthBuilder : CQAuth
    {
        /// <summary>
        /// Credential from the last Build: Base64 text for Basic, the digest hash for Digest; empty
        /// until Build succeeds.
        /// </summary>
        private string m_Auth;
        /// <summary>
        /// Count of qop challenges answered by this instance; never reset.
        /// </summary>
        private int m_Count;

        /// <summary>
        /// :를 잘라 User와 Password를 설정한다.(single variable)
        /// </summary>
        public bool SetUserInfo(string data)
        {
            bool ret = true;
            // "alice:secret" gives two parts; a password that holds a colon gives three, so false
            // is returned and the fields stay unchanged.
            string[] vs = data.Split(new char[] { ':' });
            if (vs.Length == 2)
            {
                this.UserName = vs[0];
                this.Password = vs[1];
            }
            else
            {
                ret = false;
            }
            return ret;
        }
        public override string ToString()
        {
            string text = "Authorization: ";
            switch(Auth_Type){
                case AuthTypes.Basic:
                    {
                        text += "Basic " + m_Auth;
                        break;
                    }
                case AuthTypes.Digest:
                    {
                        string hr = "Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"";
                        if (!string.IsNullOrEmpty(Qop))
                        {
                            hr += ", qop={5}, nc={6}, cnonce=\"{7}\"";
                        }
                        // When the qop placeholders were not appended, string.Format ignores the
                        // extra Qop, Nc and Cnonce arguments.
                        string hs = string.Format(hr, UserName, Realm, Nonce, Uri, m_Auth, Qop, Nc, Cnonce);
                        text += hs;
                        break;
                    }
                // Any other type yields an empty string with no CRLF, so the result can be
                // appended to a request as it is.
                default : {
                    text = "";
                    break;
                }
            }
            if (!string.IsNullOrEmpty(text)) {
                text += "\r\n";
            }
            return text;
        }

        /// <summary>
        /// Auth Structure를 Data로 부터 만든다.
        /// </summary>
        /// <param name="data">WWW Authenticate의 Value를 입력으로 한다.</param>
        /// <param name="hr">return value</param>
        public bool Build(string data, out string hr)
        {
            bool ret = true;
            hr = "";
            
            //WWW_Authenticate: Digest realm="web_server", nonce="ab62d036ffd1ea75403d3dd42160c1b6"
            string[] vs = data.Split(new string[] { " " }, StringSplitOptions.None);
            // A challenge with no space after the scheme fails here; an unknown scheme that has
            // parameters reaches default, leaving hr empty while still returning true.
            if (vs.Length >= 2)
            {

                switch (vs[0])
                {
                    case "Basic" : 
                        {
                            Auth_Type = AuthTypes.Basic;
                            string userpwd = this.UserName + ":" + this.Password;
                            // ASCIIEncoding.UTF8 is Encoding.UTF8, so non-ASCII credentials are
                            // encoded as UTF-8 before Base64.
                            byte[] buf = ASCIIEncoding.UTF8.GetBytes(userpwd);
                            m_Auth = hr = Convert.ToBase64String(buf);
                            break;
                        }
                    case "Digest" : {
                        // Skips the scheme and one space ("Digest realm=..." starts at index 7),
                        // then splits on ", " or "," so both spacing styles parse.
                        string[] vs1 = data.Substring(vs[0].Length + 1).Split(new string[] { ", ", "," }, StringSplitOptions.None);
                        foreach (string s in vs1)
                        {

                            // The first matching branch wins; nonce is tested with StartsWith so
                            // that "cnonce=" is not taken as the nonce.
                            if (s.Contains("username=")) {
                                this.UserName = s.Substring("username=".Length);
                                this.UserName = this.UserName.Replace("\"", "");
                            }
                            else if (s.StartsWith("nonce="))
                            {
                                this.Nonce = s.Substring("nonce=".Length);
                                this.Nonce = this.Nonce.Replace("\"", "");
                            }
                            else if (s.Contains("realm"))
                            {
                                this.Realm = s.Substring("realm=".Length);
                                this.Realm = this.Realm.Replace("\"", "");
                            }
                            else if (s.Contains("uri"))
                            {
                                this.Uri = s.Substring("uri=".Length);
                                this.Uri = this.Uri.Replace("\"", "");
                            }
                            else if (s.Contains("response"))
                            {
                                this.Response = s.Substring("response=".Length);
                                this.Response = this.Response.Replace("\"", "");
                            }
                            else if (s.StartsWith("qop="))
                            {
                                // "auth" is the quality answered (auth-int would hash the body too); each answer
                                // counts up, with one client nonce.
                                this.Qop = "auth";
                                // The first qop challenge gives "00000001", the second "00000002".
                                this.Nc = (++m_Count).ToString("x8");
                                // The client nonce is made once, as 32 hex digits, and reused for
                                // later answers.
                                this.Cnonce = this.Cnonce ?? Guid.NewGuid().ToString("N");
                            }
                        }
                        // BuildResponse hashes Method, which Build never sets, so it must be
                        // assigned beforehand.
                        hr = m_Auth = BuildResponse();
                        Auth_Type = AuthTypes.Digest;
                        break;
                    }
                    default : {
                        break;
                    }
                }
            }
            else {
                ret = false;
            }
            return ret;
        }
    }
}
