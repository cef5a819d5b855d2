using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JalbeRen;
using JalbeRen.Tool;
using Xunit;

namespace JalbeRen.Tests
{
    /// <summary>
    /// One H.264 access unit: its NAL units and whether it is an IDR frame.
    /// </summary>
    public class H264Frame
    {
        public List<byte[]> Nals = new List<byte[]>();
        public bool IsKey;

        public byte[] AnnexB()
        {
            return Nals.SelectMany(x => new byte[] { 0, 0, 0, 1 }.Concat(x)).ToArray();
        }

        /// <summary>
        /// Each NAL unit after its 4-byte big-endian length, as the recorder stores frames.
        /// </summary>
        public byte[] Avcc()
        {
            return Nals.SelectMany(x => BitConverter.GetBytes(x.Length).Reverse().Concat(x)).ToArray();
        }
    }

    /// <summary>
    /// Test media made by Debian's ffmpeg in a temporary folder.
    /// </summary>
    public static class Media
    {
        public const int Width = 320, Height = 180, FrameCount = 50;
        public static readonly TimeSpan FrameDuration = TimeSpan.FromMilliseconds(40);

        static List<H264Frame> s_Frames, s_HevcFrames;

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "JalbeRenTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string program, string args)
        {
            var info = new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output.Trim();
            }
        }

        /// <summary>
        /// Two seconds of 25 fps H.264, a key frame every 10 frames, cut into access units.
        /// </summary>
        public static List<H264Frame> H264Frames()
        {
            return s_Frames ?? (s_Frames = Encode("libx264 -g 10 -sc_threshold 0 -bf 0 -threads 1 -f h264", nal => nal[0] & 0x1f, type => type == 1 || type == 5, type => type == 5));
        }

        /// <summary>
        /// The same as H.265.
        /// </summary>
        public static List<H264Frame> HevcFrames()
        {
            return s_HevcFrames ?? (s_HevcFrames = Encode("libx265 -x265-params keyint=10:min-keyint=10:scenecut=0:bframes=0:open-gop=0:log-level=error -f hevc", nal => (nal[0] >> 1) & 0x3f, type => type < 32, type => type >= 16));
        }

        static List<H264Frame> Encode(string codec, Func<byte[], int> naltype, Func<int, bool> isslice, Func<int, bool> iskey)
        {
            string file = Path.Combine(NewFolder(), "test.es");
            Run("ffmpeg", "-v error -f lavfi -i testsrc=size=320x180:rate=25 -frames:v 50 -pix_fmt yuv420p -c:v " + codec + " \"" + file + "\"");
            List<byte[]> nals;
            new CQH264Tool().Split(new MemoryStream(File.ReadAllBytes(file)), out nals);
            var frames = new List<H264Frame>();
            var frame = new H264Frame();
            foreach (var nal in nals)
            {
                frame.Nals.Add(nal);
                if (isslice(naltype(nal)))
                {
                    frame.IsKey = iskey(naltype(nal));
                    frames.Add(frame);
                    frame = new H264Frame();
                }
            }
            Directory.Delete(Path.GetDirectoryName(file), true);
            return frames;
        }

        public static byte[] Nal(int type)
        {
            return H264Frames()[0].Nals.First(x => (x[0] & 0x1f) == type);
        }

        /// <summary>
        /// Number of video frames ffmpeg decodes from a file.
        /// </summary>
        public static int DecodedFrames(string file)
        {
            return int.Parse(Run("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=nb_read_frames -of csv=p=0 \"" + file + "\""));
        }

        public static CQMediaSample Sample(byte[] data, QSampleTypes type, int stream, bool key, TimeSpan time, TimeSpan duration)
        {
            var sample = new CQMediaSample();
            sample.Frame.Write(data, 0, data.Length);
            sample.Index.SampleType = type;
            sample.Index.StreamIndex = stream;
            sample.Index.IsKeyFrame = key;
            sample.Index.Size = data.Length;
            sample.Index.Time = time;
            sample.Index.Duration = duration;
            return sample;
        }

        /// <summary>
        /// 40 ms of mu-law audio at 8000 Hz, its bytes counting from n.
        /// </summary>
        public static byte[] Ulaw(int n)
        {
            return Enumerable.Range(n, 320).Select(x => (byte)x).ToArray();
        }
    }
}
