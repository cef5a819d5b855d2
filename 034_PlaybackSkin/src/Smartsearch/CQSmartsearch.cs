/*
 * Runs a native search over a time range on one channel of a networked device; the search writes
 * its results to an XML file, which is then read into a list of CQSmartSearchData and deleted. The
 * file name is built from the application base directory and the current tick count, so each call
 * writes to its own path. Failures are only traced: Search returns true in every case, and a
 * failure part-way keeps the records read so far.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;

namespace PlaybackSkin.Smartsearch
{
    public class CQSmartsearch
    {
        [DllImport("SmartSearchWrapper.dll", CharSet = CharSet.Ansi)]
        public static extern int RunSmartSearch( string uname, string pword, string ip, int port, 
            string channel,	int timeout, short sLeft, short sRight, short sTop, short sBottom, 
            string startDate , string endDate, int searchType, string filePath, 
            int motionDuration, int faceThreshold);

        public string IP { get; set; }
        public int Port { get; set; }
        public int Channel { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }

        public DateTime Begin { get; set; }
        public DateTime End { get; set; }

        public bool Search(out List<CQSmartSearchData> datas)
        {
            string xmlPath = string.Format("{0}smartsearch_{1}.txt",
                    AppDomain.CurrentDomain.SetupInformation.ApplicationBase, DateTime.Now.Ticks);

            datas = new List<CQSmartSearchData>();
            bool ret = true;

            try
            {
                // The region 0, 0, 600, 400 and the numbers 1500, 1, 5000 and 80 are fixed here;
                // both dates are passed as invariant, space-separated fields in yyyy MM dd HH mm
                // ss order.
                RunSmartSearch(Account, Password, IP, Port, Channel.ToString(), 1500,
                    0, 0, 600, 400, Begin.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo),
                    End.ToString("yyyy MM dd HH mm ss", DateTimeFormatInfo.InvariantInfo), 1, xmlPath + "", 5000, 80);

                XDocument doc = XDocument.Load(xmlPath);
                foreach (var el in doc.Root.Elements("result"))
                {
                    Trace.WriteLine(el);

                    CQSmartSearchData data = new CQSmartSearchData();

                    data.Type = el.Element("type").Value;
                    data.Channel = System.Convert.ToInt32(el.Element("channel").Value);
                    data.Like = System.Convert.ToInt32(el.Element("likelihood").Value);
                    data.RC = new Rect(System.Convert.ToDouble(el.Element("left").Value), System.Convert.ToDouble(el.Element("top").Value), 
                        System.Convert.ToDouble(el.Element("right").Value), System.Convert.ToDouble(el.Element("bottom").Value));
                    data.LocalTime = System.Convert.ToDateTime(el.Element("localtime").Value);

                    datas.Add(data);
                }

                File.Delete(xmlPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
            return ret;
        }
    }
    /// <summary>
    /// One search result as read from the file; its ToString gives only the type name.
    /// </summary>
    public class CQSmartSearchData
    {
        public string Type { get; set; }
        public int Channel { get; set; }
        public int Like { get; set; }
        public Rect RC { get; set; }
        public DateTime LocalTime { get; set; }

        public override string ToString()
        {
            return base.ToString();
        }
        
    }
}
