using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JalbeRen;
using JalbeRen.MKV;
using JalbeRen.Tests;
using QRecordComponent.DB;
using QRecordComponent.DB.Define;
using QRecordUIDB.Define;
using Xunit;

namespace QRecordService.Tests
{
    /// <summary>
    /// A recorder as the recording host runs one: camera 11 (channel 1) whose streams 101 and 102 have recorded six MKV
    /// files of 10 s each from T0 on (25 fps, a key frame every 0.4 s, mu-law audio; both streams the same files),
    /// registered in its play-file database with two events; served on 127.0.0.1 by 040's CQHttpService (CQRecordService and
    /// the playback and download sessions behind 045's listener, routed by URL).
    /// </summary>
    public class Recorder : IDisposable
    {
        /// <summary>
        /// Start of the first recording. File times, event times and every time the tests expect
        /// are offsets from it.
        /// </summary>
        public static readonly DateTime T0 = new DateTime(2017, 4, 19, 10, 0, 0);
        /// <summary>
        /// FileFrames fills the 10 s each file is registered for: 250 frames at 0.04 s each.
        /// </summary>
        public const int FileCount = 6, FileFrames = 250;
        /// <summary>
        /// A new folder for this fixture, which Dispose deletes with everything in it.
        /// </summary>
        public readonly string Dir = Media.NewFolder();
        public readonly CameraData Camera = new CameraData() { Channel = 1, SnapshotRaw = new MemoryStream(new byte[] { 1, 2, 3 }) };
        public readonly QRecordUI_CMS.CQHttpService Http = new QRecordUI_CMS.CQHttpService();
        public readonly List<CQEventManagerData> Events = new List<CQEventManagerData>();
        public readonly byte[] EventImage = Encoding.ASCII.GetBytes("event image");
        /// <summary>
        /// The port was free only when FreePort ran. Open at the end of the constructor binds it,
        /// and the constructor fails if it cannot.
        /// </summary>
        public readonly int Port = FreePort();

        public Recorder()
        {
            // The host runs in its own folder, where the service finds EagleEyes_Sumlate and ffmpeg.exe.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Key 11 is the device id the tests ask for: PLAYBACK2's Key, StartRecord, and the ID
            // in the record status.
            Camera.IPData = new IPDevice() { Key = 11, Name = "Door", Company = "Q", IP = "127.0.0.1", Port = 80, Account = "admin", Password = "pw" };
            Camera.DB_PlayFileManager = Path.Combine(Dir, "PlayFileManger.db");
            Camera.RecordFolder = Dir;
            // Stream 101 records and 102 is stopped. The record-status test expects exactly Record
            // then Stop, in this order.
            CameraStreamData stream = new CameraStreamData() { Key = 101, Channel = 1, Camera_Parent = Camera, RecordStatus = RecordStatuss.Record };
            stream.RecordRecipe.Key = 7;
            Camera.Streams.Add(stream);
            Camera.Streams.Add(new CameraStreamData() { Key = 102, Channel = 2, Camera_Parent = Camera, RecordStatus = RecordStatuss.Stop });
            // The manager is disposed before the camera is added to the service, so every file and
            // event is registered before the first request.
            using (CQPlayFileManager pm = new CQPlayFileManager())
            {
                pm.Open(Camera.DB_PlayFileManager);
                for (int f = 0; f < FileCount; f++)
                {
                    // Each file is written on its own with the same frames.
                    string file = Path.Combine(Dir, f + ".mkv");
                    WriteRecording(file);
                    foreach (CameraStreamData s in Camera.Streams)
                    {
                        // Both streams register the same file for the same range. File f covers
                        // 10f to 10f + 10 s after T0, so file 2 covers 20 s to 30 s.
                        pm.AddNewPlayFile(s.Key, T0.AddSeconds(10 * f), T0.AddSeconds(10 * f + 10), file, CQPlayFileMangerData.EventRecordStates.None, 0, 0, "", CQPlayFileMangerData.MelbetraEdgeTypes.None);
                    }
                }
                pm.ClearIsRecording();
                string image = Path.Combine(Dir, "event.jpg");
                File.WriteAllBytes(image, EventImage);
                // At 5 s and 25 s, in the first and third file. Both share one large image, whose
                // bytes EventImage keeps for comparison.
                Events.Add(new CQEventManagerData() { Time = T0.AddSeconds(5), Name = "Motion", ImageL = image, ImageM = "", ImageS = "" });
                Events.Add(new CQEventManagerData() { Time = T0.AddSeconds(25), Name = "PIR", ImageL = image, ImageM = "", ImageS = "" });
                pm.AddEvent(Events);
            }
            // Added before Open, so the service knows the camera from its first request.
            Http.DeviceChange_Add(Camera);
            Assert.True(Http.Open("127.0.0.1", Port));
        }

        public void Dispose()
        {
            // The service is closed first, because it reads the database and the recordings in
            // Dir.
            Http.Close();
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// Built on first use and shared by every recording.
        /// </summary>
        private static List<H264Frame> s_Frames;

        /// <summary>
        /// Video frame i of a recording: the test frames over and over, each key frame with 160 KB of filler data (NAL
        /// type 12), so that the sessions, which send as fast as the client reads, wait on the client after a few GOPs.
        /// </summary>
        public static H264Frame Frame(int i)
        {
            if (s_Frames == null)
            {
                // 160 KB of 0xFF filler, with a NAL header byte of type 12 and nal_ref_idc 0. The
                // last byte is the RBSP stop bit.
                byte[] filler = Enumerable.Repeat((byte)0xFF, 160 * 1024).ToArray();
                filler[0] = 0x0C;
                filler[filler.Length - 1] = 0x80;
                // Only key frames get the filler, appended as their last NAL. Other frames are
                // kept as they are.
                s_Frames = Media.H264Frames().Select(x => x.IsKey ? new H264Frame() { IsKey = true, Nals = x.Nals.Concat(new[] { filler }).ToList() } : x).ToList();
            }
            // The index wraps, so the test frames repeat across the 250 frames of a file.
            return s_Frames[i % Media.FrameCount];
        }

        private static void WriteRecording(string file)
        {
            CQMKVWriter writer = new CQMKVWriter();
            writer.AddVideo_H264(Media.Width, Media.Height, new TimeSpan(), CQMKVWriter.BuildH264Codecdata(Media.Nal(7), Media.Nal(8)));
            writer.AddAudio_ULAW(1, 8, 8000, null);
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                // Video goes on track 1 and audio on track 2. Each video frame has one audio
                // sample with the same time and duration, and audio is never key.
                for (int i = 0; i < FileFrames; i++)
                {
                    // Times start at zero in every file. Only the database places a file at its
                    // absolute time.
                    TimeSpan time = TimeSpan.FromTicks(Media.FrameDuration.Ticks * i);
                    writer.WriteNextSample(Media.Sample(Frame(i).Avcc(), QSampleTypes.Video, 1, Frame(i).IsKey, time, Media.FrameDuration));
                    writer.WriteNextSample(Media.Sample(Media.Ulaw(i), QSampleTypes.Audio, 2, false, time, Media.FrameDuration));
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Binding port 0 lets the system pick a port. Stopping frees it again without reserving
        /// it, so the tests also use this as a port nobody listens on.
        /// </summary>
        public static int FreePort()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        /// <summary>
        /// A buffer of 0 keeps the system's default.
        /// </summary>
        public Client Connect(int receivebuffer = 0)
        {
            return new Client(Port, receivebuffer);
        }

        /// <summary>
        /// One request on a new connection; the answer is read to its Content-Length.
        /// </summary>
        public Answer Request(string url, string headers = "", string method = "GET", string body = null)
        {
            using (Client client = Connect())
            {
                client.Send(method, url, headers, body);
                Answer answer = client.ReadHeader();
                // The body is read to exactly Content-Length bytes. An answer without that header
                // throws KeyNotFoundException.
                answer.Body = client.Read((int)answer.Length);
                return answer;
            }
        }
    }

    public class Answer
    {
        public int Code;
        /// <summary>
        /// HTTP header names are case-insensitive.
        /// </summary>
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public long Length { get { return long.Parse(Headers["Content-Length"]); } }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    /// <summary>
    /// A client connection: HTTP requests, then the binary frames that the sessions stream.
    /// </summary>
    public class Client : IDisposable
    {
        public readonly Socket Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

        public Client(int port, int receivebuffer)
        {
            if (receivebuffer > 0)
            {
                // Set before Connect so the connection starts with the small window. A full buffer
                // then makes the sessions wait on this client.
                Socket.ReceiveBufferSize = receivebuffer;
            }
            // A stalled read throws SocketException after 20 s instead of hanging the test.
            Socket.ReceiveTimeout = 20000;
            Socket.Connect(IPAddress.Loopback, port);
        }

        public void Dispose()
        {
            Socket.Close();
        }

        public void Send(string text)
        {
            Socket.Send(Encoding.UTF8.GetBytes(text));
        }

        public void Send(string method, string url, string headers = "", string body = null)
        {
            if (body != null)
            {
                // The length counts UTF-8 bytes, not characters.
                headers += "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n";
            }
            // Only spaces are escaped in the URL. Every header in headers must end in "\r\n",
            // because one more "\r\n" ends the block.
            Send(string.Format("{0} {1} HTTP/1.1\r\n{2}\r\n{3}", method, url.Replace(" ", "%20"), headers, body));
        }

        public byte[] Read(int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count; )
            {
                // Receive may return fewer bytes than asked. Zero means the server closed, and the
                // tests catch that as the end of a stream.
                int n = Socket.Receive(data, read, count - read, SocketFlags.None);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }

        public Answer ReadHeader()
        {
            StringBuilder text = new StringBuilder();
            // One byte at a time, so that nothing after the blank line is taken from the frames
            // behind it. Bytes are read as ASCII characters.
            while (!text.ToString().EndsWith("\r\n\r\n"))
            {
                text.Append((char)Read(1)[0]);
            }
            string[] lines = text.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The code is the second word of the status line, e.g. "HTTP/1.1 200 OK" gives 200.
            Answer answer = new Answer() { Code = int.Parse(lines[0].Split(' ')[1]) };
            foreach (string line in lines.Skip(1))
            {
                // Split at the first colon only, so values holding colons stay whole. A repeated
                // header keeps its last value.
                string[] kv = line.Split(new[] { ':' }, 2);
                answer.Headers[kv[0].Trim()] = kv[1].Trim();
            }
            return answer;
        }

        /// <summary>
        /// True when nothing arrives within the time (the stream stands still).
        /// </summary>
        public bool IsSilent(int milliseconds)
        {
            // Poll takes microseconds. A closed connection counts as readable, so it is not
            // silent.
            return !Socket.Poll(milliseconds * 1000, SelectMode.SelectRead);
        }

        public static int Int(byte[] data, int offset)
        {
            // BitConverter uses the machine's byte order, which matches the little-endian headers
            // on little-endian machines.
            return BitConverter.ToInt32(data, offset);
        }
    }

    /// <summary>
    /// Every test class in the "Recorder" collection shares one Recorder, and xUnit runs them one
    /// at a time. Dispose runs after the last of them.
    /// </summary>
    [CollectionDefinition("Recorder")]
    public class RecorderCollection : ICollectionFixture<Recorder>
    {
    }
}
