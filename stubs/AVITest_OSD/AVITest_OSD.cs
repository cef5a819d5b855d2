// Stand-in for the vendor converter AVITest_OSD.exe (not in the product's files). It reads the same job files as the
// AVITest.exe stand-in, writes the plain AVI to the temporary AVI, has Debian's ffmpeg draw each overlay text in its
// cell of the job's Col x Row grid (position = row * Col + column; OSDType AutoTime draws the running time) into a new
// H.264 stream, and puts that into the output AVI with JalbeRen's CQAVIWriter, printing "progress=NN;" lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AVITest_OSD
{
    static class Program
    {
        static int Main(string[] args)
        {
            AVITest.Job job = AVITest.Job.Read(args[0]);
            string temp = string.IsNullOrEmpty(job.TempAVI) ? job.OutputAVI + ".tmp.avi" : job.TempAVI;
            string h264 = job.OutputAVI + ".h264";
            AVITest.Program.Convert(job.AVCs, temp, 0, 40);

            List<string> texts = new List<string>();
            List<string> filters = new List<string>();
            foreach (var osd in job.OSDs)
            {
                // The text goes through a file, so that no character of it needs escaping in the filter.
                string file = Path.GetTempFileName();
                File.WriteAllText(file, osd.Item3 ? "%{pts:hms}" : osd.Item2);
                texts.Add(file);
                filters.Add(string.Format("drawtext=textfile={0}:expansion={1}:fontcolor=white:fontsize=24:x=w*{2}/{4}+(w/{4}-text_w)/2:y=h*{3}/{5}+(h/{5}-text_h)/2",
                    file, osd.Item3 ? "normal" : "none", osd.Item1 % job.Col, osd.Item1 / job.Col, job.Col, job.Row));
            }
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", string.Format("-v error -y -i \"{0}\" -vf \"{1}\" -c:v libx264 -f h264 \"{2}\"",
                temp, filters.Count > 0 ? string.Join(",", filters) : "null", h264)) { UseShellExecute = false };
            using (Process ffmpeg = Process.Start(info))
            {
                ffmpeg.WaitForExit();
                texts.ForEach(File.Delete);
                if (ffmpeg.ExitCode != 0)
                {
                    return ffmpeg.ExitCode;
                }
            }
            AVITest.Program.Convert(new List<string> { h264 }, job.OutputAVI, 60, 100);
            File.Delete(h264);
            if (temp != job.TempAVI)
            {
                File.Delete(temp);
            }
            return 0;
        }
    }
}
