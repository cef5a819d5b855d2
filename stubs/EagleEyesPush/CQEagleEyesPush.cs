// Stand-in (stubs/EagleEyesPush) for the push client of the vendor's EagleEyes notification server, which cannot be had
// here: the recording server hands it each event (the text "CH<n> <event>" for the app registered under the MAC).
// Nothing is sent; each push is written to the trace and kept in Pushed. Compiled into QRecordUI_CMS (040).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace QRecordUIDB.CGI
{
    public static class CQEagleEyesPush
    {
        public static readonly List<string> Pushed = new List<string>();

        public static bool Push2Server(string mac, string text, DateTime time, int channel)
        {
            string push = string.Format("{0} {1:yyyy-MM-dd HH:mm:ss} CH{2} {3}", mac, time, channel, text);
            Trace.WriteLine("EagleEyes push " + push);
            lock (Pushed)
            {
                Pushed.Add(push);
            }
            return true;
        }
    }
}
