// Stand-in (stubs/Camera): the media that the camera's RTSP server sends. At the first use, Debian's ffmpeg makes a
// short H.264 stream (Baseline, SPS and PPS before every key frame, a key frame each second) at FrameRate (setting,
// 25 by default) from a test pattern, or from the file that the setting Video names, and a 440 Hz mu-law tone at
// 8000 Hz; both are kept in memory and sent in a loop. Play sends them as RTP (RFC 6184 single NAL units and FU-A,
// RFC 3551 PCMU in 20 ms packets), each frame at its time. With the setting Trigger (event names), the first packet
// of each key frame carries the MELBETRA RTP header extension (its time), naming them every TriggerEvery seconds (10 by
// default).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Camera
{
    public sealed class RtspMedia
    {
        private static readonly Lazy<RtspMedia> source = new Lazy<RtspMedia>(() => new RtspMedia());

        public static RtspMedia Source { get { return source.Value; } }

        /// <summary>
        /// The access units of the video, each a list of NAL units without start codes.
        /// </summary>
        public readonly List<List<byte[]>> Frames = new List<List<byte[]>>();
        public readonly byte[] Audio;
        public readonly int FrameRate;

        private RtspMedia()
        {
            FrameRate = int.Parse(CameraServer.Settings.GetOrAdd("FrameRate", "25"));
            string video;
            bool given = CameraServer.Settings.TryGetValue("Video", out video);
            string input = given ? "-i \"" + Path.GetFullPath(video) + "\"" : "-f lavfi -i testsrc=size=320x240:rate=" + FrameRate;
            string dir = Path.Combine(Path.GetTempPath(), "Camera_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string args = string.Format("-nostdin -loglevel error -y {0} -f lavfi -i sine=frequency=440:sample_rate=8000 -map 0:v {2}-r {1} "
                    + "-c:v libx264 -profile:v baseline -pix_fmt yuv420p -g {1} -x264-params repeat-headers=1 -f h264 video.h264 "
                    + "-map 1:a -t 4 -c:a pcm_mulaw -ar 8000 -ac 1 -f mulaw audio.ul", input, FrameRate, given ? "" : "-t 4 ");
                using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false, WorkingDirectory = dir }))
                {
                    ffmpeg.WaitForExit();
                    if (ffmpeg.ExitCode != 0) throw new InvalidOperationException("ffmpeg failed: " + args);
                }
                Split(File.ReadAllBytes(Path.Combine(dir, "video.h264")));
                Audio = File.ReadAllBytes(Path.Combine(dir, "audio.ul"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Cuts an Annex B stream into NAL units and those into access units: one begins at a non-slice unit after a
        /// slice, or at a slice whose first_mb_in_slice is 0.
        /// </summary>
        private void Split(byte[] data)
        {
            List<int> starts = new List<int>();
            for (int i = 0; i + 2 < data.Length; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    starts.Add(i + 3);
                    i += 2;
                }
            }
            List<byte[]> frame = new List<byte[]>();
            bool hasSlice = false;
            for (int n = 0; n < starts.Count; n++)
            {
                int end = n + 1 < starts.Count ? starts[n + 1] - 3 : data.Length;
                while (end > starts[n] && data[end - 1] == 0) end--;
                byte[] nal = new byte[end - starts[n]];
                Array.Copy(data, starts[n], nal, 0, nal.Length);
                int type = nal[0] & 0x1F;
                bool slice = type == 1 || type == 5;
                if (hasSlice && (!slice || (nal[1] & 0x80) != 0))
                {
                    Frames.Add(frame);
                    frame = new List<byte[]>();
                    hasSlice = false;
                }
                frame.Add(nal);
                hasSlice |= slice;
            }
            if (frame.Count > 0) Frames.Add(frame);
        }

        /// <summary>
        /// Sends the video and the audio (a null track is not sent) from their start, each packet at its time, while
        /// playing() holds; a failed send (the client is gone) ends it.
        /// </summary>
        public void Play(RtspTrack video, RtspTrack audio, Func<bool> playing)
        {
            Stopwatch clock = Stopwatch.StartNew();
            int chunks = Audio.Length / 160;
            string trigger;
            bool triggers = CameraServer.Settings.TryGetValue("Trigger", out trigger);
            int every = int.Parse(CameraServer.Settings.GetOrAdd("TriggerEvery", "10")) * FrameRate;
            try
            {
                for (long v = 0, a = 0; playing(); )
                {
                    long videoDue = video == null ? long.MaxValue : v * 1000 / FrameRate;
                    long audioDue = audio == null ? long.MaxValue : a * 20;
                    long wait = Math.Min(videoDue, audioDue) - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                    if (videoDue <= audioDue)
                    {
                        List<byte[]> frame = Frames[(int)(v % Frames.Count)];
                        uint time = (uint)(v++ * 90000 / FrameRate);
                        byte[] ext = triggers && (frame[0][0] & 0x1F) == 7 ? Extension((v - 1) % every == 0 ? trigger : null) : null;
                        for (int i = 0; i < frame.Count; i++) SendNal(video, frame[i], i == frame.Count - 1, time, i == 0 ? ext : null);
                    }
                    else
                    {
                        byte[] chunk = new byte[160];
                        Array.Copy(Audio, (int)(a % chunks) * 160, chunk, 0, 160);
                        audio.Send(chunk, 0, chunk.Length, true, 0, (uint)(a++ * 160));
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// The header extension, MELBETRA blocks (0xFF 0xFE, the length, ID 15, the type) padded to 32-bit words: the time
        /// (type 1: seconds and microseconds since 1970) and, when given, the trigger (type 2: the text and a NUL).
        /// </summary>
        private static byte[] Extension(string trigger)
        {
            byte[] text = System.Text.Encoding.ASCII.GetBytes(trigger ?? "");
            byte[] blocks = new byte[((trigger == null ? 14 : text.Length + 21) + 3) / 4 * 4];
            long ticks = (DateTime.Now - new DateTime(1970, 1, 1)).Ticks;
            byte[] time = { 0xFF, 0xFE, 0, 12, 15, 1, (byte)(ticks / 10000000 >> 24), (byte)(ticks / 10000000 >> 16), (byte)(ticks / 10000000 >> 8), (byte)(ticks / 10000000),
                (byte)(ticks % 10000000 / 10 >> 24), (byte)(ticks % 10000000 / 10 >> 16), (byte)(ticks % 10000000 / 10 >> 8), (byte)(ticks % 10000000 / 10) };
            time.CopyTo(blocks, 0);
            if (trigger != null)
            {
                byte[] block = { 0xFF, 0xFE, (byte)((text.Length + 5) >> 8), (byte)(text.Length + 5), 15, 2 };
                block.CopyTo(blocks, 14);
                text.CopyTo(blocks, 20);
            }
            return blocks;
        }

        private static void SendNal(RtspTrack track, byte[] nal, bool last, uint time, byte[] extension)
        {
            const int Max = 1400;
            if (nal.Length <= Max)
            {
                track.Send(nal, 0, nal.Length, last, 96, time, extension);
                return;
            }
            // FU-A: the indicator keeps F and NRI, the header S, E and the type; the NAL header byte is not sent.
            byte[] fragment = new byte[Max + 2];
            for (int offset = 1; offset < nal.Length; offset += Max)
            {
                int size = Math.Min(Max, nal.Length - offset);
                bool end = offset + size == nal.Length;
                fragment[0] = (byte)((nal[0] & 0xE0) | 28);
                fragment[1] = (byte)((offset == 1 ? 0x80 : 0) | (end ? 0x40 : 0) | (nal[0] & 0x1F));
                Array.Copy(nal, offset, fragment, 2, size);
                track.Send(fragment, 0, size + 2, last && end, 96, time, offset == 1 ? extension : null);
            }
        }
    }

    /// <summary>
    /// One medium as a client set it up: interleaved on the RTSP connection (Stream, Channel) or to a UDP port
    /// (Client) from a pair of ports here (Rtp, Rtcp).
    /// </summary>
    public sealed class RtspTrack
    {
        public Stream Stream;
        public int Channel;
        public Socket Rtp;
        public Socket Rtcp;
        public IPEndPoint Client;
        public readonly uint Ssrc;
        private ushort seq;

        public RtspTrack()
        {
            Random random = new Random(Guid.NewGuid().GetHashCode());
            Ssrc = (uint)random.Next();
            seq = (ushort)random.Next();
        }

        public void Send(byte[] payload, int offset, int size, bool marker, int type, uint time, byte[] extension = null)
        {
            int head = extension == null ? 12 : 16 + extension.Length;
            byte[] packet = new byte[4 + head + size];
            packet[0] = (byte)'$';
            packet[1] = (byte)Channel;
            packet[2] = (byte)((head + size) >> 8);
            packet[3] = (byte)(head + size);
            packet[4] = (byte)(extension == null ? 0x80 : 0x90);
            packet[5] = (byte)((marker ? 0x80 : 0) | type);
            packet[6] = (byte)(seq >> 8);
            packet[7] = (byte)seq++;
            for (int i = 0; i < 4; i++)
            {
                packet[8 + i] = (byte)(time >> (24 - 8 * i));
                packet[12 + i] = (byte)(Ssrc >> (24 - 8 * i));
            }
            if (extension != null)
            {
                packet[19] = (byte)(extension.Length / 4);
                Array.Copy(extension, 0, packet, 20, extension.Length);
            }
            Array.Copy(payload, offset, packet, 4 + head, size);
            if (Stream == null)
            {
                Rtp.SendTo(packet, 4, packet.Length - 4, SocketFlags.None, Client);
                return;
            }
            lock (Stream)
            {
                Stream.Write(packet, 0, packet.Length);
                Stream.Flush();
            }
        }
    }
}
