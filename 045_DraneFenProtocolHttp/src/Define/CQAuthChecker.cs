/*
 * Fills the CQAuth fields from an Authorization header value, so that Process can compare them
 * with the configured credentials. The text is split on spaces and the first token picks the
 * scheme. Basic decodes the second token as Base64 user:password; Digest scans every comma- or
 * space-separated token for its key=value pairs. Parse returns false when there are fewer than two
 * tokens or a Basic value has no colon; an unknown scheme returns true with nothing set.
 */
using System;
using System.Linq;
using System.Text;

namespace DraneFen.Protocol.Http.Define
{
    public class CQAuthChecker : CQAuth
    {
        public bool Parse(string data)
        {
            bool ret = true;
            string[] vs = data.Split(new string[]{" "}, StringSplitOptions.None);
            if (vs.Length >= 2)
            {
                string q;
                switch (vs[0])
                {
                    case "Basic":
                        {
                            Auth_Type = AuthTypes.Basic;
                            // FromBase64String throws on text that is not Base64; Process turns
                            // that into a 400.
                            q = ASCIIEncoding.Default.GetString(System.Convert.FromBase64String(vs[1]));
                            // Splitting into at most two parts keeps colons inside the password:
                            // user:pa:ss gives user and pa:ss.
                            string[] ansbasic = q.Split(new string[] { ":" }, 2, StringSplitOptions.None);
                            if (ansbasic.Length >= 2)
                            {
                                this.UserName = ansbasic[0];
                                this.Password = ansbasic[1];
                            }
                            else
                            {
                                ret = false;
                            }
                            break;
                        }
                    case "Digest":
                        {   
                            string[] vs1 = data.Split(new string[] { ",", " " }, StringSplitOptions.None);
                            foreach (string s in vs1)
                            {

                                // The tests run in order and the first match wins. nonce uses
                                // StartsWith, so cnonce= is not taken for it. qop, nc and cnonce
                                // are not stored, so BuildResponse sees them as they were.
                                if (s.Contains("username="))
                                {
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
                                    // realm, uri and response are matched by substring but cut by
                                    // their fixed prefix length, so each token must begin with
                                    // that key and =.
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
                            }
                            Auth_Type = AuthTypes.Digest;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }
    }
}
