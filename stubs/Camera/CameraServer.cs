// Stand-in (stubs/Camera): the camera's listener. Each connection is served on its own thread: its first request is
// read and handed to the first CameraHandler that accepts it (every CameraHandler in this program is asked, so a new
// kind of request is one new file); a connection that sends nothing (the decoder's) is kept until its peer closes it.
// HTTP requests must carry the User and Password set (Basic); the RTSP handler asks for them itself.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Camera
{
    public sealed class CameraServer
    {
        /// <summary>
        /// The camera's settings by name, as the command line and the requests set them.
        /// </summary>
        public static readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>();

        private static readonly CameraHandler[] Handlers = typeof(CameraHandler).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(CameraHandler)) && !t.IsAbstract)
            .Select(t => (CameraHandler)Activator.CreateInstance(t)).ToArray();

        private readonly TcpListener listener;

        public CameraServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            new Thread(() => { while (true) { TcpClient client = listener.AcceptTcpClient(); new Thread(() => Serve(client)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    CameraRequest request = CameraRequest.Read(new StreamReader(stream, Encoding.GetEncoding(28591)), stream);
                    if (request == null) return;
                    string user;
                    if (request.Protocol.StartsWith("HTTP", StringComparison.Ordinal) && Settings.TryGetValue("User", out user) && (request.User != user || request.Password != Settings.GetOrAdd("Password", "")))
                    {
                        request.Reply(401, "", "WWW-Authenticate: Basic realm=\"camera\"");
                        return;
                    }
                    CameraHandler handler = Handlers.FirstOrDefault(h => h.Accepts(request));
                    if (handler != null) handler.Answer(request);
                    else request.Reply(404, "");
                }
                catch (IOException) { }
            }
        }
    }
}
