using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace CGICommand
{
    /// <summary>
    /// HTTP client of a device's CGI: requests carry the account's credentials and time out after TimeOut
    /// milliseconds. A failed request returns false and keeps its exception in Error.
    /// </summary>
    public class CGI
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public int TimeOut { get; set; }
        public Exception Error { get; set; }

        public CGI()
        {
            TimeOut = 6000;
            Account = Password = "admin";
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Posts param as a form body to url; src gets the reply.
        /// </summary>
        public bool HTTP_Post(string url, string param, ref string src)
        {
            return Request("POST", url, param, ref src);
        }

        /// <summary>
        /// Gets url, with "?" and param added when url carries no query yet; src gets the reply.
        /// </summary>
        public bool HTTP_Get(string url, string param, ref string src)
        {
            if (!string.IsNullOrEmpty(param) && url.IndexOf('?') < 0)
            {
                url += "?" + param;
            }
            return Request("GET", url, null, ref src);
        }

        private bool Request(string method, string url, string body, ref string src)
        {
            bool bRet = true;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                if (body != null)
                {
                    byte[] buffer = Encoding.ASCII.GetBytes(body);
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = buffer.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    src = reader.ReadToEnd();
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine(method + " " + url + " " + err.Message);
                Error = err;
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Reads the number of the line "name=value" of a CGI reply into val; val keeps its value when src has no such
        /// line, and a value that is no number throws.
        /// </summary>
        public void GetItemValue(string src, string name, ref int val)
        {
            int idx = src.IndexOf(name + "=", StringComparison.Ordinal);
            if (idx >= 0)
            {
                idx += name.Length + 1;
                int end = src.IndexOf('\n', idx);
                val = int.Parse((end < 0 ? src.Substring(idx) : src.Substring(idx, end - idx)).Trim());
            }
        }
    }
}
