/*
 * Reads the clock of a networked device over HTTP with network credentials and turns the reply
 * into a DateTime. Callers set IP, and optionally UserName, Password and TimeOut, before calling
 * GetNVRLastRecordTime. On any failure the method returns Error, traces the message and keeps the
 * exception in CGIError, which a later success does not clear.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Diagnostics;

namespace PlaybackSkin.CGI
{
    public class RENBEVIK
    {
        public enum Enum_QueryResult
        {
            OK,
            Error,
            NOdata,
            NOeventid
        }
        public Exception CGIError
        {
            get;set;
        }

        public string Password
        {
            get;set;
        }
        public string UserName
        {
            get;set;
        }
        public string IP
        {
            get;set;
        }

        public int TimeOut
        {
            get;set;
        }

        public RENBEVIK()
        {
            // In seconds; the request below is given it in milliseconds.
            TimeOut = 300; //300 seconds -> 5 minutes
            UserName = Password = "admin";
        }


        public Enum_QueryResult GetNVRLastRecordTime(out DateTime date)
        {
            // The out value starts as the current local time, so on failure the caller receives
            // now rather than a device time.
            date = DateTime.Now.ToLocalTime();
            Enum_QueryResult ret = Enum_QueryResult.OK;

            HttpWebRequest request;
            HttpWebResponse response = null;
            try
            {
                string url = @"http://" + IP + @"/cgi-bin/supervisor/Time.cgi?action=get";
                request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                request.Credentials = new NetworkCredential(UserName, Password);
                request.Timeout = TimeOut * 1000;
                response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, Encoding.GetEncoding("Big5"));
                string content = reader.ReadToEnd();

                // The reply is split on newline and the third line is parsed with the current
                // culture; a reply of fewer than three lines throws, and the catch turns that into
                // Error.
                string[] strarray = content.Split(new char[] { '\n' });
                date = DateTime.Parse(strarray[2]);

                reader.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNVRLastRecordTime " + ex.Message);
                ret = Enum_QueryResult.Error;
                CGIError = ex;
            }
            finally
            {
                // Closes the response when an exception skipped the close above.
                if (response != null)
                    response.Close();
            }


            return ret;
        }


      
    }
}
