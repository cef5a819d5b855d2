// Stand-in (stubs/Camera) for the network camera that the live screens, the decoder control, the recorder and the RTSP
// proxy talk to; there is no camera here. A console program on 127.0.0.1:
//     mono Camera.exe <port> [Name=Value ...]
// Port 0 takes a free port; the first line written says which. Each Name=Value sets one of the camera's settings
// (User and Password make it ask for those credentials; Supervisor-Covert-Unlock=ON is what the Login.cgi probe reads).
// It accepts the decoder's connection and keeps it while the decoder holds it, and answers the HTTP and RTSP requests
// that the handlers in this folder accept (one CameraHandler per file), writing one line per request.
using System;
using System.Threading;

namespace Camera
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0) CameraServer.Settings[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }
            CameraServer server = new CameraServer(args.Length > 0 ? int.Parse(args[0]) : 0);
            Console.WriteLine("Camera listening on 127.0.0.1:" + server.Port);
            server.Start();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
