using System;
using System.Collections.Generic;
using System.Linq;

namespace EagleEyesPlayback_Interop.SDK
{
    /// <summary>
    /// The text of the download messages that EagleEyesPlayback.dll sends to UserControl1 while it downloads.
    /// </summary>
    public static class CQDownloadMessage
    {
        private static readonly DateTime m_FilSavedDateTime = new DateTime(1970, 1, 1);

        /// <summary>
        /// The message is a list of key=value pairs separated by "; ", ";" or newlines. Items without exactly one
        /// "=" are dropped, and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> Parse(string message)
        {
            Dictionary<string, string> an = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(message))
            {
                foreach (var item in message.Split(new string[] { "; ", ";", "\n" }, StringSplitOptions.None))
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        var arry = item.Split("=".ToArray(), StringSplitOptions.None);
                        if (arry.Length == 2)
                        {
                            if (!an.ContainsKey(arry[0]))
                            {
                                an.Add(arry[0], arry[1]);
                            }
                            else
                            {
                                an[arry[0]] = arry[1];
                            }
                        }
                    }
                }
            }
            return an;
        }

        /// <summary>
        /// The second "_"-separated part of a saved file's name is read as seconds since 1970-01-01; e.g.
        /// "snap_86400_x" gives 1970-01-02 00:00:00.
        /// </summary>
        public static bool TryGetFileTime(string file, out DateTime time)
        {
            time = m_FilSavedDateTime;
            var unixtime = file.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
            int unix = 0;
            if (unixtime.Length > 1 && int.TryParse(unixtime[1], out unix))
            {
                time = m_FilSavedDateTime.AddSeconds(unix);
                return true;
            }
            return false;
        }
    }
}
