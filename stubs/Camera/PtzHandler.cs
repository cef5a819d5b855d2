// Stand-in (stubs/Camera): what the camera's PTZ CGIs (Serial.cgi, PTZ.cgi, Preset.cgi; one file each) share. Each
// request is recorded in Asked as "<CGI> <parameters>", e.g. "Serial.cgi action=write&device=MASTER&channel=1&data=07
// D0 ...", and written as a line; the parameters come from the query or the form body alike.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Camera
{
    public abstract class PtzHandler : CameraHandler
    {
        /// <summary>
        /// The PTZ requests the camera was asked, in order.
        /// </summary>
        public static readonly ConcurrentQueue<string> Asked = new ConcurrentQueue<string>();

        private readonly string path;

        protected PtzHandler(string path)
        {
            this.path = path;
        }

        public override bool Accepts(CameraRequest request)
        {
            return request.Path == path;
        }

        public override void Answer(CameraRequest request)
        {
            string asked = path.Substring(path.LastIndexOf('/') + 1) + " " + string.Join("&", request.Query.AllKeys.Select(k => k + "=" + request.Query[k]));
            Asked.Enqueue(asked);
            Console.WriteLine(asked);
            StringBuilder reply = new StringBuilder();
            int status = Answer(request.Query, reply);
            request.Reply(status, reply.ToString());
        }

        /// <summary>
        /// Does what the parameters ask and writes the reply's lines; returns the HTTP status.
        /// </summary>
        protected abstract int Answer(NameValueCollection query, StringBuilder reply);

        protected static string Setting(string name, string value)
        {
            return CameraServer.Settings.GetOrAdd(name, value);
        }
    }
}
