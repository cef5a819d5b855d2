/*
 * Queries a recorder's CGI interface over HTTP with network credentials and saves recorded video
 * from it. Each search method builds a GET URL from IP, Port and Key, parses the XML reply with
 * one of four serializers created once in the constructor, and returns the parsed result through
 * an out parameter. Search methods report success as a bool and write any exception to Trace
 * instead of throwing. Download only builds a backup URL, while DownloadDelegate builds the same
 * URL and streams the reply into a local file, raising OnDownloadProcess after each chunk and
 * checking IsForceDownloadClose between reads so the caller can stop it. IP, Port, Account,
 * Password and Key must be set before any request method is called.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Net;
using QRecordService.Define;

namespace PlayBack
{
    public class QRecordCGI
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Milliseconds, applied to both Timeout and ReadWriteTimeout of every search request;
        /// DownloadDelegate does not apply it.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Receives the bytes written so far, the total from Content-Length and the caller's pp
        /// object; DownloadDelegate does not look at the returned bool.
        /// </summary>
        public delegate bool DownloadProcessDelegate(long value, long size, object pp);
        public event DownloadProcessDelegate OnDownloadProcess;
        /// <summary>
        /// Checked once before a download starts and again before every read. The class never
        /// clears it, so once it is set, every later DownloadDelegate call returns true without
        /// doing anything until the caller resets it.
        /// </summary>
        public bool IsForceDownloadClose { get; set; }

        /// <summary>
        /// Written right after "Key=" in every query except GetDeviceList, which sends no key.
        /// </summary>
        public int Key { get; set; }
        public int SubKey { get; set; }
        public class CQBackupRange
        {
            public CQBackupRange() { }

            public CQBackupRange(DateTime begin, DateTime end)
            {
                this.Begin = begin;
                this.End = end;
            }

            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
        }

        /// <summary>
        /// Each value maps to a token of the same name in the EventType query field through
        /// BuildSearchType.
        /// </summary>
        public enum SearchEventTypes
        {
            Motion,
            PIR,
            Alarm,
            Manual
        }

        /// <summary>
        /// Defaults to Motion only. Duplicates are dropped when the query is built, and an empty
        /// list gives an empty EventType value.
        /// </summary>
        public List<SearchEventTypes> SearchEventType { get; set; }

        public QRecordCGI()
        {
            SearchEventType = new List<SearchEventTypes>();
            SearchEventType.Add(SearchEventTypes.Motion);

            // The serializers are built once here and reused by every request, rather than being
            // created on each call.
            m_Xml_DeviceList = new Microsoft.Xml.Serialization.GeneratedAssembly.CQRecordDevicesSerializer();
            m_Xml_SearchEventResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchEventResultSerializer();
            m_Xml_SearchOldDateResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchOldDateResultSerializer();
            m_Xml_SearchRecordResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchRecordResultSerializer();

            // This is a process-wide static, so every WebRequest in the process, not only this
            // class's, connects without a proxy from now on.
            WebRequest.DefaultWebProxy = null     ;
            TimeOut = 3000;
        }    

        /// <summary>
        /// Joins the distinct types in first-seen order with single spaces; for example, Motion,
        /// PIR, Motion gives "Motion PIR".
        /// </summary>
        string BuildSearchType()
        {
            string type = "";

            List<SearchEventTypes> one = new List<SearchEventTypes>();

            one.AddRange(this.SearchEventType.Distinct());
            for (int a = 0; a < one.Count; a++)
            {
                if (a != 0)
                {
                    type += " ";
                }
                switch (one[a])
                {
                    case SearchEventTypes.Alarm:
                        type += "Alarm"; break;
                    case SearchEventTypes.Manual:
                        type += "Manual"; break;
                    case SearchEventTypes.Motion:
                        type += "Motion"; break;
                    case SearchEventTypes.PIR:
                        type += "PIR"; break;
                }
            }
            return type;
        }

        public bool SearchEvent(DateTime time, int maxcount, out CQSearchEventResult data)
        {
            data = new CQSearchEventResult();
            HttpWebRequest request;
            HttpWebResponse response = null;
            bool result = true;
            try
            {
                // Invariant culture keeps the slashes and colons from being replaced by the
                // current culture's separators.
                string b = string.Format("Time={0}, Orientation=Back, EventType={1}", time.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), BuildSearchType());

                // The fields follow Key separated by commas, not ampersands, e.g.
                // Key=5,Time=yyyy/MM/dd HH:mm:ss, Orientation=Back, EventType=Motion PIR.
                string a = string.Format("http://{0}:{1}/SearchEvent.cgi?Key={2},{3}", IP, Port, Key, b);

                request = WebRequest.Create(new Uri(a)) as HttpWebRequest;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                response = request.GetResponse() as HttpWebResponse;

                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, new UTF8Encoding());
                data = (CQSearchEventResult)m_Xml_SearchEventResult.Deserialize(reader);
                // Reads and discards whatever text follows the XML document before the reader is
                // closed.
                reader.ReadToEnd();
                reader.Close();

                response.Close();
            }
            catch (Exception ex)
            {
                // On any failure the method returns false with the message traced. data keeps the
                // empty result from the start, unless parsing had already succeeded before the
                // failure.
                result = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Follows the same request and parse path as SearchEvent, but asks for all events on one
        /// date in yyyy/MM/dd format, with no time, orientation or event-type field.
        /// </summary>
        public bool SearchEventByDay(DateTime date, out CQSearchEventResult data)
        {
            data = new CQSearchEventResult();
            HttpWebRequest request;
            HttpWebResponse response = null;
            bool result = true;
            try
            {
                string b = string.Format("Date={0}", date.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                string a = string.Format("http://{0}:{1}/SearchEventByDay.cgi?Key={2},{3}", IP, Port, Key, b);

                request = WebRequest.Create(new Uri(a)) as HttpWebRequest;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                response = request.GetResponse() as HttpWebResponse;

                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, new UTF8Encoding());
                data = (CQSearchEventResult)m_Xml_SearchEventResult.Deserialize(reader);
                reader.ReadToEnd();
                reader.Close();

                response.Close();
            }
            catch (Exception ex)
            {
                result = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Only builds the backup URL and fetches nothing. Each range becomes begin=...,end=...,
        /// and the ranges are joined with "&amp;"; two ranges give
        /// Key=3,begin=A,end=B&amp;begin=C,end=D. An empty list leaves "Key=3," with a trailing
        /// comma.
        /// </summary>
        public string Download(List<QRecordService.Define.RecordData> backups)
        {
            string another = "";
            foreach (QRecordService.Define.RecordData one in backups)
            {
                if (string.IsNullOrEmpty(another))
                {
                    string x = string.Format("begin={0},end={1}", one.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), one.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    another += x;
                    continue;
                }
                else
                {
                    string y = string.Format("&begin={0},end={1}", one.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), one.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    another += y;
                    continue;
                }
            }

            string url = string.Format("http://{0}:{1}/Backup.cgi?Key={2},{3}", IP, Port, Key, another);

            return url;
        }

        /// <summary>
        /// Fetches the URL that Download builds and writes the body to fullname plus an extension.
        /// It returns true when the flag was already set, when the reply is not 200 or has no
        /// positive length (no file is created), and when a stop request cuts the copy short and
        /// leaves a partial file. It returns false only when an exception is thrown.
        /// </summary>
        public bool DownloadDelegate(List<QRecordService.Define.RecordData> backups, string fullname, object pp)
        {
            // Replaced by "mp4" before the file name is built, so the saved file always ends in
            // .mp4.
            string ext = "avi";

            bool result = true;
            if (IsForceDownloadClose == false)
            {
                string another = "";
                foreach (QRecordService.Define.RecordData one in backups)
                {
                    if (string.IsNullOrEmpty(another))
                    {
                        string x = string.Format("begin={0},end={1}", one.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), one.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                        another += x;
                        continue;
                    }
                    else
                    {
                        string y = string.Format("&begin={0},end={1}", one.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), one.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                        another += y;
                        continue;
                    }
                }

                string url = string.Format("http://{0}:{1}/Backup.cgi?Key={2},{3}", IP, Port, Key, another);

                // TimeOut is not applied here, so this request keeps HttpWebRequest's default
                // timeouts.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.ContentType = "video/mp4";
                ext = "mp4";
                request.Credentials = new NetworkCredential(Account, Password);
                HttpWebResponse response = null;
                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                    // ContentLength is -1 when the server sends no length, so replies without a
                    // length header are skipped without writing a file.
                    if (response.StatusCode == HttpStatusCode.OK && response.ContentLength > 0)
                    {
                        Stream stream = response.GetResponseStream();
                        byte[] buffer = new byte[8192];

                        string fn = string.Format("{0}.{1}", fullname, ext);

                        // FileMode.Create overwrites an existing file of that name. ReadWrite
                        // sharing lets other readers open the file while it is being written.
                        FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        try
                        {
                        int iread = 0;

                        do
                        {
                            // Stopping here keeps the bytes already written and still counts as
                            // success.
                            if (IsForceDownloadClose)
                            {
                                break;
                            }

                            // Read returns 0 at the end of the body, which ends the loop.
                            iread = stream.Read(buffer, 0, buffer.Length);
                            if (iread > 0)
                            {
                                fs.Write(buffer, 0, iread);
                                if (OnDownloadProcess != null)
                                {
                                    // fs.Length equals the bytes written so far; for example,
                                    // after three full 8192-byte reads it reports 24576 against
                                    // the ContentLength total.
                                    OnDownloadProcess(fs.Length, response.ContentLength, pp);
                                }
                            }

                        } while (iread > 0);
                        }
                        finally
                        {
                            // Closing in finally releases the file handle even when a read or the
                            // progress callback throws.
                            fs.Close();
                        }
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);

                    result = false;
                }
                finally
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same request and parse path as SearchEventByDay, but it parses recording results and
        /// appends IsOnlyDateTimeRange=True after the date field.
        /// </summary>
        public bool SearchRecordByDay(DateTime date, out CQSearchRecordResult data)
        {
            data = new CQSearchRecordResult();
            HttpWebRequest request;
            HttpWebResponse response = null;
            bool result = true;
            try
            {
                string b = string.Format("Date={0}", date.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                string a = string.Format("http://{0}:{1}/SearchRecordByDay.cgi?Key={2},{3},IsOnlyDateTimeRange=True", IP, Port, Key, b);

                request = WebRequest.Create(new Uri(a)) as HttpWebRequest;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                response = request.GetResponse() as HttpWebResponse;

                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, new UTF8Encoding());
                data = (CQSearchRecordResult)m_Xml_SearchRecordResult.Deserialize(reader);
                reader.ReadToEnd();
                reader.Close();

                response.Close();
            }
            catch (Exception ex)
            {
                result = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Sends no Key and asks for device identifiers of type Key. The parsed Devices are
        /// appended to an empty list; a reply without Devices makes AddRange throw, so the method
        /// returns false with data empty.
        /// </summary>
        public bool GetDeviceList(out List<CQRecordDevice> data)
        {
            data = new List<CQRecordDevice>();
            bool result = true;
            HttpWebRequest request;
            HttpWebResponse response = null;

            try
            {
                string url = string.Format("http://{0}:{1}/GetDeviceList.cgi?IDTypes=Key", IP, Port);
                request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                response = request.GetResponse() as HttpWebResponse;

                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, new UTF8Encoding());
                CQRecordDevices result_data = (CQRecordDevices)m_Xml_DeviceList.Deserialize(reader);
                data.AddRange(result_data.Devices);

                reader.Close();

                response.Close();
            }
            catch (Exception ex)
            {
                result = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// The query carries only the Key, with no date or type fields.
        /// </summary>
        public bool SearchOldDate(out CQSearchOldDateResult data)
        {
            bool result = true;
            data = new CQSearchOldDateResult();
            HttpWebRequest request;
            HttpWebResponse response = null;

            try
            {
                string url = string.Format("http://{0}:{1}/SearchOldDate.cgi?Key={2}", IP, Port, Key);
                request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                request.Credentials = new NetworkCredential(Account, Password);
                request.Timeout = request.ReadWriteTimeout = TimeOut;
                response = request.GetResponse() as HttpWebResponse;

                Stream stream = response.GetResponseStream();
                TextReader reader = new StreamReader(stream, new UTF8Encoding());
                data = (CQSearchOldDateResult)m_Xml_SearchOldDateResult.Deserialize(reader);
                reader.Close();

                response.Close();
            }
            catch (Exception ex)
            {
                result = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// One serializer per reply type, each matched to the cast in the method that uses it.
        /// </summary>
        XmlSerializer m_Xml_DeviceList = null;
        XmlSerializer m_Xml_SearchEventResult = null;
        XmlSerializer m_Xml_SearchOldDateResult = null;
        XmlSerializer m_Xml_SearchRecordResult = null;

    }
}
