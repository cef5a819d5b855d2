using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace QFFmpeg.Tests
{
    public class FFmpegTests
    {
        [Fact]
        public void SnapshotTakesAJpegFromAVideoAndNothingFromAMissingOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), "QFFmpegTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string video = Path.Combine(dir, "test.mkv");
            using (Process p = Process.Start(new ProcessStartInfo("ffmpeg",
                "-loglevel error -f lavfi -i testsrc=duration=3:size=320x240:rate=10 -c:v libx264 \"" + video + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit();
            }

            FFmpeg ffmpeg = new FFmpeg();
            string image = Path.Combine(dir, "snap.jpg");
            Assert.True(ffmpeg.Snapshot(video, TimeSpan.FromSeconds(1.5), image));
            Assert.Equal(0, ffmpeg.ExitCode);
            Assert.Equal(image, ffmpeg.OutputFile);
            byte[] jpeg = File.ReadAllBytes(image);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });

            string missing = Path.Combine(dir, "missing.jpg");
            ffmpeg.Snapshot(Path.Combine(dir, "none.mkv"), TimeSpan.FromSeconds(1), missing);
            Assert.False(File.Exists(missing));
            Assert.Equal("", ffmpeg.OutputFile);
            Directory.Delete(dir, true);
        }
    }
}
