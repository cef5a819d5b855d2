/*
 * Talks to a networked camera over HTTP CGI endpoints, using the host, port, channel and
 * credentials from the Device property. GetEzum and GetDCCSList POST a query, then pull values out
 * of the plain-text reply by searching for "key=value" lines ended by "\n". GetEzum builds a
 * two-level dictionary of item sets and their items, and GetDCCSList builds a flat key-to-value
 * map. Each Set* method, plus Reboot and ResetDefault, POSTs one "name=...&value=..." form body to
 * DVR.cgi. The zoom and focus methods instead send a fixed serial data string by GET to
 * Serial.cgi. Device must be assigned before any call, and every request goes through the private
 * Get or Post helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WPF_QDCCST.Define;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace RenbeVik
{
    /// <summary>
    /// Apart from Device, the class holds no state of its own, so one instance can be reused for
    /// any number of calls once Device is set.
    /// </summary>
    public class CQCGI
    {
        public CQCGI()
        {
            // WebRequest.DefaultWebProxy is static, so this turns off the default proxy for every
            // WebRequest in the process, not just this instance's. Later requests connect directly
            // to the device.
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Every request method reads IP, Port, Channel, Account and Password from here without a
        /// null check. The Set* and zoom/focus methods catch the resulting exception and return
        /// false. GetEzum, GetEzumValue and GetValue let it propagate.
        /// </summary>
        public CQDevice Device { get; set; }

        /// <summary>
        /// Get Ezum DataList & Item List
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public bool GetEzum(out Dictionary<string, CQEzumItem> datas)
        {
            // datas is created before any request, so it is never null on return. GetEzum has no
            // try/catch, so network errors, parse errors and duplicate keys reach the caller as
            // exceptions.
            datas = new Dictionary<string, CQEzumItem>();
            bool result = true;
            // Unlike the setters, the capability query goes to Capability.cgi under
            // cgi-bin/nobody, with a form body carrying channel and remote=4.
            string url = string.Format("http://{0}:{1}/cgi-bin/nobody/Capability.cgi", Device.IP, Device.Port, Device.Channel);
            string content = string.Format("action=ezum&channel={0}&remote=4", Device.Channel);
            // Post throws on connection failure or an HTTP error status. Nothing here catches it.
            string res = Post(url, content);
            string value;
            // Reads the top-level list of set names for this channel. If the key is missing, value
            // stays "" and the loop below runs zero times, giving an empty dictionary.
            GetValue(res, string.Format("Ezum.CH{0}.items", Device.Channel), out value);

            // Only the part of each comma-separated entry before its ";" is kept as the set name.
            List<string> sets = GetEzumItems(value);
            for (int i = 0; i < sets.Count; i++)
            {
                CQEzumItem set = new CQEzumItem();
                set.Name = sets[i];
                // Dictionary.Add throws ArgumentException if the reply lists the same set name
                // twice.
                datas.Add(set.Name, set);
                // Looks up the per-set item list. The value variable is reused, so each set's
                // names are parsed before the next lookup overwrites them.
                GetValue(res, string.Format("Ezum.CH{0}.{1}.items", Device.Channel, sets[i]), out value);
                List<string> sitems = GetEzumItems(value);
                for (int j = 0; j < sitems.Count; j++)
                {

                    CQEzumItem item = new CQEzumItem();
                    item.Name = sitems[j];
                    // GetEzumValue fills Command, Type, Value and the List or Bar data from the
                    // same reply text. Duplicate item names in one set make the Add below throw.
                    GetEzumValue(res, string.Format("Ezum.CH{0}.{1}.{2}", Device.Channel, sets[i], sitems[j]), item);
                    set.Items.Add(item.Name, item);
                }
            }
            // result is never set to false, so a normal return always reports true. Failures only
            // show up as exceptions.
            return result;
        }

        /// <summary>
        /// ezum items seperated ';', ',' character
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private List<string> GetEzumItems(string src)
        {
            // For an input such as "Basic;1,Advanced;2", the result is ["Basic", "Advanced"]. An
            // empty input gives an empty list.
            List<string> items = new List<string>();
            // RemoveEmptyEntries drops blanks from doubled or trailing commas, so "a;1,,b;2,"
            // still yields two entries.
            string[] strs = src.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < strs.Length; i++)
            {
                // Each entry must contain a ";". If it doesn't, IndexOf returns -1 and Remove(-1)
                // throws ArgumentOutOfRangeException.
                int idx = strs[i].IndexOf(";");
                items.Add(strs[i].Remove(idx));
            }
            return items;
        }

        /// <summary>
        /// Ezum명령을 전달한다.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool SetEzum(string command, int value)
        {
            // command and value go into the form body as they are, with no URL encoding. A command
            // containing "&" or "=" would therefore change which fields the server sees.
            const string PORT_STR = "action=ezum&command=set&channel={0}&code={1}&value={2}";
            bool result = true;
            try
            {
                // Unlike the capability query in GetEzum, the set request is posted to DVR.cgi
                // under cgi-bin/supervisor.
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port, Device.Channel);
                string content = string.Format(PORT_STR, Device.Channel, command, value);
                // The reply body is read but not inspected, so true means only that the request
                // completed without an exception.
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                // Any exception from building or sending the request is written to Trace and
                // turned into a false return.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// model string 을 파싱 한다. Ezum.CH4.Basic.SubRange.1=255:2048
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private bool GetEzumValue(string src, string item, CQEzumItem dst)
        {
            // Fills dst from the first line of src that contains item. When no such line exists,
            // dst is left exactly as the caller built it. The method always returns true.
            bool result = true;
            int idx = src.IndexOf(item);
            if (idx >= 0)
            {
                // The matched line must end with "\n". Otherwise IndexOf gives -1, end - idx is
                // negative, and Substring throws ArgumentOutOfRangeException.
                int end = src.IndexOf("\n", idx);
                string value = src.Substring(idx, end - idx);
                // strs[0] is the key and strs[1] the data after the first "=". A line with nothing
                // after "=" has no strs[1], so the List and Bar cases would throw
                // IndexOutOfRangeException.
                string[] strs = value.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                // The key is split on "." and must have exactly seven parts: "Ezum", "CH<n>", set,
                // name, command, type, value. For example, "Ezum.CH4.Basic.Gain.GC.Bar.3" gives
                // Name "Gain", Command "GC", Type "Bar" and Value 3.
                string[] items = strs[0].Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                // A key with any other part count leaves Name, Command, Value and Type untouched.
                // The switch below then works on whatever Type dst already had.
                if (items.Length == 7)
                {
                    dst.Name = items[3];// 이름
                    dst.Command = items[4]; //명령
                    // int.Parse throws FormatException if the seventh part is not an integer, and
                    // OverflowException if it is out of range.
                    dst.Value = int.Parse(items[6]); // 값
                    dst.Type = items[5]; // 타입
                }
                // Only "List" and "Bar" carry extra data after "=". Any other Type leaves ListItem
                // and the bar limits unchanged.
                switch (dst.Type)
                {
                    // The list after "=" uses the same "name;x,name;x" form as the item lists, so
                    // only the names before each ";" are appended to ListItem.
                    case "List": dst.ListItem.AddRange(GetEzumItems(strs[1])); break;
                    case "Bar":
                        // A Bar value is "min:max". For example, "0:100" gives BarMin 0 and BarMax
                        // 100. Fewer than two parts throws IndexOutOfRangeException, and
                        // non-numbers throw FormatException.
                        string[] values = strs[1].Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                        dst.BarMin = double.Parse(values[0]);
                        dst.BarMax = double.Parse(values[1]);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Get DCCS DeviceList
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetDCCSList(out Dictionary<string, string> data)
        {
            // Returns false only when an exception was caught. An empty or unexpected reply still
            // returns true with an empty or partial dictionary.
            bool result = true;
            // data is assigned before the try, so on failure the caller gets whatever entries were
            // added before the exception.
            data = new Dictionary<string, string>();
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port, Device.Channel);
                // A "get" with no name asks for the whole parameter set of the channel, and the
                // reply is searched by key below.
                string content = string.Format("action=avk&command=get&channel={0}", Device.Channel);
                string res = Post(url, content);
                // The full reply is written to Trace, which makes it possible to check the key
                // layout GetValue depends on.
                Trace.WriteLine(res);
                string values;
                // If ItemList is missing, values is "". The split then yields no keys and the
                // method returns true with an empty dictionary.
                GetValue(res, string.Format("DVR.Device.CH{0}.ItemList", Device.Channel), out values);
                string[] keys = values.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                // Distinct removes repeated names in ItemList. Without it, data.Add would throw
                // ArgumentException on the second copy and the method would return false.
                List<string> uniqueItems = keys.Distinct().ToList();
                for (int i = 0; i < uniqueItems.Count; i++)
                {
                    string vs;
                    // Each value key is the device prefix plus the item name. For item
                    // "Server.UploadMode" on channel 8, this gives
                    // "DVR.Device.CH8.Server.UploadMode".
                    string target = string.Format("DVR.Device.CH{0}.{1}", Device.Channel, uniqueItems[i]);
                    // A name listed in ItemList but with no value line of its own is stored with
                    // the value "".
                    GetValue(res, target, out vs);
                    data.Add(uniqueItems[i], vs);
                }
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                // After the trace output, a caught exception turns into a false return. Entries
                // already added to data are kept.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// target string 을 파싱 한다. DVR.Device.CH8.Server.UploadMode=1
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private bool GetValue(string src, string item, out string dst)
        {
            // Returns the text after the first match of item, up to "\n", with the key and every
            // "=" removed. dst is "" when item is not found, and the return value is always true.
            bool result = true;
            dst = "";
            // IndexOf matches plain substrings anywhere in src, not only at the start of a line.
            // The first occurrence wins.
            int idx = src.IndexOf(item);
            if (idx >= 0)
            {
                // The value line must end with "\n". Otherwise end is -1 and Substring throws
                // ArgumentOutOfRangeException. A "\r" before the "\n" would stay in the result.
                int end = src.IndexOf("\n", idx);
                string value = src.Substring(idx, end - idx);
                // For "DVR.Device.CH8.Server.UploadMode=1" with item
                // "DVR.Device.CH8.Server.UploadMode", this leaves "=1".
                value = value.Replace(item, "");
                // Every "=" is removed, not just the separator, so a value that itself contains
                // "=" comes back without them. "=1" becomes "1".
                dst = value.Replace("=", "");
            }
            return result;
        }

        /// <summary>
        /// target string 을 파싱 한다. DVR.Device.CH8.Server.UploadMode=1
        /// </summary>
        /// <param name="src"></param>
        /// <param name="item"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private bool GetValue(string src, string item, out int dst)
        {
            // Same lookup as the string overload, but parses the text as an integer. dst stays 0
            // when the key is missing or the text does not parse.
            bool result = true;
            dst = 0;
            int idx = src.IndexOf(item);
            if (idx >= 0)
            {
                int end = src.IndexOf("\n", idx);
                string value = src.Substring(idx, end - idx);
                value = value.Replace(item, "");
                value = value.Replace("=", "");
                // TryParse sets dst to 0 on failure rather than throwing. For example, "=12"
                // becomes "12" and then 12, while "=on" gives 0.
                int.TryParse(value, out dst);
            }
            return result;
        }

        /// <summary>
        /// 조도센서 값 설정
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetLux(int data)
        {
            // All Set* methods follow this pattern: a form body naming one parameter and its value
            // is POSTed to DVR.cgi for Device.Channel. They return false only when an exception is
            // caught.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=IRTurnOnLevel&value={1}";
            bool result = true;
            try
            {
                // Only IP and Port are used in the URL. The channel goes in the form body.
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                // The reply is not checked, so the device may refuse a value and this method still
                // returns true.
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                // Exceptions from a null Device, connection failures and HTTP error statuses all
                // end here as false.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// IR 제어방식 설를 선택
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetIRControl(int data)
        {
            // The int goes to the IRControl parameter unchanged. No range check is done on this
            // side.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=IRControl&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// IR 지연시간 설정
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetIRDelayTime(int data)
        {
            // The value is passed through to the IRExtendTime parameter without conversion or
            // limits.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=IRExtendTime&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// IR 강도조절
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetIREnhance(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=IRIntensity&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The bool is mapped to one of two levels: true sends 10 and false sends 5.
                string content = string.Format(PORT_STR, Device.Channel, data ? 10 : 5);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 노이즈리덕션 3D Mode Set
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetDenoise_3D(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Denoise&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // Any int is sent as given to the Denoise parameter. This method does not check
                // ranges.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 노이즈리덕션 2D Mode
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetDenoise_2D(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Denoise2D&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // Same request as SetDenoise_3D, but the Denoise2D parameter is set instead.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 고정 셔터 Mode
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetFixedShutter(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=FixShutter&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The value is passed through to FixShutter without change.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// CCD 내 전자 슬로우 셔터 선택
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetSlowShutter(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=SlowShutter&value={1}";
            bool result = true;
            try
            {

                // Only the first two format arguments are placed into the URL, so it is the same
                // DVR.cgi address used by the other setters.
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port, Device.Channel, data);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 노출 값 설정
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetExposureValue(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=ExposureValue&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // data is passed unchanged into the ExposureValue field.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 포커스
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetXarinaFocusMode(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=XarinaFocusMode&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The parameter sent is named XarinaFocusMode, which differs from the method's own
                // name prefix.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 밝기 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetBrightness(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=XarinaBrightness&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The method is SetBrightness, but the device parameter sent is XarinaBrightness.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 대비
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetContrast(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Contrast&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // data goes to the Contrast parameter with no range checking here.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 채도
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetSaturation(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=XarinaColorSaturation&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The parameter sent is XarinaColorSaturation.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 색
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetHue(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Hue&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // data goes to the Hue parameter as is.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 영상 선명도 조절
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetSharpness(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=XarinaShapness&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The parameter name is sent as XarinaShapness, spelled exactly as in the
                // constant. Renaming it would change which parameter the device receives.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// AWE
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetAWE(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=XarinaWhiteBalance&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The method is SetAWE, but it writes the XarinaWhiteBalance parameter.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// WDR
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetWDR(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=WDR&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // data goes unchanged to the WDR parameter.
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Defog
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetDefog(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Defog&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The bool is sent as 1 for true and 0 for false. The other bool setters below use
                // the same mapping.
                string content = string.Format(PORT_STR, Device.Channel, data ? 1 : 0);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// OSD 메뉴 비율
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetDisplayZoomRatio(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=DisplayOSD&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // The method is named for a zoom ratio, but the parameter sent is DisplayOSD, with
                // 1 or 0.
                string content = string.Format(PORT_STR, Device.Channel, data ? 1 : 0);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Video System Type 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetVideoSystem(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=VideoSystem&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 이미지 플립 효과  반전 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetFlip(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Flip&value={1}";
            bool result = true;
            try
            {
                // The URL has no placeholders beyond IP and Port, so it is the same DVR.cgi
                // address as the other setters.
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port, Device.Channel, data ? 1 : 0);
                string content = string.Format(PORT_STR, Device.Channel, data ? 1 : 0);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 거울 상 
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetMirror(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Mirror&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // true sends Mirror=1 and false sends Mirror=0.
                string content = string.Format(PORT_STR, Device.Channel, data ? 1 : 0);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 광각모드 AngleOfView
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetAngleOfView(bool data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=AngleOfView&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                // true sends AngleOfView=1 and false sends AngleOfView=0.
                string content = string.Format(PORT_STR, Device.Channel, data ? 1 : 0);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 카메라 리부팅
        /// </summary>
        /// <returns></returns>
        public bool Reboot()
        {
            // The value is fixed inside the constant, so the only format argument is the channel.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=Reboot&value=55";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel);
                // The reply is read before returning. Whether the device actually restarts is not
                // checked.
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 카메라 초기화
        /// </summary>
        /// <returns></returns>
        public bool ResetDefault()
        {
            // Like Reboot, this sends a fixed value in the constant and fills in only the channel.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=ResetDefault&value=85";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 줌 최대 tele 
        /// </summary>
        /// <returns></returns>
        public bool MaxZoomTele()
        {
            // The zoom and focus commands use GET rather than POST. IP, port and channel are all
            // placed into a query string that ends in a fixed, space-separated data string.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FE FF 6D 40 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                // Get throws on connection or HTTP errors. The catch below turns that into false,
                // and the reply text itself is ignored.
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 줌 최대 WIDE 
        /// </summary>
        /// <returns></returns>
        public bool MaxZoomWide()
        {
            // This is the same request as MaxZoomTele except for the data bytes.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FD FF 6C 40 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 줌 TELE 
        /// </summary>
        /// <returns></returns>
        public bool ZoomTele()
        {
            // The data differs from MaxZoomTele only in the ninth byte, 00 instead of 40.
            // MaxZoomWide and ZoomWide differ from each other in the same way.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FE FF 6D 00 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 줌 WIDE 
        /// </summary>
        /// <returns></returns>
        public bool ZoomWide()
        {
            // Same request shape as ZoomTele, with the data string that MaxZoomWide uses except
            // for its ninth byte.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FD FF 6C 00 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 포커스 NEAR 
        /// </summary>
        /// <returns></returns>
        public bool FocusNear()
        {
            // Focus commands are sent through the same Serial.cgi GET as the zoom commands. Only
            // the data bytes differ.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B F7 FF 66 00 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 포커스 FAR 
        /// </summary>
        /// <returns></returns>
        public bool FocusFar()
        {
            // The same GET path as FocusNear, with a different fixed data string.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FB FF 6A 00 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// AutoFocus 
        /// </summary>
        /// <returns></returns>
        public bool AutoFocus()
        {
            // Another fixed data string on the same Serial.cgi path. This method sends no
            // parameters of its own.
            const string PORT_STR = "http://{0}:{1}/cgi-bin/user/Serial.cgi?device=SLAVE&action=write&channel={2}&instruct=limit&data=07 D0 00 55 4B FF EF 5E 00 23";
            bool result = true;
            try
            {
                string url = string.Format(PORT_STR, Device.IP, Device.Port, Device.Channel);
                string res = Get(url);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// http get request
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string Get(string url)
        {

            // Logs the full URL to Trace before sending it, so every serial command appears in the
            // trace output.
            Trace.WriteLine(url);
            WebRequest myWebRequest = WebRequest.Create(url);
            // Credentials come from Device on every call, so changing Account or Password takes
            // effect on the next request.
            myWebRequest.Credentials = new NetworkCredential(Device.Account, Device.Password);
            // GetResponse blocks until the device replies. It throws WebException on a failed
            // connection or an HTTP error status, and callers catch that.
            WebResponse myWebResponse = myWebRequest.GetResponse();

            Stream ReceiveStream = myWebResponse.GetResponseStream();
            StreamReader readStream = new StreamReader(ReceiveStream);
            // The whole body is read into one string with StreamReader's default encoding
            // detection.
            string content = readStream.ReadToEnd();

            // Closing the response releases the connection so later requests to the same device
            // are not held up.
            myWebResponse.Close();
            return content;
        }

        /// <summary>
        /// post protocol
        /// </summary>
        /// <param name="url"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private string Post(string url, string content)
        {
            // Sends content as a URL-encoded form and returns the full reply text. Any failure is
            // thrown to the caller.
            WebRequest request = WebRequest.Create(url);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            request.Credentials = new NetworkCredential(Device.Account, Device.Password);

            // Encoding.ASCII replaces any non-ASCII character with "?", so callers must pass plain
            // ASCII text.
            byte[] buffer = Encoding.ASCII.GetBytes(content);
            Stream dataStream = null;
            // ContentLength has to be set before GetRequestStream is called. After that the
            // request headers can no longer be changed.
            request.ContentLength = buffer.Length;
            dataStream = request.GetRequestStream();
            dataStream.Write(buffer, 0, buffer.Length);

            // The request is actually sent and awaited here. An error status surfaces as
            // WebException, and the calling Set* method catches it.
            WebResponse response = request.GetResponse();
            StreamReader reader = new StreamReader(response.GetResponseStream());
            string res = reader.ReadToEnd();
            // The response is closed after the body has been fully read, because the reader works
            // on the response stream.
            response.Close();
            return res;
        }

        /// <summary>
        /// AGC 최대 값 설정
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetAGC(int data)
        {
            // data is sent unchanged as AGCMax through the same DVR.cgi POST as the other setters.
            const string PORT_STR = "action=avk&command=set&channel={0}&name=AGCMax&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sets the ExposureControl parameter through the shared DVR.cgi POST pattern. It returns
        /// false only when sending throws.
        /// </summary>
        public bool SetExposureControl(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=ExposureControl&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends data as IRIntensityCtrl. This is a separate parameter from the IRIntensity that
        /// SetIREnhance writes with 10 or 5.
        /// </summary>
        public bool SetIRlevel(int data)
        {
            const string PORT_STR = "action=avk&command=set&channel={0}&name=IRIntensityCtrl&value={1}";
            bool result = true;
            try
            {
                string url = string.Format("http://{0}:{1}/cgi-bin/supervisor/DVR.cgi", Device.IP, Device.Port);
                string content = string.Format(PORT_STR, Device.Channel, data);
                string res = Post(url, content);
            }
            catch (Exception ec)
            {
                Trace.WriteLine(ec.Message);
                Trace.WriteLine(ec.StackTrace);
                result = false;
            }
            return result;
        }
    }
}
