/*
 * Sets a network device's clock over HTTP. SetTime puts each field of the given time into the
 * query of a GET to Time.cgi on IP and Port, sends Account and Password as credentials, and
 * returns true only if a response arrives.
 */
using System;
using System.Net;
namespace QRecordComponent.CGI
{
    public class CQCGI
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public CQCGI()
        {
            // Clearing the process-wide default proxy makes later requests that rely on it connect
            // directly.
            WebRequest.DefaultWebProxy = null;
        }
        public bool SetTime(DateTime time)
        {
            bool result = true;
            try
            {
                WebRequest request = WebRequest.Create(String.Format(@"http://{0}:{1}/cgi-bin/guest/Time.cgi?action=set&year={2}&month={3}&day={4}&hour={5}&minute={6}&second={7}"
            , this.IP, this.Port,time.Year,time.Month,time.Day,time.Hour,time.Minute,time.Second));
                request.Credentials = new NetworkCredential(this.Account, this.Password);
                using (WebResponse response = request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                // Connection errors, and error statuses that GetResponse throws as WebException,
                // are traced and reported as false.
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                result = false;
            }
            return result;
        }
    }
}
