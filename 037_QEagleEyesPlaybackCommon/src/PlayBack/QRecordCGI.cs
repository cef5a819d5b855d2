/*
 * Talks to a QRecord host over its HTTP CGI interface. Each search method builds a GET URL from
 * IP, Port and Key plus its own comma-separated parameters. It sends the request with Account and
 * Password as credentials and TimeOut as the limit, then reads the UTF-8 XML reply with one of the
 * serializers created in the constructor. Every request method traces any exception and returns
 * false rather than throwing. Download only returns a Backup.cgi URL, while DownloadDelegate
 * streams that reply into a file, raising OnDownloadProcess per block and stopping once
 * IsForceDownloadClose is set.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Net;
using System.Collections.Generic;
using QRecordService.Define;
using System.Text;
using System.Linq;
using System.Globalization;

namespace PlayBack
{
    /// <summary>
    /// Qrecord网络接口,需参考QRecordService的XML数据结构
    /// </summary>
    public class QRecordCGI
    {
        /// <summary>
        /// One serializer per reply type: device list, event search, playable dates and record
        /// ranges. Each is created once in the constructor and reused on every call by the method
        /// that reads that reply.
        /// </summary>
        private XmlSerializer m_Xml_DeviceList;
        private XmlSerializer m_Xml_SearchEventResult;
        private XmlSerializer m_Xml_SearchOldDateResult;
        private XmlSerializer m_Xml_SearchRecordResult;

        #region 属性定义
        /// <summary>
        /// QRecord主机IP
        /// </summary>
        public string IP { get; set; }
        /// <summary>
        /// Qrecord主机port
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Qrecord账号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// Qrecord密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Qrecord timeout
        /// </summary>
        public int TimeOut { get; set; }
        /// <summary>
        /// 下载档案通知
        /// </summary>
        public event DownloadProcessDelegate OnDownloadProcess;
        /// <summary>
        /// 强制结束档案下载
        /// </summary>
        public bool IsForceDownloadClose { get; set; }

        /// <summary>
        /// 特殊密钥(默认0)
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// 设备密钥
        /// </summary>
        public int SubKey { get; set; }

        #endregion

        /// <summary>
        /// CTOR
        /// </summary>
        public QRecordCGI()
        {
            // Event searches start filtered to Motion only; callers replace or extend
            // SearchEventType before searching to ask for other types.
            SearchEventType = new List<SearchEventTypes>();
            SearchEventType.Add(SearchEventTypes.Motion);

            // Each field gets a dedicated serializer instance for its result type, and the reading
            // method casts the deserialized object back to that type.
            m_Xml_DeviceList = new Microsoft.Xml.Serialization.GeneratedAssembly.CQRecordDevicesSerializer();
            m_Xml_SearchEventResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchEventResultSerializer();
            m_Xml_SearchOldDateResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchOldDateResultSerializer();
            m_Xml_SearchRecordResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchRecordResultSerializer();

            // DefaultWebProxy is static, so clearing it makes every WebRequest created afterwards
            // in the process connect directly, not only the ones from this class.
            WebRequest.DefaultWebProxy = null;
            // Milliseconds. Each search request copies this into both Timeout and
            // ReadWriteTimeout, so a search waits about 10 seconds for the response and the same
            // for each read.
            TimeOut = 10000;
        }

        /// <summary>
        /// 产生搜索类型字串（以空格分隔）
        /// </summary>
        private string BuildSearchType()
        {
            // Joins the selected types with single spaces, in first-seen order after duplicates
            // are dropped. For example, [Motion, Alarm, Motion] gives "Motion Alarm", and an empty
            // list gives an empty string.
            string type = "";
            List<SearchEventTypes> items = new List<SearchEventTypes>();
            items.AddRange(SearchEventType.Distinct());
            for (int i = 0; i < items.Count; i++)
            {
                // The separator goes before every item but the first, so the result has no leading
                // or trailing space.
                if (i != 0)
                    type += " ";
                // Each of the four enum values maps to its own name as the query word.
                switch (items[i])
                {
                    case SearchEventTypes.Alarm:
                        type += "Alarm";
                        break;
                    case SearchEventTypes.Manual:
                        type += "Manual";
                        break;
                    case SearchEventTypes.Motion:
                        type += "Motion";
                        break;
                    case SearchEventTypes.PIR:
                        type += "PIR";
                        break;
                }
            }

            return type;
        }

        /// <summary>
        /// 搜索事件
        /// </summary>
        /// <param name="time">搜索开始时间</param>
        /// <param name="end">搜索结束时间</param>
        /// <param name="maxcount">最大个数</param>
        /// <param name="data">事件结果</param>
        public bool SearchEvent(DateTime time, DateTime end, int maxcount, out CQSearchEventResult data)
        {
            // Assigned before the try so the out parameter always has a value; when the request or
            // parsing fails, the caller gets this empty object together with false.
            data = new CQSearchEventResult();
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            bool r = true;
            try
            {
                // Parameters are separated by commas, not ampersands, and follow Key= as one query
                // value. Formatting with InvariantInfo keeps '/' and ':' literal; with the current
                // culture, the custom-format '/' would become the local date separator.
                // Orientation is always Back.
                string param = string.Format("Time={0},Orientation=Back,EventType={1},Count={2}", time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), BuildSearchType(), maxcount);
                // With Key 0 the query reads Key=0,Time=…,Orientation=Back,EventType=…,Count=… so
                // the host sees the key first and then the parameter list.
                string url = string.Format("http://{0}:{1}/SearchEvent.cgi?Key={2},{3}", IP, Port, Key, param);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                // The account and password are used when the host asks for HTTP authentication.
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                // Timeout limits the wait in GetResponse and ReadWriteTimeout limits each read
                // from the response stream; both take the same TimeOut value.
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                // A 4xx or 5xx status makes GetResponse throw a WebException, which lands in the
                // catch and turns into false.
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                // The reply is decoded as UTF-8 and cast to the event result type; XML that does
                // not match that type throws InvalidOperationException, and the method returns
                // false.
                data = (CQSearchEventResult)m_Xml_SearchEventResult.Deserialize(xml);
                string logString = (xml.ReadToEnd());
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                // Failures are only traced, never rethrown, so the bool result is the caller's
                // only signal.
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// Sends the same request as the overload above: Time, Orientation=Back, the selected event
        /// types and Count, to SearchEvent.cgi.
        /// </summary>
        public bool SearchEvent(DateTime time, int maxcount, out CQSearchEventResult data)
        {
            data = new CQSearchEventResult();
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            bool r = true;
            try
            {
                string param = string.Format("Time={0},Orientation=Back,EventType={1},Count={2}", time.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), BuildSearchType(), maxcount);
                string url = string.Format("http://{0}:{1}/SearchEvent.cgi?Key={2},{3}", IP, Port, Key, param);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                data = (CQSearchEventResult)m_Xml_SearchEventResult.Deserialize(xml);
                string logString = (xml.ReadToEnd());
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// 搜索某一天事件
        /// </summary>
        /// <param name="date">搜索日期</param>
        /// <param name="data">事件结果</param>
        public bool SearchEventByDay(DateTime date, out CQSearchEventResult data)
        {
            // Pre-set so a failed call still hands back an empty result alongside false.
            data = new CQSearchEventResult();
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            bool r = true;
            try
            {
                // Only the calendar day is sent, as yyyy/MM/dd with invariant separators; the time
                // part of date is dropped.
                string param = string.Format("Date={0}", date.ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo));
                // The reply uses the same event result type and serializer as SearchEvent.
                string url = string.Format("http://{0}:{1}/SearchEventByDay.cgi?Key={2},{3}", IP, Port, Key, param);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                data = (CQSearchEventResult)m_Xml_SearchEventResult.Deserialize(xml);
                string logString = (xml.ReadToEnd());
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// 取得档案下载链接
        /// </summary>
        /// <param name="backups">录像区间列表</param>
        public string Download(List<RecordData> backups)
        {
            // Builds the Backup.cgi URL without sending anything. Ranges are written in list order
            // and joined by '&', so two ranges give begin=A,end=B&begin=C,end=D after Key=k,. An
            // empty list leaves the URL ending in the comma after the key.
            string param = "";
            foreach (RecordData cq in backups)
            {
                // An empty param marks the first range, which gets no leading '&'.
                if (string.IsNullOrEmpty(param))
                {
                    string subparam = string.Format("begin={0},end={1}", cq.Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), cq.End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                    param += subparam;
                }
                else
                {
                    string subparam = string.Format("&begin={0},end={1}", cq.Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), cq.End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                    param += subparam;
                }
            }
            // Unlike DownloadDelegate, this URL carries no SubKey parameter.
            string url = string.Format("http://{0}:{1}/Backup.cgi?Key={2},{3}", IP, Port, Key, param);
            return url;
        }

        /// <summary>
        /// 下载保存档案
        /// </summary>
        /// <param name="backups">录像区间列表</param>
        /// <param name="fullname">档案名</param>
        public bool DownloadDelegate(List<RecordData> backups, string fullname, object pp)
        {
            // Extension added to a file name given without one; the default is avi.
            string extension = "avi";
            bool r = true;
            //循环下载检查是否强制中断
            if (!IsForceDownloadClose)
            {
                // The range list is built as in Download, in list order joined by '&', and the URL
                // below puts SubKey right after Key.
                string param = "";
                foreach (RecordData cq in backups)
                {
                    if (string.IsNullOrEmpty(param))
                    {
                        string subparam = string.Format("begin={0},end={1}", cq.Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), cq.End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                        param += subparam;
                    }
                    else
                    {
                        string subparam = string.Format("&begin={0},end={1}", cq.Begin.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo), cq.End.ToString("yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo));
                        param += subparam;
                    }
                }
                string url = string.Format("http://{0}:{1}/Backup.cgi?Key={2},SubKey={3},{4}", IP, Port, Key, SubKey, param);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                // FileInfo only parses the path here; the file is not opened until a usable
                // response has arrived.
                var fi = new FileInfo(fullname);
                // Contains rather than equality: any extension with mp4 in it, in any letter case,
                // sets the request's ContentType to video/mp4.
                if (fi.Extension.ToLowerInvariant().Contains("mp4"))
                {
                    webRequest.ContentType = "video/mp4";
                    extension = "mp4";
                }
                webRequest.Credentials = new NetworkCredential(Account, Password);
                HttpWebResponse response = null;
                try
                {
                    response = (HttpWebResponse)webRequest.GetResponse();
                    // Only a 200 reply with a known, positive Content-Length is written to disk.
                    // Any other reply, including one of unknown length (-1), writes nothing, and
                    // the method still returns true.
                    if (response.StatusCode == HttpStatusCode.OK && response.ContentLength > 0)
                    {
                        Stream resStream = response.GetResponseStream();
                        // Reads in 8 KB blocks; each block written raises OnDownloadProcess once.
                        byte[] buf = new byte[8192];
                        // A name without an extension gets the chosen one, so "clip" is saved as
                        // "clip.avi"; "clip.mp4" is kept as given. FileMode.Create replaces an
                        // existing file of that name.
                        string pp_fullname = fi.Extension.Length > 0 ? fullname : string.Format("{0}.{1}", fullname, extension);
                        // FileShare.ReadWrite lets other code open the file while it is still
                        // being written.
                        FileStream fileStream = new FileStream(pp_fullname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                        try
                        {
                        int size = 0;
                        do
                        {
                            //关闭强制下载
                            if (IsForceDownloadClose)
                                break;
                            // Read returns 0 at the end of the stream, which ends the loop.
                            // IsForceDownloadClose is checked before every read, so setting it
                            // elsewhere stops the copy within one block, leaves the partial file
                            // on disk and keeps the result true.
                            size = resStream.Read(buf, 0, buf.Length);
                            if (size > 0)
                            {
                                fileStream.Write(buf, 0, size);
                                if (OnDownloadProcess != null)
                                {
                                    // Reports bytes written so far against Content-Length, plus
                                    // the caller's pp object unchanged. A 20000-byte reply whose
                                    // reads fill the buffer reports 8192, 16384 and then 20000.
                                    OnDownloadProcess(fileStream.Length, response.ContentLength, pp);
                                }
                            }
                        } while (size > 0);
                        }
                        finally
                        {
                            // The file is closed even when a read, a write or a handler throws;
                            // that exception then reaches the outer catch and the method returns
                            // false.
                            fileStream.Close();
                        }
                    }
                    response.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                    // Any failure, including a non-success status that GetResponse throws, is
                    // traced and reported as false.
                    r = false;
                }
                finally
                {
                    // If an exception came after GetResponse, the response is still open here, and
                    // closing it frees the connection.
                    if (response != null)
                    {
                        response.Close();
                    }
                }

            }
            // True also covers the cases where nothing was requested or written:
            // IsForceDownloadClose already set on entry, or a reply without a positive length.
            return r;
        }

        /// <summary>
        /// 搜索某一天录像区间
        /// </summary>
        /// <param name="date">日期</param>
        /// <param name="data">搜索结果</param>
        public bool SearchRecordByDay(DateTime date, out CQSearchRecordResult data)
        {
            // Pre-set so a failed call returns an empty record result alongside false.
            data = new CQSearchRecordResult();
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            bool r = true;
            try
            {
                string param = string.Format("Date={0}", date.ToString("yyyy/MM/dd", DateTimeFormatInfo.InvariantInfo));
                // IsOnlyDateTimeRange=True is always sent after the date, and the reply is read as
                // a record result rather than an event result.
                string url = string.Format("http://{0}:{1}/SearchRecordByDay.cgi?Key={2},{3},IsOnlyDateTimeRange=True", IP, Port, Key, param);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                data = (CQSearchRecordResult)m_Xml_SearchRecordResult.Deserialize(xml);
                string logString = (xml.ReadToEnd());
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// 取得DeviceList列表
        /// </summary>
        /// <param name="data">设备列表</param>
        public bool GetDeviceList(out List<CQRecordDevice> data)
        {
            // Starts empty, so a failed call hands back an empty list with false.
            data = new List<CQRecordDevice>();
            bool r = true;
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            try
            {
                // This request sends no Key; IDTypes=Key is a fixed parameter.
                string url = string.Format("http://{0}:{1}/GetDeviceList.cgi?IDTypes=Key", IP, Port);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                CQRecordDevices devs = (CQRecordDevices)m_Xml_DeviceList.Deserialize(xml);
                // The host's devices are copied into data. If Devices deserializes as null,
                // AddRange throws and the call returns false.
                data.AddRange(devs.Devices);
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// 取得可回放日期
        /// </summary>
        /// <param name="data">可播放日期列表</param>
        public bool SearchOldDate(out CQSearchOldDateResult data)
        {
            bool r = true;
            // Pre-set so a failed call returns an empty date result alongside false.
            data = new CQSearchOldDateResult();
            TextReader xml = null;
            HttpWebRequest apiRequest;
            HttpWebResponse response = null;
            try
            {
                string param = string.Format("SubKey={0}", SubKey);
                // Only Key goes into this URL.
                string url = string.Format("http://{0}:{1}/SearchOldDate.cgi?Key={2}", IP, Port, Key);
                apiRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                apiRequest.Credentials = new NetworkCredential(Account, Password);
                apiRequest.Timeout = apiRequest.ReadWriteTimeout = TimeOut;
                response = (HttpWebResponse)apiRequest.GetResponse();
                Stream st = response.GetResponseStream();
                xml = new StreamReader(st, new System.Text.UTF8Encoding());
                data = (CQSearchOldDateResult)m_Xml_SearchOldDateResult.Deserialize(xml);
                xml.Close();
                response.Close();

            }
            catch (Exception ex)
            {
                r = false;
                System.Diagnostics.Trace.WriteLine(ex.Message);
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
            finally
            {

            }

            return r;
        }

        /// <summary>
        /// Plain begin/end pair; the parameterless constructor lets it be built empty and filled
        /// through the properties.
        /// </summary>
        public class CQBackupRange
        {
            public CQBackupRange() { }
            public CQBackupRange(DateTime begin, DateTime end)
            {
                Begin = begin;
                End = end;
            }

            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
        }

        /// <summary>
        /// 搜索事件类型
        /// </summary>
        public List<SearchEventTypes> SearchEventType { get; set; }

        /// <summary>
        /// 下载进度件
        /// </summary>
        /// <param name="value">已下载大小</param>
        /// <param name="size">档案大小</param>
        /// <param name="pp">共用参数</param>
        public delegate bool DownloadProcessDelegate(long value, long size, object pp);

        /// <summary>
        /// 搜索事件
        /// </summary>
        public enum SearchEventTypes
        {
            /// <summary>
            /// 移动侦测
            /// </summary>
            Motion = 0,
            /// <summary>
            /// 移动感應
            /// </summary>
            PIR = 1,
            /// <summary>
            /// 警告
            /// </summary>
            Alarm = 2,
            /// <summary>
            /// 手動
            /// </summary>
            Manual = 3
        }
    }
}
