// Stand-in (stubs/OCX): the engine shared by the stand-ins of the two ActiveX controls, AxVideoDecoderObj (the live
// decoder and renderer) and AxAMCCtrl (the live and playback player), which cannot be had here (no COM, and AxHost
// cannot be shown under Mono). It keeps what the callers set per uid; opens a stream by connecting to the source's
// ip:port within the timeout (a live stream also asks the source for its RTSP path with the user's credentials, so a
// wrong password fails; a refusal's reason follows the fail text) and keeps that connection until the stream is closed;
// reports the status texts and, each second while a stream is open, its time through the control's events on the
// control's thread; sends the HTTP requests that the controls pass on to devices; and paints and saves the picture:
// black, with the channel title and the last status. It decodes no video. Compiled into AxInterop.VideoDecoderLib (006)
// and AxInterop.ValteNex (005).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace OcxStandIn
{
    /// <summary>
    /// One open stream of a uid: the connection to its source, its one-second report timer and, for playback, the clock
    /// that runs from the begin to the end of the asked range at Speed (0 pauses, a negative speed rewinds).
    /// </summary>
    internal sealed class OcxStream
    {
        public TcpClient Client;
        public System.Threading.Timer Timer;
        public DateTime Clock;
        public DateTime Begin;
        public DateTime End;
        public double Speed = 1;

        public bool Connected { get { return Client != null && Client.Connected; } }

        public void Close()
        {
            if (Timer != null) Timer.Dispose();
            if (Client != null) Client.Close();
        }
    }

    internal sealed class OcxEngine
    {
        public const string TimeFormat = "yyyy/MM/dd HH:mm:ss";

        private readonly Control owner;
        private readonly Dictionary<int, Dictionary<string, object>> settings = new Dictionary<int, Dictionary<string, object>>();
        private readonly Dictionary<int, OcxStream> streams = new Dictionary<int, OcxStream>();

        public OcxEngine(Control owner)
        {
            this.owner = owner;
        }

        public int Set(int uid, string name, object value)
        {
            lock (settings)
            {
                Dictionary<string, object> values;
                if (!settings.TryGetValue(uid, out values)) settings[uid] = values = new Dictionary<string, object>();
                values[name] = value;
            }
            owner.Invalidate();
            return 0;
        }

        public T Get<T>(int uid, string name, T otherwise)
        {
            lock (settings)
            {
                Dictionary<string, object> values;
                object value;
                return settings.TryGetValue(uid, out values) && values.TryGetValue(name, out value) ? (T)value : otherwise;
            }
        }

        public OcxStream Stream(int uid)
        {
            lock (streams)
            {
                OcxStream stream;
                return streams.TryGetValue(uid, out stream) ? stream : null;
            }
        }

        /// <summary>
        /// Connects to ip:port on a worker within the timeout (ms), logs in there when a user is given, then reports
        /// success or fail for the uid. While the connection stands, tick is asked each second for a text to report (null
        /// reports nothing).
        /// </summary>
        public int Open(int uid, OcxStream stream, string ip, int port, int timeout, string success, string fail,
            Action<int, string> report, Func<OcxStream, string> tick, string user = null, string password = null)
        {
            Close(uid);
            lock (streams) streams[uid] = stream;
            Run(delegate
            {
                TcpClient client = new TcpClient();
                bool connected;
                string reason = "";
                try
                {
                    connected = client.ConnectAsync(ip, port).Wait(timeout) && client.Connected
                        && (user == null || Login(client, Get(uid, "RtspPath", "rtsp://" + ip + ":" + port + "/"), user, password, timeout, out reason));
                }
                catch (Exception ex) { Debug.WriteLine(ex.Message); connected = false; }
                lock (streams)
                {
                    // Closed or opened again while connecting: this attempt no longer counts.
                    if (Stream(uid) != stream) { client.Close(); return; }
                    if (connected)
                    {
                        stream.Client = client;
                        stream.Timer = new System.Threading.Timer(delegate
                        {
                            string text = stream.Connected ? tick(stream) : null;
                            if (text != null) Post(() => report(uid, text));
                        }, null, 1000, 1000);
                    }
                    else
                    {
                        client.Close();
                        streams.Remove(uid);
                    }
                }
                string status = connected ? success : reason == "" ? fail : fail + " " + reason;
                Post(() => { Set(uid, "Status", status); report(uid, status); });
            });
            return 0;
        }

        /// <summary>
        /// Asks the source for the stream on the connection, an RTSP DESCRIBE of its path with the credentials as Basic
        /// authorization, and waits within the timeout for the answer: true when the source answers 200; otherwise reason
        /// is the text of the answer, if any.
        /// </summary>
        private static bool Login(TcpClient client, string path, string user, string password, int timeout, out string reason)
        {
            NetworkStream net = client.GetStream();
            net.ReadTimeout = timeout;
            byte[] request = Encoding.ASCII.GetBytes("DESCRIBE " + path + " RTSP/1.0\r\nCSeq: 1\r\nAuthorization: Basic "
                + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)) + "\r\n\r\n");
            net.Write(request, 0, request.Length);
            StreamReader reader = new StreamReader(net, Encoding.ASCII);
            string[] status = (reader.ReadLine() ?? "").Split(' ');
            bool success = status.Length > 1 && status[1] == "200";
            int length = 0;
            string line;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15));
            char[] body = new char[success ? 0 : length];
            for (int read = 0, count = 1; read < body.Length && count > 0; read += count) count = reader.Read(body, read, body.Length - read);
            reason = new string(body).Trim();
            return success;
        }

        public int Close(int uid)
        {
            OcxStream stream;
            lock (streams)
            {
                if (!streams.TryGetValue(uid, out stream)) return 0;
                streams.Remove(uid);
            }
            stream.Close();
            return 0;
        }

        public int Release(int uid)
        {
            Close(uid);
            lock (settings) settings.Remove(uid);
            return 0;
        }

        public void CloseAll()
        {
            int[] uids;
            lock (streams) uids = streams.Keys.ToArray();
            foreach (int uid in uids) Close(uid);
        }

        /// <summary>
        /// The live time report: the time of the picture, which here is now.
        /// </summary>
        public static string LiveTime(OcxStream stream)
        {
            return "Time=" + DateTime.Now.ToString(TimeFormat, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// The playback time report: the clock moves by Speed seconds each second and stays within the asked range.
        /// </summary>
        public static string PlaybackTime(OcxStream stream)
        {
            if (stream.Speed == 0) return null;
            DateTime next = stream.Clock.AddSeconds(stream.Speed);
            if (next > stream.End || next < stream.Begin) return null;
            stream.Clock = next;
            return "Time=" + next.ToString(TimeFormat, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// A range in the controls' time format; false when either end does not parse or the range is empty.
        /// </summary>
        public static bool Range(OcxStream stream, string begin, string end)
        {
            return DateTime.TryParseExact(begin, TimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out stream.Begin)
                && DateTime.TryParseExact(end, TimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out stream.End)
                && (stream.Clock = stream.Begin) < stream.End;
        }

        /// <summary>
        /// Sends a GET of url to the device on a worker, with the user's credentials as Basic authorization.
        /// </summary>
        public int HttpGet(string user, string password, string url)
        {
            Run(delegate
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Proxy = null;
                    request.Timeout = 5000;
                    request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
                    using (WebResponse response = request.GetResponse()) { }
                }
                catch (Exception ex) { Debug.WriteLine(url + ": " + ex.Message); }
            });
            return 0;
        }

        /// <summary>
        /// The picture: black, with the title of the lowest uid that has one, in its font colour (kind 1), and the last
        /// status of that uid under it.
        /// </summary>
        public void Paint(Graphics graphics, Rectangle bounds)
        {
            graphics.FillRectangle(Brushes.Black, bounds);
            int uid;
            lock (settings) uid = settings.Where(s => s.Value.ContainsKey("ChannelTitle")).Select(s => s.Key).DefaultIfEmpty(-1).Min();
            string title = Get(uid, "ChannelTitle", "");
            using (Brush brush = new SolidBrush(Get(uid, "RGBColor1", Color.White)))
            {
                graphics.DrawString(title, owner.Font, brush, bounds.X + 4, bounds.Y + 4);
                graphics.DrawString(Get(uid, "Status", ""), owner.Font, brush, bounds.X + 4, bounds.Y + 4 + owner.Font.Height);
            }
        }

        /// <summary>
        /// Saves the picture as the control shows it (640x480 while it has no size) to path, a path or a bare name in
        /// the uid's folder (type 0), making its folder where it is missing (callers make theirs with backslashes, which
        /// are no separators here). The format follows the extension: .bmp or .png, else JPEG.
        /// </summary>
        public int SaveImage(int uid, string path)
        {
            try
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
                if (Path.GetDirectoryName(path) == "") path = Path.Combine(Get(uid, "FolderPath0", "").Replace('\\', Path.DirectorySeparatorChar), path);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                Size size = owner.ClientSize.IsEmpty ? new Size(640, 480) : owner.ClientSize;
                string extension = Path.GetExtension(path).ToLowerInvariant();
                ImageFormat format = extension == ".bmp" ? ImageFormat.Bmp : extension == ".png" ? ImageFormat.Png : ImageFormat.Jpeg;
                using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (FileStream file = File.Create(path))
                {
                    Paint(graphics, new Rectangle(Point.Empty, size));
                    bitmap.Save(file, format);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(path + ": " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// The mouse buttons as the control's events give them (the Windows MK_ flags: left 1, right 2, middle 0x10).
        /// </summary>
        public static int Buttons(MouseButtons buttons)
        {
            return ((buttons & MouseButtons.Left) != 0 ? 1 : 0) | ((buttons & MouseButtons.Right) != 0 ? 2 : 0) | ((buttons & MouseButtons.Middle) != 0 ? 0x10 : 0);
        }

        /// <summary>
        /// Runs blocking work (a connect, a request) on a thread of its own, so that it does not hold up the timers.
        /// </summary>
        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs an event on the control's thread as the control would raise it; at once while the control has no window.
        /// </summary>
        public void Post(Action action)
        {
            if (owner.IsDisposed) return;
            if (owner.IsHandleCreated)
            {
                try { owner.BeginInvoke(action); return; }
                catch (InvalidOperationException) { return; }
            }
            action();
        }
    }
}
