using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalbeRen.AVI;
using Xunit;

namespace JalbeRen.Tests
{
    /// <summary>
    /// Round trips through the AVI writers and CQAVIReader; each file is also decoded by ffprobe to
    /// check that other tools can read it.
    /// </summary>
    public class AVITests
    {
        [Fact]
        public void CQAVIWriterWritesAnAviThatCQAVIReaderReadsBack()
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.avi");
            var writer = new CQAVIWriter();
            // 50 frames over a 2 s duration give the 25 fps that Read expects.
            writer.AddVideoStream(Media.Width, Media.Height, TimeSpan.FromSeconds(2), "H264", (uint)frames.Count);
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                foreach (var frame in frames)
                {
                    writer.WriteVideo(frame.AnnexB(), frame.IsKey);
                }
                writer.Close();
            }
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var samples = Read(file);
            // Frames come back byte for byte with no pad byte appended, unlike the CQAVIWriter1
            // file below.
            Assert.Equal(frames.Select(x => x.AnnexB()), samples.Select(x => x.Frame.ToArray()));
            Assert.Equal(frames.Select(x => x.IsKey), samples.Select(x => x.Index.IsKeyFrame));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CQAVIWriter1WritesVideoAndAudioThatCQAVIReaderReadsBack()
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.avi");
            var writer = new CQAVIWriter1();
            // The SPS (type 7) and PPS (type 8) are taken from the first frame of the test stream.
            writer.AddVideoStream_H264(Media.Width, Media.Height, Media.Nal(7), Media.Nal(8));
            writer.AddAudioStream_ULAW(7, 8000, 8, 1);
            writer.Duration = TimeSpan.FromSeconds(2);
            writer.Open(file);
            for (int i = 0; i < frames.Count; i++)
            {
                // Video and audio alternate as streams 1 and 2, one 40 ms audio chunk after each
                // frame.
                writer.WriteNextSample(Media.Sample(frames[i].AnnexB(), QSampleTypes.Video, 1, frames[i].IsKey, TimeSpan.Zero, Media.FrameDuration));
                writer.WriteNextSample(Media.Sample(Media.Ulaw(i), QSampleTypes.Audio, 2, false, TimeSpan.Zero, Media.FrameDuration));
            }
            writer.Close();
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var samples = Read(file);
            var video = samples.Where(x => x.Index.SampleType == QSampleTypes.Video).ToList();
            var audio = samples.Where(x => x.Index.SampleType == QSampleTypes.Audio).ToList();
            Assert.Equal(frames.Count, video.Count);
            for (int i = 0; i < frames.Count; i++)
            {
                // The index counts the pad byte of an odd-sized chunk.
                byte[] annexb = frames[i].AnnexB();
                // Length & 1 is 1 for an odd size, so one zero byte is expected after it: a
                // 1001-byte frame reads back as 1002 bytes.
                Assert.Equal(annexb.Concat(new byte[annexb.Length & 1]), video[i].Frame.ToArray());
                Assert.Equal(frames[i].IsKey, video[i].Index.IsKeyFrame);
            }
            // Audio is compared without padding because every chunk is 320 bytes, an even size.
            Assert.Equal(Enumerable.Range(0, frames.Count).Select(Media.Ulaw), audio.Select(x => x.Frame.ToArray()));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CQAVIWriter1KeepsTheFrameRateOfADurationOfNoWholeSeconds()
        {
            // 30 frames of 40 ms: 1.2 s.
            var frames = Media.H264Frames().Take(30).ToList();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.avi");
            var writer = new CQAVIWriter1();
            writer.AddVideoStream_H264(Media.Width, Media.Height, Media.Nal(7), Media.Nal(8));
            // Cut down to whole seconds, this duration would be 1 s and the rate would read 30; 30
            // frames over 1.2 s is 25.
            writer.Duration = TimeSpan.FromMilliseconds(1200);
            writer.Open(file);
            foreach (var frame in frames)
            {
                writer.WriteNextSample(Media.Sample(frame.AnnexB(), QSampleTypes.Video, 1, frame.IsKey, TimeSpan.Zero, Media.FrameDuration));
            }
            writer.Close();

            var reader = new CQAVIReader();
            Assert.True(reader.Open(file));
            Assert.Equal(25, reader.FrameRate);
            reader.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Checks what every file above shares (25 fps, 2 s, the width), then reads samples until
        /// IsEnd.
        /// </summary>
        static List<CQMediaSample> Read(string file)
        {
            var reader = new CQAVIReader();
            Assert.True(reader.Open(file));
            Assert.Equal(25, reader.FrameRate);
            Assert.Equal(TimeSpan.FromSeconds(2), ((IJalbeRenReader)reader).Duration);
            Assert.Equal((uint)Media.Width, reader.VideoForamt.biWidth);
            var samples = new List<CQMediaSample>();
            while (!reader.IsEnd())
            {
                // A new sample each time, because the list keeps every one.
                var sample = new CQMediaSample();
                reader.GetNextSample(sample);
                samples.Add(sample);
            }
            reader.Close();
            return samples;
        }
    }
}
