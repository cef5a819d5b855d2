/*
 * Helpers for HTTP Basic and Digest authorization. CQAuth holds the shared fields and computes the
 * digest response as lowercase MD5 hex, without qop. CQAuthBuilder works on the client side: from
 * a challenge it either Base64-encodes user:password or parses the digest parameters and computes
 * the response, and its ToString renders the Authorization header. CQAuthChecker parses an
 * incoming Authorization header into fields that the session code compares with its stored
 * credentials. CQAuthorization renders the WWW-Authenticate challenge for Basic or Digest.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace DraneFen.Protocol.Http.Define
{
    public class CQAuth
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Uri { get; set; }
        public string Nonce { get; set; }
        public string Realm { get; set; }
        public string Response { get; set; }
        public string Method { get; set; }
        public AuthTypes Auth_Type { get; set; }

        /// <summary>
        /// Computes MD5(MD5(user:realm:password):nonce:MD5(method:uri)). Method, Uri, Realm and
        /// Nonce must be set first; a null field joins as an empty string.
        /// </summary>
        public string BuildResponse()
        {
            string hr = "";

            string s0 = UserName + ":" + Realm + ":" + Password;

            string a = CreateMD5Hash(s0);

            string s1 = Method + ":" + Uri;

            string c = CreateMD5Hash(s1);

            hr = CreateMD5Hash(a + ":" + Nonce + ":" + c);

            return hr;
        }


        public string CreateMD5Hash(string input)
        {
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // ASCII encoding turns any non-ASCII character into '?' before hashing.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Two lowercase hex digits per byte, so the 16-byte MD5 gives 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }


        /// <summary>
        /// Needs at least two space-separated tokens, and the scheme match is case-sensitive. For
        /// example, "Basic" alone or "basic x" yields Anonymous.
        /// </summary>
        public AuthTypes PreCheck(string data)
        {
            AuthTypes result = AuthTypes.Anonymous;
            string[] chunk = data.Split(new string[]{" "},StringSplitOptions.None);
            if (chunk.Length >= 2)
            {
                switch (chunk[0])
                {
                    case "Basic":
                        {
                            result = AuthTypes.Basic;
                        }
                        break;
                    case "Digest":
                        {
                            result = AuthTypes.Digest;
                        }
                        break;
                }
            }
            return result;
        }
    }

    public class CQAuthBuilder : CQAuth
    {
        /// <summary>
        /// Credential text written by ToString: the Base64 pair for Basic or the digest hash for
        /// Digest; set only by Build.
        /// </summary>
        private string m_Auth;
        /// <summary>
        /// parse user:password
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetUserInfo(string data)
        {
            bool result = true;
            // Splits on every colon, so "a:b:c" gives three parts, returns false and leaves
            // UserName and Password unchanged.
            string[] account = data.Split(new char[] { ':' });
            if (account.Length == 2)
            {
                UserName = account[0];
                Password = account[1];
            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Renders a full header line ending in CRLF. Any type other than Basic or Digest gives an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            string text = "Authorization: ";
            switch (Auth_Type)
            {
                case AuthTypes.Basic:
                    {
                        text += "Basic " + m_Auth;
                    }
                    break;
                case AuthTypes.Digest:
                    {
                        string temp = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
                            UserName, Realm, Nonce, Uri, m_Auth);
                        text += temp;
                    }
                    break;
                default:
                    text = "";
                    break;
            }
            if (string.IsNullOrEmpty(text) == false)
            {
                text += "\r\n";    
            }
            return text;
        }

        /// <summary>
        /// Takes a challenge value. Basic ignores its parameters and encodes the current UserName
        /// and Password. Digest takes username, nonce, realm, uri and response from it and computes
        /// the hash. An unknown scheme returns true with hr empty, and fewer than two tokens
        /// returns false.
        /// </summary>
        public bool Build(string data, out string hr)
        {
            bool result = true;
            hr = "";
            string[] chunk = data.Split(new string[]{" "},StringSplitOptions.None);
            if (chunk.Length >= 2)
            {
                switch (chunk[0])
                {
                    case "Basic":
                        {
                            Auth_Type = AuthTypes.Basic;
                            string acc=this.UserName+":"+this.Password;
                            byte[] data_bytes = System.Text.Encoding.UTF8.GetBytes(acc);
                            hr = Convert.ToBase64String(data_bytes);

                            m_Auth = hr;
                        }
                        break;
                    case "Digest":
                        {
                            // Skips the scheme and one space, then splits the parameters on
                            // commas, with or without a following space.
                            string[] par = data.Substring(chunk[0].Length + 1).Split(new string[] { ", ", "," }, StringSplitOptions.None);
                            foreach (string info in par)
                            {
                                // Keys are matched in this order with Contains, and each value is
                                // taken by skipping the key's length, so each item must start with
                                // its key; the quotes are then removed.
                                if (info.Contains("username=") == true)
                                {
                                    this.UserName = info.Substring("username=".Length);
                                    this.UserName = this.UserName.Replace("\"", "");
                                }
                                else if (info.Contains("nonce") == true)
                                {
                                    this.Nonce = info.Substring("nonce=".Length);
                                    this.Nonce = this.Nonce.Replace("\"", "");
                                }
                                else if (info.Contains("realm") == true)
                                {
                                    this.Realm = info.Substring("realm=".Length);
                                    this.Realm = this.Realm.Replace("\"", "");
                                }
                                else if(info.Contains("uri")==true)
                                {
                                    this.Uri = info.Substring("uri=".Length);
                                    this.Uri = this.Uri.Replace("\"", "");
                                }
                                else if (info.Contains("response") == true)
                                {
                                    this.Response = info.Substring("response=".Length);
                                    this.Response = this.Response.Replace("\"", "");
                                }
                            }
                            // Method and Password must already be set for this hash to match the
                            // server's; Uri comes from the challenge if it has one.
                            m_Auth = hr = this.BuildResponse();
                            Auth_Type = AuthTypes.Digest;
                        }
                        break;
                }

            }
            else
            {
                result = false;
            }
            return result;
        }
    }
    public class CQAuthChecker : CQAuth
    {
        /// <summary>
        /// Basic decodes Base64 with Encoding.Default and splits at the first colon only, so a
        /// password may contain colons; the header must have exactly two space tokens. Digest
        /// splits the whole header on commas and spaces; for example, `Digest username="u",
        /// nonce="n"` yields items such as `username="u"` and `nonce="n"`.
        /// </summary>
        public bool Parse(string data)
        {
            bool result = true;
            string[] chunk = data.Split(new string[] { " " }, StringSplitOptions.None);
            if (chunk.Length >= 2)
            {
                switch (chunk[0])
                {
                    case "Basic":
                        {
                            Auth_Type = AuthTypes.Basic;
                            // Invalid Base64 makes Convert.FromBase64String throw a
                            // FormatException, which propagates to the caller.
                            string text = Encoding.Default.GetString(Convert.FromBase64String(chunk[1]));
                            string[] account = text.Split(new string[] { ":" }, 2, StringSplitOptions.None);
                            
                            if (chunk.Length == 2 && account.Length >= 2)
                            {
                                this.UserName = account[0];
                                this.Password = account[1];
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        break;
                    case "Digest":
                        {

                            string[] pars = data.Split(new string[] { ",", " " }, StringSplitOptions.None);

                            foreach (string info in pars)
                            {
                                if (info.Contains("username=") == true)
                                {
                                    this.UserName = info.Substring("username=".Length);
                                    this.UserName = this.UserName.Replace("\"", "");
                                }
                                else if (info.Contains("nonce") == true)
                                {
                                    this.Nonce = info.Substring("nonce=".Length);
                                    this.Nonce = this.Nonce.Replace("\"", "");
                                }
                                else if (info.Contains("realm") == true)
                                {
                                    this.Realm = info.Substring("realm=".Length);
                                    this.Realm = this.Realm.Replace("\"", "");
                                }
                                else if (info.Contains("uri") == true)
                                {
                                    this.Uri = info.Substring("uri=".Length);
                                    this.Uri = this.Uri.Replace("\"", "");
                                }
                                else if (info.Contains("response") == true)
                                {
                                    this.Response = info.Substring("response=".Length);
                                    this.Response = this.Response.Replace("\"", "");
                                }
                            }
                            Auth_Type = AuthTypes.Digest;
                        }
                        break;
                    // An unknown scheme leaves the fields unset and still returns true.
                    default:
                        break;
                }
            }
            else
            {
                result = false;
            }
            return result;
        }
    }

    /// <summary>
    /// Server-side challenge settings: the realm and nonce to announce, the scheme, and the account
    /// and password to check against.
    /// </summary>
    public class CQAuthorization
    {
        public string Nonce { get; set; }
        public string Realm { get; set; }
        public AuthTypes Type { get; set; }
        //Check UserInfo
        public string Account { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Sets data to an empty string and returns true for every Type.
        /// </summary>
        public bool Build(out string data)
        {
            bool result = true;
            data = "";
            switch (Type)
            {
                case AuthTypes.Basic:
                    {

                    }
                    break;
                case AuthTypes.Digest:
                    {

                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// For example, Digest with realm "Server" and nonce "n" renders `WWW-Authenticate: Digest
        /// realm="Server",nonce="n"` plus CRLF; Anonymous gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string text = "";
            switch (Type)
            {
                case AuthTypes.Basic:
                    {
                        text = "Basic realm=\"" + Realm + "\"";
                    }
                    break;
                case AuthTypes.Digest:
                    {
                        text = "Digest realm=\"" + Realm + "\",nonce=\"" + Nonce + "\"";
                    }
                    break;
            }
            if (string.IsNullOrEmpty(text)==false)
            {
                text = "WWW-Authenticate: " + text;
                text += "\r\n"; 
            }

            return text;
        }
    }
}
