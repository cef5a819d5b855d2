using System;
using System.Text;

using System.Diagnostics;
using System.IO;
using System.Net;

namespace PlaybackSkin.CGI
{
    public class RENBEVIK
    {
        /// <summary>
        /// 轉換推移過程中發生問題時會儲存此例外物件。
        /// </summary>
        /// <value>System.Exception。</value>
        public Exception CGIError { get; set; }

        /// <summary>
        /// 設備登入密碼。
        /// </summary>
        /// <value>System.String。</value>
        public string Password { get; set; }
        /// <summary>
        /// 設備登入帳號。
        /// </summary>
        /// <value>System.String。</value>
        public string UserName { get; set; }

        /// <summary>
        /// 設備的 IP 位置。例如 192.168.2.110。
        /// </summary>
        /// <value>System.String。</value>
        public string IP { get; set; }

        /// <summary>
        /// CGI 逾時時間。
        /// </summary>
        /// <value>System.Int32。</value>
        public int TimeOut { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        public RENBEVIK()
        {
            // The value is in seconds and is applied to the request below as its timeout.
            this.TimeOut = 300;
            this.UserName = this.Password = "admin";
        }

        /// <summary>
        /// 取得設備的時間，屬於 IPCAM CGI command。
        /// </summary>
        /// <param name="date">取得的時間。
        /// 為 Date Time 型態。
        /// </param>
        /// <returns>為 Enum_QueryResult 型態。
        /// OK 表示成功。
        /// Error 表示失敗。
        /// </returns>
        public Enum_QueryResult GetNVRLastRecordTime(out DateTime date)
        {
            // On failure the caller gets the local current time, so check the result before using
            // date.
            date = DateTime.Now.ToLocalTime();
            Enum_QueryResult l_QueryResult = Enum_QueryResult.OK;

            try
            {
                // No port is added, so the device is reached on HTTP port 80 unless IP carries
                // one.
                string l_Url = "http://" + this.IP + "/cgi-bin/supervisor/Time.cgi?action=get";
                var l_Request = (HttpWebRequest)System.Net.WebRequest.Create(new Uri(l_Url));
                l_Request.Credentials = new NetworkCredential(this.UserName, this.Password);
                l_Request.Timeout = this.TimeOut * 1000;

                using (HttpWebResponse l_Response = (HttpWebResponse)l_Request.GetResponse())
                {
                var l_objStream = l_Response.GetResponseStream();
                // The reply is decoded as Big5 before it is split into lines.
                using (StreamReader l_objReader = new StreamReader(l_objStream, Encoding.GetEncoding("Big5")))
                {
                string l_Line = l_objReader.ReadToEnd();
                string[] result = l_Line.Split('\n');

                // The time is taken from the third line of the reply; fewer than three lines
                // throws and returns Error. DateTime.Parse uses the current culture.
                date = DateTime.Parse(result[2]);

                l_objReader.Close();
                l_Response.Close();
                }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetNVRLastRecordTime " + ex.Message);
                l_QueryResult = Enum_QueryResult.Error;
                // Only the last failure is kept; a later success does not clear it.
                this.CGIError = ex;
            }
            return l_QueryResult;
        }





        /// <summary>
        /// 用來表達搜尋時間的結果。
        /// </summary>
        public enum Enum_QueryResult
        {
            /// <summary>
            /// Only OK and Error are returned by the shown code.
            /// </summary>
            OK,
            Error,
            NOdata,
            NOeventid,
        }
    }

}
