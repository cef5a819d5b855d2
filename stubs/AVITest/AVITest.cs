// Stand-in for the vendor converter AVITest.exe (not in the product's files). It reads the job file named by its
// argument, either the XML that AVC2AVI_Interop (004) and QEagleEyesPlayback (047) serialize from CQAVITestODS or the
// line file that 047 writes for AVITest_OSD.exe, puts the H.264 frames of the listed .avc files (raw Annex B streams)
// into the output AVI with JalbeRen's CQAVIWriter, and prints "progress=NN;" lines as it goes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JalbeRen.AVI;
using JalbeRen.Tool;

namespace AVITest
{
    public class Job
    {
        public int Col = 3, Row = 3;
        public List<string> AVCs = new List<string>();
        public string OutputAVI, TempAVI;
        /// <summary>
        /// The overlays: grid position, text, and whether the text is the running time (OSDType 1, AutoTime).
        /// </summary>
        public List<Tuple<int, string, bool>> OSDs = new List<Tuple<int, string, bool>>();

        public static Job Read(string file)
        {
            Job job = new Job();
            string text = File.ReadAllText(file);
            if (text.TrimStart().StartsWith("<"))
            {
                XElement root = XElement.Parse(text);
                job.Col = (int?)root.Attribute("Col") ?? 3;
                job.Row = (int?)root.Attribute("Row") ?? 3;
                job.OutputAVI = (string)root.Attribute("OutputAVI");
                job.TempAVI = (string)root.Attribute("TempAVI");
                job.AVCs.AddRange(root.Elements("AVCs").Elements("AVC").Select(x => x.Value));
                foreach (XElement osd in root.Elements("OSDs").Elements("OSD"))
                {
                    job.OSDs.Add(Tuple.Create((int?)osd.Attribute("Pos") ?? 0, (string)osd.Attribute("OSD") ?? "", (int?)osd.Attribute("OSDType") == 1));
                }
            }
            else
            {
                // AVC, temporary AVI, final AVI, -1, then one "<text> <position>" line per overlay.
                string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                job.AVCs.Add(lines[0]);
                job.TempAVI = lines[1];
                job.OutputAVI = lines[2];
                foreach (string line in lines.Skip(4).Where(x => x.Contains(' ')))
                {
                    int space = line.LastIndexOf(' ');
                    job.OSDs.Add(Tuple.Create(int.Parse(line.Substring(space + 1)), line.Substring(0, space), false));
                }
            }
            return job;
        }
    }

    public static class Program
    {
        /// <summary>
        /// A raw .avc stream carries no frame times; it is taken as 25 frames a second.
        /// </summary>
        public const int FrameRate = 25;

        public static int Main(string[] args)
        {
            Job job = Job.Read(args[0]);
            Convert(job.AVCs, job.OutputAVI, 0, 100);
            return 0;
        }

        /// <summary>
        /// Writes the frames of the .avc files into one AVI, printing the progress as it goes from one value to another.
        /// </summary>
        public static void Convert(List<string> avcs, string avi, int from, int to)
        {
            int total = 0, width = 0, height = 0;
            foreach (string avc in avcs)
            {
                total += Frames(avc, ref width, ref height).Count;
            }
            CQAVIWriter writer = new CQAVIWriter();
            writer.AddVideoStream((uint)width, (uint)height, TimeSpan.FromSeconds(Math.Max(1, Math.Round((double)total / FrameRate))), "H264", (uint)total);
            using (FileStream stream = new FileStream(avi, FileMode.Create))
            {
                writer.Open(stream);
                int done = 0, shown = -1;
                foreach (string avc in avcs)
                {
                    foreach (List<byte[]> frame in Frames(avc, ref width, ref height))
                    {
                        byte[] data = frame.SelectMany(x => new byte[] { 0, 0, 0, 1 }.Concat(x)).ToArray();
                        writer.WriteVideo(data, frame.Any(x => (x[0] & 0x1f) == 5));
                        int progress = from + (to - from) * ++done / total;
                        if (progress != shown)
                        {
                            Console.WriteLine("progress={0};", shown = progress);
                        }
                    }
                }
                writer.Close();
            }
        }

        /// <summary>
        /// The access units of an Annex B file, each as its NAL units, and the picture size of its SPS.
        /// </summary>
        static List<List<byte[]>> Frames(string avc, ref int width, ref int height)
        {
            CQH264Tool tool = new CQH264Tool();
            List<byte[]> nals;
            tool.Split(new MemoryStream(File.ReadAllBytes(avc)), out nals);
            List<List<byte[]>> frames = new List<List<byte[]>>();
            List<byte[]> frame = null;
            bool picture = false;
            foreach (byte[] nal in nals.Where(x => x.Length > 1))
            {
                int type = nal[0] & 0x1f;
                bool slice = type >= 1 && type <= 5;
                if (type == 7)
                {
                    tool.ParseSPS(nal, out width, out height);
                }
                // A new frame starts at any other NAL unit after a picture, or at a slice whose first_mb_in_slice is 0.
                if (frame == null || picture && (!slice || (nal[1] & 0x80) != 0))
                {
                    frames.Add(frame = new List<byte[]>());
                    picture = false;
                }
                frame.Add(nal);
                picture |= slice;
            }
            return frames;
        }
    }
}
