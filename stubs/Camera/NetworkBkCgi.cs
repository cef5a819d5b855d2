// Stand-in (stubs/Camera): the camera's own recording, which the recorder recovers after a gap (054's CQToMKV).
// POST /cgi-bin/power/NetworkBk.cgi with action=recover&start_time=yyyy MM dd HH mm ss answers, from that time up to now,
// the video of the RTSP stream (RtspMedia) as if recorded without a break, frame after frame: 00 00 00 01, 0x1F, a
// 45-byte big-endian header (the frame's size at 8, its stream type at 20, its time at 23 in seconds and at 27 in
// microseconds since 1970) and the frame (SPS, PPS and slices, each after 00 00 00 01); then it closes the connection.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Camera
{
    public sealed class NetworkBkCgi : CameraHandler
    {
        public override bool Accepts(CameraRequest request)
        {
            return request.Path == "/cgi-bin/power/NetworkBk.cgi" && request.Query["action"] == "recover";
        }

        public override void Answer(CameraRequest request)
        {
            DateTime start = DateTime.ParseExact(request.Query["start_time"] ?? "", "yyyy MM dd HH mm ss", CultureInfo.InvariantCulture);
            RtspMedia media = RtspMedia.Source;
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
            request.Stream.Write(head, 0, head.Length);
            Console.WriteLine(request.Method + " " + request.Target + " recover from " + request.Query["start_time"]);
            for (long n = 0; ; n++)
            {
                DateTime time = start.AddTicks(n * TimeSpan.TicksPerSecond / media.FrameRate);
                if (time > DateTime.Now) break;
                MemoryStream frame = new MemoryStream();
                foreach (byte[] nal in media.Frames[(int)(n % media.Frames.Count)])
                {
                    int type = nal[0] & 0x1F;
                    if (type != 1 && type != 5 && type != 7 && type != 8) continue;
                    frame.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
                    frame.Write(nal, 0, nal.Length);
                }
                long since = (time - new DateTime(1970, 1, 1)).Ticks;
                byte[] message = new byte[50];
                message[3] = 1;
                message[4] = 0x1F;
                Put(message, 13, (uint)frame.Length);
                message[25] = 1;
                Put(message, 28, (uint)(since / TimeSpan.TicksPerSecond));
                Put(message, 32, (uint)(since % TimeSpan.TicksPerSecond / 10));
                request.Stream.Write(message, 0, message.Length);
                frame.WriteTo(request.Stream);
            }
            request.Stream.Flush();
        }

        private static void Put(byte[] data, int offset, uint value)
        {
            for (int i = 0; i < 4; i++) data[offset + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}
