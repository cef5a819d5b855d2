// Stand-in (stubs/Camera): the serial pass-through, "Serial.cgi action=write&device=MASTER&channel=1[&instruct=move]
// &data=07 D0 01 55 ..." (GET or POST): the data, hex bytes separated by spaces, would go out of the camera's serial
// port to the pan-tilt head; the stand-in keeps the last one as the setting "Serial" and answers OK.
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Camera
{
    public sealed class SerialCgi : PtzHandler
    {
        public SerialCgi() : base("/cgi-bin/user/Serial.cgi") { }

        protected override int Answer(NameValueCollection query, StringBuilder reply)
        {
            string data = query["data"] ?? "";
            string[] bytes = data.Split(' ');
            if (query["action"] != "write" || data.Length == 0 || !bytes.All(b => b.Length == 2 && b.All(Uri.IsHexDigit)))
            {
                return 400;
            }
            CameraServer.Settings["Serial"] = data;
            reply.Append("OK\n");
            return 200;
        }
    }
}
