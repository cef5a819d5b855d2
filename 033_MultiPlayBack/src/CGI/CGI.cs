/*
 * Wraps the HTTP CGI calls made to one recording device, addressed by IP, Port and Channel and
 * sent with basic network credentials. Each query builds a URL under /cgi-bin/supervisor, reads
 * the whole response as Big5 text, and returns OK or Error. On failure the exception is traced and
 * kept in CGIError, so callers should check the result before using the out value.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;

namespace MultiPlayBack.CGI
{
    public class CGI
    {
        #region Property
        /// <summary>
        /// Holds the exception from the most recent failed query. A later successful call does not
        /// clear it.
        /// </summary>
        public Exception CGIError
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

        /// <summary>
        /// Milliseconds. IsDataForMin uses it as both the connect timeout and the read/write
        /// timeout.
        /// </summary>
        public int TimeOut
        {
            get;
            set;
        }

        public string IP
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public int Channel
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// The queries in this class return only OK or Error.
        /// </summary>
        public enum Enum_QueryResult
        {
            OK,
            Error,
            NOdata,
            NOeventid
        }

        public CGI()
        {
            TimeOut = 6000;
            Account = Password = "admin";
            // Clears the process-wide default proxy. Every WebRequest created afterwards in the
            // application therefore connects directly unless it sets its own proxy.
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Requests the per-minute record data on Channel for the hour that contains date, and
        /// returns the raw response text in data. The hour is kept, while minutes and seconds are
        /// sent as literal zeros, so a time of 14:37 gives a start_time ending in 14 00 00. On
        /// failure data stays empty.
        /// </summary>
        public Enum_QueryResult IsDataForMin(DateTime date, out string data)
        {
            data = "";
            Enum_QueryResult ret = Enum_QueryResult.OK;
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(new Uri("http://" + IP + ":" + Port.ToString() + "/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_min&hdd_num=255&channel=" + Channel + "&start_time=" + date.ToString("yyyy MM dd HH 00 00", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
                httpReq.Credentials = new NetworkCredential(Account, Password);
                httpReq.ReadWriteTimeout = httpReq.Timeout = TimeOut;

                HttpWebResponse httpResp = (HttpWebResponse)httpReq.GetResponse();
                TextReader sr = new StreamReader(httpResp.GetResponseStream(), Encoding.GetEncoding("Big5"));
                data = sr.ReadToEnd();
                sr.Close();
                httpResp.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                ret = Enum_QueryResult.Error;
                CGIError = ex;
            }
            return ret;
        }

        public Enum_QueryResult GetNVRLastRecordTime(out DateTime date)
        {
            date = DateTime.Now;
            Enum_QueryResult ret = Enum_QueryResult.OK;
            HttpWebResponse httpResp = null;
            try
            {
                // NVR CGI
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(new Uri("http://" +IP + ":" + Port.ToString() + "/cgi-bin/supervisor/Time.cgi?action=get"));
                httpReq.Credentials = new NetworkCredential(Account, Password);

                httpResp = (HttpWebResponse)httpReq.GetResponse();
                TextReader tr = new StreamReader(httpResp.GetResponseStream(), Encoding.GetEncoding("Big5"));
                // The response is split on newline only, and its third line is parsed as the time
                // using invariant culture. Fewer than three lines, or a line that can't be parsed,
                // throws and is reported as Error, and date keeps the current local time set
                // above.
                string[] result = tr.ReadToEnd().Split(new char[] { '\n' });
            	date = DateTime.Parse(result[2], System.Globalization.DateTimeFormatInfo.InvariantInfo);
            	tr.Close();
                httpResp.Close();
                
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNVRLastRecordTime " + ex.Message);
                ret = Enum_QueryResult.Error;
                CGIError = ex;
            }
            
            return ret;
        }
    }
}
