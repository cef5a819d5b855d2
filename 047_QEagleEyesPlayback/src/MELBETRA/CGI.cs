using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using QEagleEyesPlayback.Define;

namespace MELBETRA.CGI
{
    /// <summary>
    /// Client of a recorder's storage CGI (NetworkBk.cgi) for the channels in Channels: the days and minutes that
    /// hold recordings, and the event log paged back from a time. Each call is one blocking HTTP GET with the
    /// account's credentials; a failure is traced and returned as QUERY_ERROR.
    /// </summary>
    public class CGI
    {
        public enum SearchEventTypes
        {
            Motion,
            PIR,
            Alarm,
            Manual
        }

        /// <summary>
        /// QUERY_SUCCESS after a full page of events (more may follow), QUERY_NODATA after the last one.
        /// </summary>
        public enum Enum_QueryResult
        {
            QUERY_SUCCESS,
            QUERY_NODATA,
            QUERY_NOEVENTID,
            QUERY_ERROR
        }

        public class CQRecordRange
        {
            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
        }

        /// <summary>
        /// Events asked for in one page.
        /// </summary>
        private const int ListNum = 20;

        public string Account { get; set; }
        public string Password { get; set; }
        public string IP { get; set; }
        public int Port { get; set; }
        public int TimeOut { get; set; }

        /// <summary>
        /// 1-based channels; sent as one space-separated list.
        /// </summary>
        public List<int> Channels { get; set; }

        public List<SearchEventTypes> SearchEventType { get; set; }

        public CGI()
        {
            Account = Password = "admin";
            TimeOut = 10000;
            Channels = new List<int>();
            SearchEventType = new List<SearchEventTypes>() { SearchEventTypes.Motion };
        }

        private string Get(string page)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(string.Format("http://{0}:{1}{2}", IP, Port, page)));
            request.Credentials = new NetworkCredential(Account, Password);
            request.Timeout = request.ReadWriteTimeout = TimeOut;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII))
            {
                return reader.ReadToEnd();
            }
        }

        private string ChannelList()
        {
            return string.Join(" ", Channels.Select(x => x.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The days of month's month with a recording on any of the channels (answer lines "day=3;17;&amp;channel=1",
        /// "day=-1;" for none).
        /// </summary>
        public Enum_QueryResult IsDataForDay(DateTime month, out List<DateTime> days)
        {
            days = new List<DateTime>();
            try
            {
                string result = Get(string.Format("/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_day&hdd_num=255&channel={0}&start_time={1}",
                    ChannelList(), month.ToString("yyyy MM 00 00 00 00", DateTimeFormatInfo.InvariantInfo)));
                foreach (string line in result.Split('\n').Where(x => x.StartsWith("day=")))
                {
                    foreach (string day in line.Substring(4).Split('&')[0].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int d = int.Parse(day, CultureInfo.InvariantCulture);
                        DateTime date = d > 0 ? new DateTime(month.Year, month.Month, d) : DateTime.MinValue;
                        if (d > 0 && !days.Contains(date))
                        {
                            days.Add(date);
                        }
                    }
                }
                days.Sort();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return Enum_QueryResult.QUERY_ERROR;
            }
            return Enum_QueryResult.QUERY_SUCCESS;
        }

        /// <summary>
        /// The recorded ranges of day on any of the channels. The answer's "min=" line holds per channel one piece
        /// a hour ("...;"), each a hex digit per 4 minutes (lowest bit the first minute) and a filler digit.
        /// </summary>
        public Enum_QueryResult IsDataForMin(DateTime day, out List<CQRecordRange> ranges)
        {
            ranges = new List<CQRecordRange>();
            bool[] minutes = new bool[24 * 60 + 1];
            try
            {
                string result = Get(string.Format("/cgi-bin/supervisor/NetworkBk.cgi?action=query&type=record_min&hdd_num=255&channel={0}&start_time={1}",
                    ChannelList(), day.ToString("yyyy MM dd 00 00 00", DateTimeFormatInfo.InvariantInfo)));
                foreach (string line in result.Split('\n').Where(x => x.StartsWith("min=")))
                {
                    string[] hours = line.Substring(4).Split(';');
                    for (int h = 0; h < 24 && h < hours.Length; h++)
                    {
                        for (int c = 0; c < 15 && c < hours[h].Length; c++)
                        {
                            int bits = Convert.ToInt32(hours[h].Substring(c, 1), 16);
                            for (int b = 0; b < 4; b++)
                            {
                                minutes[h * 60 + c * 4 + b] |= (bits >> b & 1) == 1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return Enum_QueryResult.QUERY_ERROR;
            }
            CQRecordRange range = null;
            for (int m = 0; m < minutes.Length; m++)
            {
                if (minutes[m] && range == null)
                {
                    range = new CQRecordRange() { Begin = day.Date.AddMinutes(m) };
                    ranges.Add(range);
                }
                else if (!minutes[m] && range != null)
                {
                    range.End = day.Date.AddMinutes(m);
                    range = null;
                }
            }
            return Enum_QueryResult.QUERY_SUCCESS;
        }

        /// <summary>
        /// The newest page of events at or before from, of the types in SearchEventType; eventid receives the
        /// listing's id, with which QueryList_Backward pages on. A recorder (isnvr) is asked for the channels.
        /// </summary>
        public Enum_QueryResult QueryList_First(ref List<CQEventListData> list, ref string eventid, DateTime from, bool isnvr)
        {
            string page = string.Format("/cgi-bin/power/NetworkBk.cgi?action=query&type=search_list&list_mode=calendar&command=latest&hdd_num=255{0}&list_num={1}&list_type={2}&start_time={3}",
                isnvr ? "&channel=" + ChannelList() : "", ListNum, string.Join(",", SearchEventType.Distinct()),
                from.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo));
            return QueryList(page, ref list, ref eventid, from);
        }

        /// <summary>
        /// The next page back of the listing eventid.
        /// </summary>
        public Enum_QueryResult QueryList_Backward(ref List<CQEventListData> list, string eventid, DateTime from, bool isnvr)
        {
            string page = string.Format("/cgi-bin/power/NetworkBk.cgi?action=query&type=search_list&list_mode=calendar&command=backward&hdd_num=255{0}&list_num={1}&list_type={2}&id={3}",
                isnvr ? "&channel=" + ChannelList() : "", ListNum, string.Join(",", SearchEventType.Distinct()), eventid);
            return QueryList(page, ref list, ref eventid, from);
        }

        /// <summary>
        /// Reads a page: "EVENT_ID=id", then a line "name channel yyyy/MM/dd HH:mm:ss" per event (the name may hold
        /// spaces). Events after from are left out.
        /// </summary>
        private Enum_QueryResult QueryList(string page, ref List<CQEventListData> list, ref string eventid, DateTime from)
        {
            try
            {
                List<string> lines = Get(page).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(2).ToList();
                if (lines.Count == 0 || !lines[0].StartsWith("EVENT_ID="))
                {
                    return Enum_QueryResult.QUERY_NOEVENTID;
                }
                eventid = lines[0].Substring(9);
                lines.RemoveAt(0);
                foreach (string line in lines)
                {
                    string[] words = line.Split(' ');
                    CQEventListData data = new CQEventListData();
                    data.Time = DateTime.ParseExact(words[words.Length - 2] + " " + words[words.Length - 1], "yyyy/MM/dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    data.Channel = int.Parse(words[words.Length - 3], CultureInfo.InvariantCulture);
                    data.Name = string.Join(" ", words.Take(words.Length - 3));
                    if (data.Time <= from)
                    {
                        list.Add(data);
                    }
                }
                return lines.Count < ListNum ? Enum_QueryResult.QUERY_NODATA : Enum_QueryResult.QUERY_SUCCESS;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return Enum_QueryResult.QUERY_ERROR;
            }
        }

        /// <summary>
        /// The sizes of the channel's main (high) and sub (low) stream, which the player and the backup ask the
        /// recorder for. The recorder's query for them is not known here: these are the sizes the All in One player
        /// asks for (its RecordResolution and LiveResolution).
        /// </summary>
        public Enum_QueryResult GetVideoSize(out System.Windows.Size high, out System.Windows.Size low, int channel)
        {
            high = new System.Windows.Size(1920, 1080);
            low = new System.Windows.Size(720, 480);
            return Enum_QueryResult.QUERY_SUCCESS;
        }
    }
}
