using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using QRecordService;
using QRecordService.Define;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace PlayBack
{
    /// <summary>
    /// 主要用來做 Q-series NVR 與錄影相關 CGI Command。
    /// </summary>
    public class QRecordCGI
    {


        /// <summary>
        /// One serializer per reply shape, created in the constructor and reused by every call on
        /// this instance.
        /// </summary>
        private XmlSerializer m_Xml_DeviceList;
        private XmlSerializer m_Xml_SearchEventResult;
        private XmlSerializer m_Xml_SearchOldDateResult;
        private XmlSerializer m_Xml_SearchRecordResult;


        /// <summary>
        /// 設定或取得 NVR 的 IP。
        /// </summary>
        /// <value>System.String。</value>
        public string IP { get; set; }

        /// <summary>
        /// 設定或取得 HTTP 通訊埠。
        /// </summary>
        /// <value>System.Int32。</value>
        public int Port { get; set; }

        /// <summary>
        /// 設定或取得遠端登入帳號。
        /// </summary>
        /// <value>System.String。</value>
        public string Account { get; set; }

        /// <summary>
        /// 設定或取得遠端登入密碼。
        /// </summary>
        /// <value>System.String。</value>
        public string Password { get; set; }

        /// <summary>
        /// 設定或取得 Http 連線逾時時間。
        /// </summary>
        /// <value>System.Int32。</value>
        public int TimeOut { get; set; }


        /// <summary>
        /// 支援當下載回放監控影像時，可取得目前下載的進度。
        /// </summary>
        /// <parameter>Value 表示目前已下載檔案的大小。
        /// </parameter>
        /// <parameter>Size 表示整個檔案的大小。
        /// </parameter>
        public event DownloadProcessDelegate OnDownloadProcess;


        /// <summary>
        /// 下載回放過程中強制結束。
        /// </summary>
        /// <value>
        /// 預設值為 False。
        /// True 表示強制結束。False 表示非強制結束。</value>
        public bool IsForceDownloadClose { get; set; }

        /// <summary>
        /// 驗證 Key。
        /// </summary>
        public int Key { get; set; }

        /// <summary>
        /// 驗證 Sub Key。
        /// </summary>
        public int SubKey { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public QRecordCGI()
        {
            // Constructing an instance also sets the static WebRequest.DefaultWebProxy to null,
            // which affects every later request in the process; TimeOut defaults to 3000, which
            // the requests below use as milliseconds for Timeout and ReadWriteTimeout, so three
            // seconds.
            this.m_Xml_DeviceList = new Microsoft.Xml.Serialization.GeneratedAssembly.CQRecordDevicesSerializer();
            this.m_Xml_SearchEventResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchEventResultSerializer();
            this.m_Xml_SearchOldDateResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchOldDateResultSerializer();
            this.m_Xml_SearchRecordResult = new Microsoft.Xml.Serialization.GeneratedAssembly.CQSearchRecordResultSerializer();

            //免除系統內建的自動驗證Proxy功能
            //讓CGI Command的執行可以更快速
            System.Net.WebRequest.DefaultWebProxy = null;

            //設定逾時時間
            this.TimeOut = 3000;

        }



        /// <summary>
        /// 依日期搜尋事件。
        /// 本功能主要用於搜尋某日期有多少事件發生。用於 Q-search 的日曆功能。
        /// </summary>
        /// <param name="date">日期。</param>
        /// <param name="data">執行結果。
        /// 為 CQSearchEventResult 型態。
        /// </param>
        /// <returns>為 True 表示成功。False 表示失敗。</returns>
        public bool SearchEventByDay(DateTime date, out CQSearchEventResult data)
        {
            // On any failure the caller gets this empty result together with false.
            data = new CQSearchEventResult();
            System.Net.HttpWebRequest l_Request = null;
            System.Net.HttpWebResponse l_Response = null;
            bool l_bOk = true;

            try
            {
                // The invariant format keeps '/' as the separator whatever the current culture;
                // with Key 5 the URL ends in SearchEventByDay.cgi?Key=5,Date=yyyy/MM/dd.
                string l_str_dateTime = string.Format("Date={0}", date.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                string l_strUrl = string.Format("http://{0}:{1}/SearchEventByDay.cgi?Key={2},{3}",
                    IP,
                    Port,
                    Key,
                    l_str_dateTime);

                l_Request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(l_strUrl));
                l_Request.Credentials = new NetworkCredential(Account, Password);
                // Both the wait for the response and each read from its stream are limited to
                // TimeOut milliseconds.
                l_Request.Timeout = l_Request.ReadWriteTimeout = this.TimeOut;
                l_Response = (HttpWebResponse)l_Request.GetResponse();

                var l_memStream = l_Response.GetResponseStream();
                TextReader l_textStream = new StreamReader(l_memStream, new UTF8Encoding());

                data = (CQSearchEventResult)this.m_Xml_SearchEventResult.Deserialize(l_textStream);

                //Clear data
                l_textStream.ReadToEnd();
                // ReadToEnd above consumes any text left after deserialization, so the reply has
                // been read through before the reader and response are closed.
                l_textStream.Close();
                l_Response.Close();
            }
            catch (Exception ex)
            {
                // Failures are only traced; the exception is neither kept nor rethrown.
                l_bOk = false;
                Trace.WriteLine(ex.Message);
            }

            return l_bOk;
        }


        /// <summary>
        /// 取得回放的 URL。主要作為啟始回放的相關參數。
        /// </summary>
        /// <param name="backups">備份區間。</param>
        /// <returns>回傳字串回放 URL。</returns>
        public string Download(List<RecordData> backups)
        {
            // Builds the same URL that DownloadDelegate requests, without sending anything.
            string strBackupArgument = "";

            foreach (RecordData range in backups)
            {
                // The first range starts the argument and each later one is appended after '&', so
                // two ranges give begin=A,end=B&begin=C,end=D. An empty list leaves the argument
                // empty and the URL ends in Key=5, with a trailing comma.
                if (string.IsNullOrEmpty(strBackupArgument))
                {
                    strBackupArgument = string.Format("begin={0},end={1}", range.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), range.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else
                {
                    strBackupArgument += string.Format("&begin={0},end={1}", range.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), range.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }

            }

            // Key and the range list share one query value, separated by a comma; Begin and End
            // are written in the invariant yyyy/MM/dd HH:mm:ss form, space included.
            string strUrl = string.Format("http://{0}:{1}/Backup.cgi?Key={2},{3}",
                IP,
                Port,
                Key,
                strBackupArgument);

            return strUrl;
        }

        /// <summary>
        /// 下載回放的影音檔。
        /// </summary>
        /// <param name="backups">回放的時間區間。</param>
        /// <param name="fullname">下載儲存為的檔名。</param>
        /// <returns>為 True 表示成功。為 False 表示失敗。</returns>
        /// <example>本範例支援播放但不下載檔案。
        /// <code>
        /// var l_Result = Download(l_list);
        /// MediaElement1.Source = new Uri(l_Result);
        /// </code>
        /// 
        /// 本範例支援播放也支援下載檔案。
        /// <code>
        /// var l_Result = Download(l_list);
        /// MediaElement1.Source = new Uri(l_Result);
        /// DownloadDelegate(l_list, "D:\\123.avi");
        /// </code>
        /// 
        /// 支援強制關閉下載過程。
        /// <code>
        /// QRecord.IsForceDownloadClose = true ;
        /// </code>
        /// </example>
        public bool DownloadDelegate(List<RecordData> backups, string fullname)
        {
            //檢查是否為強制結束
            string l_Ext = "avi";
            // Stays true on every path except an exception: a forced stop, a status other than OK,
            // or a missing or zero Content-Length all return true.
            bool l_bOk = true;

            // This class never resets IsForceDownloadClose, so once it is set every later call
            // returns true at once, with no request, until the caller clears it.
            if (IsForceDownloadClose == false)
            {
                #region 取得下載的內容
                // The range argument is built exactly as in Download.
                string strBackupArgument = "";

                foreach (RecordData range in backups)
                {
                    if (string.IsNullOrEmpty(strBackupArgument))
                    {
                        strBackupArgument = string.Format("begin={0},end={1}", range.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), range.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    }
                    else
                    {
                        strBackupArgument += string.Format("&begin={0},end={1}", range.Begin.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo), range.End.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    }

                }
                #endregion

                #region 下載檔案之程序
                //影片下載作業
                string l_Url = string.Format("http://{0}:{1}/Backup.cgi?Key={2},{3}",
                IP,
                Port,
                Key,
                strBackupArgument);

                //取得檔案大小並建立 network stream
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(l_Url);
                // Extension includes the dot and the comparison below is case-sensitive, so only a
                // name ending in lower-case .mp4 sets the content type.
                FileInfo l_File = new FileInfo(fullname);
                l_Ext = l_File.Extension;

                // An MP4 name asks the recorder for an MP4 backup instead of an AVI.
                if (l_Ext == ".mp4")
                    req.ContentType = "video/mp4";

                // No Timeout is set on this request, so it keeps the HttpWebRequest default rather
                // than TimeOut.
                req.Credentials = new NetworkCredential(Account, Password);

                HttpWebResponse l_Response = null;
                FileStream l_FileStream = null;
                try
                {
                    l_Response = (HttpWebResponse)req.GetResponse();

                    //取得檔案
                    if (l_Response.StatusCode == HttpStatusCode.OK)
                    {

                        // A reply without a length (-1) or with length zero writes no file.
                        if (l_Response.ContentLength > 0)
                        {
                            Stream stream = l_Response.GetResponseStream();
                            byte[] buffer = new byte[8192];
                            string l_TempName = string.Format("{0}.{1}", fullname, l_Ext);
                            // The data goes to fullname itself, replacing any existing file;
                            // FileShare.ReadWrite lets other readers and writers open the file
                            // while the download runs.
                            l_FileStream = new FileStream(fullname, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                            int l_Count = 0;
                            // The stop flag is checked before each read of up to 8192 bytes; a
                            // stop leaves the bytes already written in the closed file and still
                            // returns true.
                            do
                            {
                                //檢查是否為強制結束 !
                                if (IsForceDownloadClose == true)
                                    break;

                                l_Count = stream.Read(buffer, 0, buffer.Length);

                                if (l_Count > 0)
                                {
                                    l_FileStream.Write(buffer, 0, l_Count);

                                    // Each call passes the bytes written so far and the total, for
                                    // example 16384 and 1000000 after two full chunks; the
                                    // handler's bool return is ignored.
                                    if (OnDownloadProcess != null)
                                        OnDownloadProcess(l_FileStream.Length, l_Response.ContentLength);
                                }

                            }
                            while (l_Count > 0);

                            l_FileStream.Close();
                        }
                    }

                    // On success the response is closed here; on failure the catch closes it.
                    l_Response.Close();

                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                    // A failure after the file was opened leaves the partly written file as it is.
                    l_bOk = false;
                    if (l_Response != null)
                        l_Response.Close();
                    // On a full disk closing flushes the rest again and throws, after the file is
                    // closed.
                    try
                    {
                        if (l_FileStream != null)
                            l_FileStream.Close();
                    }
                    catch (IOException)
                    {
                    }
                }
                #endregion
            }

            return l_bOk;
        }


        /// <summary>
        /// 搜尋錄影區間
        /// </summary>
        /// <param name="date">想要被搜尋的日期。</param>
        /// <param name="data">搜尋結果。因為是同步處理所以執行結束後就會執行本變數。
        /// 為 CQSearchRecordResult 型態。
        /// </param>
        /// <returns>回傳錄影結果。
        /// True 表示成功。
        /// False 表示失敗。
        /// </returns>
        public bool SearchRecordByDay(DateTime date, out CQSearchRecordResult data)
        {
            // Same request and error handling as SearchEventByDay; only the command, the added
            // flag and the reply type differ.
            data = new CQSearchRecordResult();
            System.Net.HttpWebRequest l_Request = null;
            System.Net.HttpWebResponse l_Response = null;
            bool l_bOk = true;

            try
            {
                //format
                string l_str_dateTime = string.Format("Date={0}", date.ToString("yyyy/MM/dd", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                //搜尋錄影
                string l_strUrl = string.Format("http://{0}:{1}/SearchRecordByDay.cgi?Key={2},{3},IsOnlyDateTimeRange=True",
                    IP,
                    Port,
                    Key,
                    l_str_dateTime);

                // The flag is joined to Key and Date by a comma, giving
                // ...?Key=5,Date=yyyy/MM/dd,IsOnlyDateTimeRange=True.
                l_Request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(l_strUrl));
                l_Request.Credentials = new NetworkCredential(Account, Password);
                l_Request.Timeout = l_Request.ReadWriteTimeout = this.TimeOut;
                l_Response = (HttpWebResponse)l_Request.GetResponse();

                var l_memStream = l_Response.GetResponseStream();
                TextReader l_textStream = new StreamReader(l_memStream, new UTF8Encoding());

                data = (CQSearchRecordResult)this.m_Xml_SearchRecordResult.Deserialize(l_textStream);

                //Clear data
                l_textStream.ReadToEnd();
                l_textStream.Close();
                l_Response.Close();
            }
            catch (Exception ex)
            {
                l_bOk = false;
                Trace.WriteLine(ex.Message);
            }

            return l_bOk;
        }

        /// <summary>
        /// 取得設備清單。
        /// </summary>
        /// <param name="data">存放設備清單。
        /// 為 List(Of CQRecordDevice)。</param>
        /// <returns>為 True 表示成功。為 False 表示失敗。</returns>
        public bool GetDeviceList(out List<CQRecordDevice> data)
        {
            // The list is filled only from a successful reply; on failure the caller gets it empty
            // together with false.
            data = new List<CQRecordDevice>();

            bool l_bOk = true;
            HttpWebRequest l_Request;
            HttpWebResponse l_Response = null;
            try
            {

                // This request sends no Key value; IDTypes=Key is passed exactly as written.
                string l_strUrl = string.Format("http://{0}:{1}/GetDeviceList.cgi?IDTypes=Key",
                  IP,
                  Port);

                l_Request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(l_strUrl));
                l_Request.Credentials = new NetworkCredential(Account, Password);
                l_Request.Timeout = l_Request.ReadWriteTimeout = TimeOut;
                l_Response = (HttpWebResponse)l_Request.GetResponse();

                var l_memStream = l_Response.GetResponseStream();
                TextReader l_textStream = new StreamReader(l_memStream, new UTF8Encoding());

                //by xml , data struct
                CQRecordDevices l_data = (CQRecordDevices)this.m_Xml_DeviceList.Deserialize(l_textStream);
                // A reply whose Devices is null makes AddRange throw, which is caught, so the
                // method returns false with the list still empty.
                data.AddRange(l_data.Devices);

                l_textStream.Close();
                l_Response.Close();
            }
            catch (Exception ex)
            {
                l_bOk = false;
                Trace.WriteLine(ex.Message);

            }

            return l_bOk;

        }

        /// <summary>
        /// 搜尋過去的日期。
        /// </summary>
        /// <param name="data">為 CQSearchOldDateResult 型態。</param>
        /// <returns>為 True 表示搜尋成功。為 False 表示搜尋失敗。</returns>
        public bool SearchOldDate(out CQSearchOldDateResult data)
        {
            bool l_bOk = true;
            // On failure the caller gets this empty result with false; otherwise it is replaced by
            // the deserialized reply.
            data = new CQSearchOldDateResult();

            HttpWebRequest l_Request;
            HttpWebResponse l_Response = null;
            try
            {
                string l_Argument = string.Format("SubKey={0}", SubKey);

                string l_strUrl = string.Format("http://{0}:{1}/SearchOldDate.cgi?Key={2}",
                IP,
                Port,
                Key);

                // Uses the same credentials and TimeOut as the other searches.
                l_Request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(l_strUrl));
                l_Request.Credentials = new NetworkCredential(Account, Password);
                l_Request.Timeout = l_Request.ReadWriteTimeout = TimeOut;
                l_Response = (HttpWebResponse)l_Request.GetResponse();

                var l_memStream = l_Response.GetResponseStream();
                TextReader l_textStream = new StreamReader(l_memStream, new UTF8Encoding());

                data = (CQSearchOldDateResult)    this.m_Xml_SearchOldDateResult.Deserialize(l_textStream);

                l_textStream.Close();
                l_Response.Close();
            }
            catch (Exception ex)
            {
                l_bOk = false;
                Trace.WriteLine(ex.Message);
            }

            return l_bOk;
        }

        /// <summary>
        /// 用來規範錄影時間區間，主要為初始時間與結束時間。
        /// 在此功能中，初始與結束時間的直並沒有做合法性檢查。
        /// </summary>
        public class CQBackupRange
        {
            /// <summary>
            /// CQBackupRange holds Begin and End without checking their order; the parameterless
            /// constructor leaves both at DateTime's default value.
            /// </summary>
            public CQBackupRange()
            {

            }

            public CQBackupRange(DateTime begin, DateTime end)
            {
                this.Begin = begin;
                this.End = end;
            }

            /// <summary>
            /// 回放/備份的開始時間。
            /// </summary>
            /// <value>System Date Time 型態。</value>
            public DateTime Begin { get; set; }

            /// <summary>
            /// 回放/備份的結束時間。
            /// </summary>
            /// <value>System Date Time 型態。</value>
            public DateTime End { get; set; }
        }


        /// <summary>
        /// Progress callback: value is the bytes written so far and size the Content-Length;
        /// DownloadDelegate ignores what it returns.
        /// </summary>
        public delegate bool DownloadProcessDelegate(long value, long size);

    }

}
