/*
 * Talks to a recorder's CGI endpoints over HTTP, using the IP, Port, Username and Password
 * properties, and turns the text replies into date lists, raw strings or event rows. Every query
 * follows one pattern: build a URL, send the request with the shared timeout, read the whole body
 * as Big5, close the reader and response, then split the text into lines on '\n'. Any exception is
 * logged, stored in CGIError and reported as Enum_QueryResult.Error. Event listing is paged:
 * QueryList_First fetches the newest page and the event id, then QueryList_Backward is called
 * repeatedly, with m_LastResult holding the previous reply so that an unchanged reply ends paging.
 * When OnRefreshNewEvent has a subscriber, each page is pushed to it instead of being added to the
 * caller's list.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Linq;

using PlayBack.Define;

namespace PlayBack.CGI
{
    /// <summary>
    /// One instance holds one device's connection settings. The paging methods share m_LastResult,
    /// so two listings running at once on the same instance would compare against each other's
    /// replies.
    /// </summary>
    public class CGIFunction
    {
        /// <summary>
        /// Last response body from QueryList_First, Backward or Forward. The next Backward or
        /// Forward call returns NOdata when its reply equals this text, and that is what ends
        /// paging.
        /// </summary>
        private string m_LastResult = "";
        /// <summary>
        /// Logger used by most catch blocks; Test and IsDataForMin write to Trace instead.
        /// </summary>
        private QPrintException m_PrintException;

        #region public Property Username
        public string Username
        { get; set; }
        #endregion

        #region public Property Password
        public string Password
        { get; set; }
        #endregion

        #region public Property IP
        public string IP
        { get; set; }
        #endregion

        #region public Property Port
        public int Port
        { get; set; }
        #endregion

        #region public Property EventType
        /// <summary>
        /// Comma-separated event kinds sent as list_type in the calendar search queries; the
        /// constructor sets four kinds.
        /// </summary>
        public string EventType
        { get; set; }
        #endregion

        #region public Property Channel
        /// <summary>
        /// Channel number placed in the query URLs. Test and IsDataForDay read this property rather
        /// than their own channel parameter, while IsDataForMonth uses its parameter.
        /// </summary>
        public int Channel
        { get; set; }
        #endregion

        #region public Property CommandType
        public string CommandType
        { get; set; }
        #endregion

        #region public Property StartTime
        public DateTime StartTime
        { get; set; }
        #endregion

        #region public Property EventID
        public string EventID
        { get; set; }
        #endregion

        #region public Property CGIError
        /// <summary>
        /// Last exception caught by a query; a later successful call leaves it unchanged.
        /// </summary>
        public Exception CGIError
        { get; set; }
        #endregion

        #region private Property m_TimeOut
        /// <summary>
        /// Milliseconds applied to both Timeout and ReadWriteTimeout of each request. GetModel is
        /// the exception: it sets only Timeout, to the same 20000.
        /// </summary>
        private int m_TimeOut = 20000;
        #endregion

        #region 建構式 CGIFunction()
        public CGIFunction()
        {
            m_PrintException = new QPrintException("QQ-PlayBack", "CGI");
            Username = "";
            Password = "";
            IP = "";
            EventType = "Motion,Alarm,Manual,PIR";
            Channel = 1;
            m_LastResult = "";
            // Sets the process-wide default proxy to none, so every WebRequest created afterwards
            // anywhere in the application connects directly, not just the ones made by this class.
            WebRequest.DefaultWebProxy = null;
        }
        #endregion 建構式 CGIFunction()

        #region public Fun Test()
        /// <summary>
        /// Probes the download CGI for the year of time and returns false only if the request
        /// throws. hasdata starts true and stays true on failure. On success it is true when
        /// ContentLength is positive, so an unknown length of -1 counts as no data.
        /// </summary>
        public bool Test(DateTime time, int channel, out bool hasdata)
        {
            hasdata = true;
            bool result = true;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;

            try
            {
                // The start_time keeps only the year digits. Month through second are literal
                // zeros in the format, and a further " 00" is appended after it.
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/NetworkBk.cgi?action=download" +
                    "&GetServerTime=1&start_time={2} 00&num=255&ch={3}&MaxResolution-X=800&MaxResolution-Y=600",
                    IP, Port,
                    time.ToString("yyyy 00 00 00 00 00", DateTimeFormatInfo.InvariantInfo),
                    Channel);

                // GetResponse sends the request. A non-success HTTP status throws there and ends
                // in the catch.
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                hasdata = webResponse.ContentLength > 0;
                webResponse.Close();
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.Message);
                Trace.WriteLine(er.StackTrace);
                result = false;
            }

            return result;
        }
        #endregion public Fun Test()

        /// <summary>
        /// NOdata marks an empty, repeated or short page (fewer rows than the 20 requested) and
        /// ends paging. NOeventid marks a reply whose third line has no EVENT_ID.
        /// </summary>
        public enum Enum_QueryResult { OK, Error, NOdata, NOeventid }

        #region public Fun FindIfData_Month(DateTime date,out List<DateTime> months)
        /// <summary>
        /// Asks which months of date's year have recordings. Each month found becomes the first day
        /// of that month, listed once, in the order the reply gives.
        /// </summary>
        public Enum_QueryResult IsDataForMonth(DateTime date, string channel, out List<DateTime> months)
        {
            months = new List<DateTime>();
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;
            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/NetworkBk.cgi?action=query" +
                    "&type=record_month&hdd_num=255&channel={2}&start_time={3}",
                    IP, Port, channel, date.ToString("yyyy 00 00 00 00 00", DateTimeFormatInfo.InvariantInfo));

                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();

                string[] stringSeparators = new string[] { "\n" };
                string[] results = result.Split(stringSeparators, StringSplitOptions.None);
                // Skips the first two reply lines and the last one. Each remaining line loses its
                // first six characters before its ';'-separated month numbers are read.
                for (int i = 2; i < results.Length - 1; i++)
                {
                    results[i] = results[i].Remove(0, 6);
                    string[] days = results[i].Split(';');
                    // A line whose first entry is -1 has no months and is skipped whole.
                    if (days[0] != "-1")
                    {
                        // The last element is skipped, as it would be the piece after a trailing
                        // ';'. For example, "3;5;" splits to 3, 5 and an empty string, giving the
                        // 1st of month 3 and the 1st of month 5 of date's year.
                        for (int j = 0; j < days.Length - 1; j++)
                        {
                            DateTime dt = DateTime.Parse(
                                date.Year.ToString() + "/" + days[j] + "/1",
                                DateTimeFormatInfo.InvariantInfo);
                            if (!months.Contains(dt)) months.Add(dt);
                        }
                    }
                }
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun FindIfData_Month(DateTime date,out List<DateTime> months)

        #region public Fun FindIfData_Day(DateTime date,out List<DateTime> days)
        /// <summary>
        /// Asks which days of date's month have recordings, with the Channel property in the URL.
        /// Each day found becomes a date, listed once.
        /// </summary>
        public Enum_QueryResult IsDataForDay(DateTime date, string channel, out List<DateTime> days)
        {
            days = new List<DateTime>();
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;
            try
            {
                // start_time keeps the year and month; day through second are zeros.
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/NetworkBk.cgi?action=query" +
                    "&type=record_day&hdd_num=255&channel={2}&start_time={3}",
                    IP, Port, Channel, date.ToString("yyyy MM 00 00 00 00", DateTimeFormatInfo.InvariantInfo));

                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();

                string[] stringSeparators = new string[] { "\n" };
                string[] results = result.Split(stringSeparators, StringSplitOptions.None);

                for (int i = 2; i < results.Length - 1; i++)
                {
                    // Same line framing as the month query, but a four-character prefix is removed
                    // from each line.
                    results[i] = results[i].Remove(0, 4);
                    string[] dayparts = results[i].Split(';');
                    for (int j = 0; j < dayparts.Length - 1; j++)
                    {
                        // Any entry other than -1 starts a pass of the inner loop, which re-parses
                        // every entry on the line. The Contains check keeps each day once despite
                        // the repeated passes.
                        if (dayparts[j] != "-1")
                        {
                            // A parse failure is logged and ends only the current pass; the outer
                            // loop carries on and the method can still return OK.
                            try
                            {
                                for (int k = 0; k < dayparts.Length - 1; k++)
                                {
                                    // Builds "year/month/" from date and appends the entry. Unlike
                                    // the month query, this parse uses the current culture.
                                    DateTime dt = DateTime.Parse(date.ToString("yyyy/MM/") + dayparts[k]);
                                    if (!days.Contains(dt)) days.Add(dt);
                                }
                            }
                            catch (Exception er)
                            {
                                m_PrintException.Print(er);
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun FindIfData_Day(DateTime date,out List<DateTime> days)

        #region public Fun FindIfData_Min(DateTime date,out List<DateTime> mins)
        /// <summary>
        /// Returns the raw minute-level record text for the hour that contains date (minutes and
        /// seconds are zeroed), using the Channel property. Errors go to Trace only.
        /// </summary>
        public Enum_QueryResult IsDataForMin(DateTime date, out string data)
        {
            data = "";
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;

            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/NetworkBk.cgi?action=query" +
                    "&type=record_min&hdd_num=255&channel={2}&start_time={3}",
                    IP, Port, Channel, date.ToString("yyyy MM dd HH 00 00", DateTimeFormatInfo.InvariantInfo));

                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                data = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.Message);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun FindIfData_Min(DateTime date,out List<DateTime> mins)

        #region public Fun FindIfData_Sec(DateTime date,out string data)
        /// <summary>
        /// Reads up to five failover log entries forward from midnight of start's day and splits
        /// the reply into lines.
        /// </summary>
        public Enum_QueryResult GetNVRBackup_First(DateTime start, out List<string> data, out string eventid)
        {
            eventid = "";
            data = new List<string>();
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;

            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/Log.cgi?action=query" +
                    "&type=failover_log&log_num=5&command=forward&start_time={2}",
                    IP, Port, start.ToString("yyyy MM dd 00 00 00", DateTimeFormatInfo.InvariantInfo));
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
                data = result.Split('\n').ToList();

                // With three or fewer lines nothing is stripped: eventid stays empty and the
                // result is OK, with the raw lines in data.
                if (data.Count > 3)
                {
                    if (data[2].IndexOf("EVENT_ID") != -1)
                    {
                        // The event id is the third line minus its first nine characters.
                        eventid = data[2].Remove(0, 9);
                        // Drops the three header lines and the piece after the last '\n'. An odd
                        // number of remaining lines is reported as Error, so only an even count is
                        // accepted.
                        data.RemoveRange(0, 3);
                        data.RemoveAt(data.Count - 1);
                        if (data.Count % 2 != 0)
                        { isSuccess = Enum_QueryResult.Error; }
                    }
                    else { isSuccess = Enum_QueryResult.NOeventid; }
                }
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }

        /// <summary>
        /// Fetches the failover log page after eventid; the URL uses command=forward. With more
        /// than three lines, the first two and the last are dropped. Otherwise data holds the raw
        /// lines and the result is NOdata.
        /// </summary>
        public Enum_QueryResult GetNVRBackup_Backward(out List<string> data, string eventid)
        {
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;
            data = new List<string>();

            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/Log.cgi?action=query" +
                    "&type=failover_log&log_num=5&command=forward&id={2}", IP, Port, eventid);
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
                data = result.Split('\n').ToList();
                if (data.Count > 3)
                {
                    data.RemoveRange(0, 2);
                    data.RemoveAt(data.Count - 1);
                }
                else { isSuccess = Enum_QueryResult.NOdata; }
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }

        /// <summary>
        /// Like IsDataForMin, but one level finer: returns the raw second-level text for the minute
        /// that contains date, and logs errors through m_PrintException.
        /// </summary>
        public Enum_QueryResult IsDataForSec(DateTime date, out string data)
        {
            data = "";
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;

            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/supervisor/NetworkBk.cgi?action=query" +
                    "&type=record_sec&hdd_num=255&channel={2}&start_time={3}",
                    IP, Port, Channel, date.ToString("yyyy MM dd HH mm 00", DateTimeFormatInfo.InvariantInfo));
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                data = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun FindIfData_Sec(DateTime date,out string data)

        #region public Fun GetEventDataOneDay(DateTime date)

        #region public Fun GetEventDataOneDay(DateTime date)
        /// <summary>
        /// Collects a day's event rows as CQEventData. It reads one QueryList_First page, then
        /// calls QueryList_Backward until it stops returning OK, then splits each row on spaces:
        /// field 0 becomes Name, and fields 2 and 3 are joined and parsed as Time. When
        /// OnRefreshNewEvent has a subscriber, pages go to it and the returned list stays empty.
        /// </summary>
        public Enum_QueryResult GetEventDataOneDay(DateTime date, out List<CQEventData> list, bool isnvr = true)
        {
            list = new List<CQEventData>();
            List<string> templist = new List<string>();
            string eventid = "";
            Enum_QueryResult iserror = Enum_QueryResult.OK;

            try
            {
                // Unlike the string overload, paging still runs after a non-OK result other than
                // Error.
                iserror = QueryList_First(ref templist, ref eventid, date, isnvr);
            }
            catch (Exception exception)
            {
                m_PrintException.Print(exception);
                iserror = Enum_QueryResult.Error;
                CGIError = exception;
            }

            if (iserror == Enum_QueryResult.Error)
                return iserror;

            try
            {
                // Ends only when QueryList_Backward returns something other than OK. It returns
                // NOdata when a page is short, has two lines or fewer, or repeats m_LastResult, so
                // an unchanged reply to the same eventid ends the loop.
                while (true)
                {
                    iserror = QueryList_Backward(ref templist, eventid, date, isnvr);
                    if (iserror != Enum_QueryResult.OK) break;
                    if (templist.Count > 0) continue;
                }
            }
            catch (Exception er)
            {
                iserror = Enum_QueryResult.Error;
                CGIError = er;
                m_PrintException.Print(er);
            }

            foreach (string t in templist)
            {
                // A row with fewer than four fields, or with a date that won't parse, throws out
                // of this method, because this loop sits outside both try blocks.
                string[] temp = t.Split(' ');
                CQEventData eventdata = new CQEventData();
                eventdata.Time = DateTime.Parse(temp[2] + " " + temp[3], DateTimeFormatInfo.InvariantInfo);
                eventdata.Name = temp[0];
                list.Add(eventdata);
            }

            return iserror;
        }

        /// <summary>
        /// Same paging as the CQEventData overload, but keeps the raw rows and returns at once on
        /// any non-OK first result. A short first page therefore yields NOdata with only that page.
        /// </summary>
        public Enum_QueryResult GetEventDataOneDay(DateTime date, out List<string> list, bool isnvr = true)
        {
            list = new List<string>();
            string eventid = "";
            Enum_QueryResult iserror = Enum_QueryResult.OK;

            try
            {
                iserror = QueryList_First(ref list, ref eventid, date, isnvr);
            }
            catch (Exception exception)
            {
                m_PrintException.Print(exception);
                iserror = Enum_QueryResult.Error;
                CGIError = exception;
            }

            if (iserror != Enum_QueryResult.OK)
                return iserror;

            try
            {
                while (true)
                {
                    iserror = QueryList_Backward(ref list, eventid, date, isnvr);
                    if (iserror != Enum_QueryResult.OK) break;
                    if (list.Count > 0) continue;
                }
            }
            catch (Exception er)
            {
                iserror = Enum_QueryResult.Error;
                CGIError = er;
                m_PrintException.Print(er);
            }

            return iserror;
        }
        #endregion public Fun GetEventDataOneDay(DateTime date)

        /// <summary>
        /// Fetches the newest page of up to 20 events for start's day. It records the reply in
        /// m_LastResult and sets eventid from it for later QueryList_Backward calls.
        /// </summary>
        public Enum_QueryResult QueryList_First(ref List<string> list, ref string eventid, DateTime start, bool isnvr)
        {
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            try
            {
                HttpWebRequest webRequest;
                HttpWebResponse webResponse = null;

                string str_URI;
                // The NVR form filters by Channel and EventType and starts at 23:59:59 of start's
                // day. The other form asks only for PIR events from start's exact time, with no
                // channel.
                if (isnvr)
                {
                    str_URI = string.Format(
                        "http://{0}:{1}/cgi-bin/power/NetworkBk.cgi?action=query" +
                        "&type=search_list&list_mode=calendar&command=latest&hdd_num=255&channel={2}" +
                        "&list_num=20&list_type={3}&start_time={4}",
                        IP, Port, Channel, EventType,
                        start.ToString("yyyy MM dd 23 59 59", DateTimeFormatInfo.InvariantInfo));
                }
                else
                {
                    str_URI = string.Format(
                        "http://{0}:{1}/cgi-bin/power/NetworkBk.cgi?action=query&type=search_list" +
                        "&command=latest&hdd_num=255&list_num=20&list_type=PIR&start_time={2}",
                        IP, Port, start.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo));
                }

                Trace.WriteLine(str_URI);
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                // Saved before parsing, so the first Backward call can detect a reply identical to
                // this one.
                string result = m_LastResult = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
                List<string> tmplist = result.Split('\n').ToList();

                // Three or fewer lines leave list and eventid as they were and return OK.
                if (tmplist.Count > 3)
                {
                    if (tmplist[2].IndexOf("EVENT_ID") != -1)
                    {
                        eventid = tmplist[2].Remove(0, 9);
                        // Drops the three header lines and the piece after the last '\n'.
                        tmplist.RemoveRange(0, 3);
                        tmplist.RemoveAt(tmplist.Count - 1);
                        // Field 2 of each row is its date. The first row whose day of month
                        // differs from start's is cut, along with every row after it. Only Day is
                        // compared, so the same day number in another month passes.
                        for (int i = 0; i < tmplist.Count; i++)
                        {
                            string[] tmp = tmplist[i].Split(' ');
                            DateTime dt = DateTime.Parse(tmp[2], DateTimeFormatInfo.InvariantInfo);
                            if (dt.Day != start.Day)
                            {
                                tmplist.RemoveRange(i, tmplist.Count - i);
                                break;
                            }
                        }
                        // With a subscriber, the page goes to it as a copy and list is left
                        // untouched; without one, the rows are appended to list.
                        if (OnRefreshNewEvent != null)
                        {
                            List<string> templist = new List<string>();
                            templist.AddRange(tmplist);
                            OnRefreshNewEvent(templist, start);
                        }
                        else
                        {
                            list.AddRange(tmplist);
                        }
                        // A page shorter than the 20 requested, including one shortened by the day
                        // cut, is reported as NOdata. The string overload of GetEventDataOneDay
                        // then returns without paging.
                        if (tmplist.Count < 20) isSuccess = Enum_QueryResult.NOdata;
                    }
                    else { isSuccess = Enum_QueryResult.NOeventid; }
                }
                result = "";
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }

        /// <summary>
        /// Fetches the next 20 events after eventid. GetEventDataOneDay passes the same eventid on
        /// every call, so a reply equal to m_LastResult returns NOdata at once without parsing.
        /// </summary>
        public Enum_QueryResult QueryList_Backward(ref List<string> list, string eventid, DateTime date, bool isnvr)
        {
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;

            try
            {
                HttpWebRequest webRequest;
                HttpWebResponse webResponse = null;
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/power/NetworkBk.cgi?action=query" +
                    "&type=search_list&list_mode=calendar&command=backward&hdd_num=255&channel={2}" +
                    "&list_num=20&list_type={3}&id={4}",
                    IP, Port, Channel, EventType, eventid);
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();

                if (m_LastResult == result)
                {
                    return Enum_QueryResult.NOdata;
                }

                m_LastResult = result;
                List<string> tmplist = result.Split('\n').ToList();
                // Removes the first two lines and the trailing piece but keeps the third line,
                // unlike QueryList_First. An empty reply makes these removals throw, giving Error.
                tmplist.RemoveAt(0);
                tmplist.RemoveAt(0);
                tmplist.RemoveAt(tmplist.Count - 1);

                // Starts at index 1, so the first kept line is never date-checked. Otherwise the
                // cut at the first row from another day works as in QueryList_First.
                for (int i = 1; i < tmplist.Count; i++)
                {
                    string[] tmp = tmplist[i].Split(' ');
                    DateTime dt = DateTime.Parse(tmp[2], DateTimeFormatInfo.InvariantInfo);
                    if (dt.Day != date.Day)
                    {
                        tmplist.RemoveRange(i, tmplist.Count - i);
                        break;
                    }
                }
                // Two lines or fewer count as NOdata and are not delivered.
                if (tmplist.Count > 2)
                {
                    if (OnRefreshNewEvent != null)
                    {
                        List<string> templist = new List<string>();
                        templist.AddRange(tmplist);
                        OnRefreshNewEvent(templist, date);
                    }
                    else
                    {
                        list.AddRange(tmplist);
                    }
                    // Fewer than 20 lines, the kept third line included, are still delivered and
                    // then return NOdata.
                    if (tmplist.Count < 20) isSuccess = Enum_QueryResult.NOdata;
                }
                else { isSuccess = Enum_QueryResult.NOdata; }
                result = "";
            }
            catch (Exception er)
            {
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
                m_PrintException.Print(er);
            }

            return isSuccess;
        }

        /// <summary>
        /// Forward counterpart of QueryList_Backward, with the same comparison against m_LastResult
        /// and the same day cut. It checks from the first line and always appends to list, never
        /// raising OnRefreshNewEvent.
        /// </summary>
        public Enum_QueryResult QueryList_Forward(ref List<string> list, string eventid, DateTime date)
        {
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            try
            {
                HttpWebRequest webRequest;
                HttpWebResponse webResponse = null;
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/power/NetworkBk.cgi?action=query" +
                    "&type=search_list&list_mode=calendar&command=forward&hdd_num=255&channel={2}" +
                    "&list_num=20&list_type={3}&id={4}",
                    IP, Port, Channel, EventType, eventid);
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(Username, Password);
                webRequest.Timeout = webRequest.ReadWriteTimeout = m_TimeOut;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string result = tr.ReadToEnd();
                tr.Close();
                webResponse.Close();
                if (m_LastResult == result)
                {
                    return Enum_QueryResult.NOdata;
                }

                m_LastResult = result;
                List<string> tmplist = result.Split('\n').ToList();
                tmplist.RemoveAt(0);
                tmplist.RemoveAt(0);
                tmplist.RemoveAt(tmplist.Count - 1);

                for (int i = 0; i < tmplist.Count; i++)
                {
                    string[] tmp = tmplist[i].Split(' ');
                    DateTime dt = DateTime.Parse(tmp[2], DateTimeFormatInfo.InvariantInfo);
                    if (dt.Day != date.Day)
                    {
                        tmplist.RemoveRange(i, tmplist.Count - i);
                        break;
                    }
                }

                if (tmplist.Count > 2)
                {
                    list.AddRange(tmplist);
                }
                else
                {
                    isSuccess = Enum_QueryResult.NOdata;
                }
                result = "";
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun GetEventDataOneDay(DateTime date)

        #region public Fun GetModel(string ip,string port,string username,string password)
        /// <summary>
        /// Logs in with the given address and credentials, not the properties, and reads
        /// Video-NbrOfSources from the key=value lines into channel. channel stays 6 if the key is
        /// absent or its value is not an integer, and the result is still OK.
        /// </summary>
        public Enum_QueryResult GetModel(string ip, string port, string username, string password, out int channel)
        {
            channel = 6;
            Enum_QueryResult isSuccess = Enum_QueryResult.OK;
            HttpWebRequest webRequest;
            HttpWebResponse webResponse = null;
            try
            {
                string str_URI = string.Format(
                    "http://{0}:{1}/cgi-bin/guest/Login.cgi", ip, port);
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(str_URI));
                webRequest.Credentials = new NetworkCredential(username, password);
                webRequest.Timeout = 20000;
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Stream readerStream = webResponse.GetResponseStream();
                TextReader tr = new StreamReader(readerStream, Encoding.GetEncoding("Big5"));
                string[] stringSeparators = new string[] { "\n" };
                string[] results = tr.ReadToEnd().Split(stringSeparators, StringSplitOptions.None);
                foreach (var item in results)
                {
                    // Each line is split on '=' and matched on its first piece, so the value read
                    // is the text between the first and second '='.
                    if (item.Split('=')[0] == "Video-NbrOfSources")
                    {
                        int temp;
                        if (int.TryParse(item.Split('=')[1], out temp))
                        {
                            channel = temp;
                        }
                    }
                }
                tr.Close();
                webResponse.Close();
            }
            catch (Exception er)
            {
                m_PrintException.Print(er);
                isSuccess = Enum_QueryResult.Error;
                CGIError = er;
            }

            return isSuccess;
        }
        #endregion public Fun GetModel(string ip,string port,string username,string password)

        /// <summary>
        /// Receives a copy of each delivered page of raw rows, together with the day queried.
        /// </summary>
        public delegate void RefreshNewEventDelegate(List<string> list, DateTime date);
        /// <summary>
        /// Subscribing diverts pages from the caller's list to this event in QueryList_First and
        /// QueryList_Backward. The handler runs synchronously on the calling thread.
        /// </summary>
        public event RefreshNewEventDelegate OnRefreshNewEvent;
    }
}
