using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AVC2AVI_Interop;
using JalbeRen;
using JalbeRen.AVI;
using JalbeRen.Tool;
using Xunit;

namespace SmallLibs.Tests
{
    // The converters are the stand-ins AVITest.exe and AVITest_OSD.exe, built beside the tests; the .avc pieces are
    // made by Debian's ffmpeg (25 fps, a key frame every 10 frames).
    public class AVC2AVITests
    {
        static string NewFolder()
        {
            // A GUID folder per test, so tests never share files.
            string dir = Path.Combine(Path.GetTempPath(), "AVC2AVITests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static byte[] Run(string args)
        {
            // -v error keeps ffmpeg to errors. Standard output is read to its end before
            // WaitForExit, so a full pipe cannot block ffmpeg.
            var info = new ProcessStartInfo("ffmpeg", "-v error " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process ffmpeg = Process.Start(info))
            using (var output = new MemoryStream())
            {
                ffmpeg.StandardOutput.BaseStream.CopyTo(output);
                ffmpeg.WaitForExit();
                // Any exit code other than zero fails the test.
                Assert.Equal(0, ffmpeg.ExitCode);
                return output.ToArray();
            }
        }

        static string Avc(string dir, string name, int frames)
        {
            string file = Path.Combine(dir, name);
            // -g 10 and -bf 0 give a key frame every 10 frames and no B frames, so decode order is
            // display order.
            Run("-f lavfi -i testsrc=size=320x180:rate=25 -frames:v " + frames + " -c:v libx264 -g 10 -bf 0 -f h264 \"" + file + "\"");
            return file;
        }

        static List<byte[]> Nals(byte[] data)
        {
            List<byte[]> nals;
            new CQH264Tool().Split(new MemoryStream(data), out nals);
            return nals;
        }

        /// <summary>
        /// The video samples that JalbeRen's AVI reader reads back.
        /// </summary>
        static List<CQMediaSample> ReadAVI(string file)
        {
            var reader = new CQAVIReader();
            Assert.True(reader.Open(file));
            // The size must be the 320x180 that testsrc made.
            Assert.Equal(new uint[] { 320, 180 }, new[] { reader.VideoForamt.biWidth, reader.VideoForamt.biHeight });
            var samples = new List<CQMediaSample>();
            while (!reader.IsEnd())
            {
                var sample = new CQMediaSample();
                reader.GetNextSample(sample);
                samples.Add(sample);
            }
            reader.Close();
            return samples;
        }

        static List<double> Watch(AVC2AVI avc2avi)
        {
            var progress = new List<double>();
            // Each add is locked. The list is read only after the conversion returns.
            avc2avi.OnProgress += value => { lock (progress) progress.Add(value); return true; };
            return progress;
        }

        [Fact]
        public void TransfomeAVI_NoOSDPutsTheFramesOfEveryAVCIntoOneAVI()
        {
            TestSupport.ProgramFolder.Run(TransfomeAVI_NoOSDPutsTheFramesOfEveryAVCIntoOneAVIBody);
        }

        static void TransfomeAVI_NoOSDPutsTheFramesOfEveryAVCIntoOneAVIBody()
        {
            string dir = NewFolder();
            // The backup subfolder is not created here, so the conversion has to create it.
            var data = new CQAVITestODS { OutputAVI = Path.Combine(dir, "backup", "out.avi") };
            data.AVCs.Add(Avc(dir, "a.avc", 50));
            data.AVCs.Add(Avc(dir, "b.avc", 25));
            var avc2avi = new AVC2AVI();
            var progress = Watch(avc2avi);
            Assert.True(avc2avi.TransfomeAVI_NoOSD(data, Path.Combine(dir, "BackupTr.txt"), TimeSpan.FromMinutes(1)));

            var samples = ReadAVI(data.OutputAVI);
            // 50 + 25 frames.
            Assert.Equal(75, samples.Count);
            // 50 frames have key frames at 0, 10, 20, 30 and 40. 25 frames have them at 0, 10 and
            // 20.
            Assert.Equal(5 + 3, samples.Count(x => x.Index.IsKeyFrame));
            // NAL for NAL, in order, as in the .avc files one after the other.
            Assert.Equal(data.AVCs.SelectMany(x => Nals(File.ReadAllBytes(x))), samples.SelectMany(x => Nals(x.Frame.ToArray())));
            Assert.True(progress.Count > 1);
            // Progress never goes down, and it ends at 100.
            Assert.Equal(progress.OrderBy(x => x), progress);
            Assert.Equal(100, progress.Last());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TransfomeAVI_OSDDrawsTheTextInItsCellOfTheGrid()
        {
            TestSupport.ProgramFolder.Run(TransfomeAVI_OSDDrawsTheTextInItsCellOfTheGridBody);
        }

        static void TransfomeAVI_OSDDrawsTheTextInItsCellOfTheGridBody()
        {
            string dir = NewFolder();
            var data = new CQAVITestODS { OutputAVI = Path.Combine(dir, "out.avi"), TempAVI = Path.Combine(dir, "temp", "plain.avi") };
            data.AVCs.Add(Avc(dir, "a.avc", 50));
            // Position 2 of the 3 x 3 grid: the top right cell.
            data.OSDs.Add(new OSDData { OSD = "CAM 1", Pos = 2 });
            var avc2avi = new AVC2AVI();
            var progress = Watch(avc2avi);
            Assert.True(avc2avi.TransfomeAVI_OSD(data, Path.Combine(dir, "BackupTrOSD.txt"), TimeSpan.FromMinutes(1)));

            Assert.Equal(50, ReadAVI(data.OutputAVI).Count);
            // The plain AVI is kept with the same 50 frames and is the reference without text.
            Assert.Equal(50, ReadAVI(data.TempAVI).Count);
            Assert.Equal(100, progress.Last());
            // The first picture with and without the text, cell by cell: only the top right one differs.
            Func<string, int, byte[]> cell = (file, pos) => Run(string.Format("-i \"{0}\" -frames:v 1 -vf crop=iw/3:ih/3:iw*{1}/3:ih*{2}/3,format=gray -f rawvideo -", file, pos % 3, pos / 3));
            Func<int, double> difference = pos => cell(data.OutputAVI, pos).Zip(cell(data.TempAVI, pos), (a, b) => Math.Abs(a - b)).Average();
            // Every other cell must average at most 3 gray levels of difference.
            Assert.Equal(new[] { 2 }, Enumerable.Range(0, 9).Where(pos => difference(pos) > 3));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TransfomeAVI_NoOSDReportsAConverterKilledAtTheTimeoutAsAFailure()
        {
            TestSupport.ProgramFolder.Run(TransfomeAVI_NoOSDReportsAConverterKilledAtTheTimeoutAsAFailureBody);
        }

        static void TransfomeAVI_NoOSDReportsAConverterKilledAtTheTimeoutAsAFailureBody()
        {
            string dir = NewFolder();
            var data = new CQAVITestODS { OutputAVI = Path.Combine(dir, "out.avi") };
            data.AVCs.Add(Avc(dir, "a.avc", 50));
            // A 1 ms timeout cannot be met, so the conversion reports false.
            Assert.False(new AVC2AVI().TransfomeAVI_NoOSD(data, Path.Combine(dir, "BackupTr.txt"), TimeSpan.FromMilliseconds(1)));
            Directory.Delete(dir, true);
        }
    }
}
