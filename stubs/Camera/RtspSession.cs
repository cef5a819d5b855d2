// Stand-in (stubs/Camera): a decoder's stream session, opened as an RTSP client opens it. DESCRIBE of the stream's path
// is answered 200 while fewer than MaxUsers sessions are open (no limit without that setting), otherwise 503 with the
// reason "Too many user login"; the session then lasts until the client sends TEARDOWN or closes the connection.
using System.Threading;

namespace Camera
{
    public sealed class RtspSession : CameraHandler
    {
        private static int sessions;

        public override bool Accepts(CameraRequest request)
        {
            return request.Method == "DESCRIBE";
        }

        public override void Answer(CameraRequest request)
        {
            string max;
            if (CameraServer.Settings.TryGetValue("MaxUsers", out max) && sessions >= int.Parse(max))
            {
                request.Reply(503, "Too many user login\n");
                return;
            }
            Interlocked.Increment(ref sessions);
            try
            {
                request.Reply(200, "");
                CameraRequest next;
                while ((next = CameraRequest.Read(request.Reader, request.Stream)) != null)
                {
                    next.Reply(200, "");
                    if (next.Method == "TEARDOWN") return;
                }
            }
            finally { Interlocked.Decrement(ref sessions); }
        }
    }
}
