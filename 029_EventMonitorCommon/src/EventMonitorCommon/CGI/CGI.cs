using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace EventMonitorCommon.CGI
{
    /// <summary>
    /// Base of the camera CGI clients: posts form bodies to http://IP:Port/cgi-bin/... with the camera's credentials
    /// and reads "name=value" lines from the replies.
    /// </summary>
    public class CGI
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The last exception a request or a control method met.
        /// </summary>
        public Exception Error { get; set; }

        public CGI()
        {
            Port = 80;
            Account = Password = "admin";
        }

        /// <summary>
        /// Posts body as application/x-www-form-urlencoded to url; response gets the reply's text. A failed request
        /// (no answer, an HTTP error status) is kept in Error and reported as false.
        /// </summary>
        public bool HTTP_Post(string url, string body, ref string response)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Credentials = new NetworkCredential(Account, Password);
                request.Proxy = null;
                request.ReadWriteTimeout = request.Timeout = 6000;
                byte[] buffer = Encoding.ASCII.GetBytes(body);
                request.ContentLength = buffer.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
                using (WebResponse reply = request.GetResponse())
                using (StreamReader reader = new StreamReader(reply.GetResponseStream()))
                {
                    response = reader.ReadToEnd();
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Error = ex;
                return false;
            }
        }

        /// <summary>
        /// Finds the line "name=value" in src and puts its value in value; value is left as it was when no line has
        /// that name. A value that is not a number throws.
        /// </summary>
        public bool GetItemValue(string src, string name, ref int value)
        {
            foreach (string line in src.Split('\n'))
            {
                string item = line.Trim();
                if (item.StartsWith(name + "=", StringComparison.Ordinal))
                {
                    value = int.Parse(item.Substring(name.Length + 1));
                    return true;
                }
            }
            return false;
        }
    }
}
