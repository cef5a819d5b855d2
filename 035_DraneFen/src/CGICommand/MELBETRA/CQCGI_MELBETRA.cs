using System.Diagnostics;
using CGICommand.Define;

namespace CGICommand.MELBETRA
{
    /// <summary>
    /// The CGI of MELBETRA cameras and DVRs: addresses under http://IP:Port/ and the parameters of their PTZ
    /// commands, which pass a hex command through the device's serial port (Serial.cgi).
    /// </summary>
    public class CQCGI_MELBETRA : CGI
    {
        public DeviceTypes DeviceType { get; set; }

        public string BuildUri(string path)
        {
            return "http://" + IP + ":" + Port + "/" + path;
        }

        /// <summary>
        /// A serial write of hexcmd to the master device; instruct is empty or ends with "&amp;", e.g. "instruct=move&amp;".
        /// </summary>
        public string BuildParam_PTZ(string instruct, string hexcmd)
        {
            return "action=write&device=MASTER&channel=1&" + instruct + "data=" + hexcmd;
        }

        public string BuildParam(string param)
        {
            return param;
        }

        public void CGIProfiling(string url, Stopwatch sp)
        {
            Trace.WriteLine("JoystickMontior CGI " + url + " " + sp.ElapsedMilliseconds);
        }
    }
}
