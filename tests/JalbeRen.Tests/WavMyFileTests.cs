using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalbeRen.MyFile;
using JalbeRen.Wav;
using Xunit;

namespace JalbeRen.Tests
{
    public class WavMyFileTests
    {
        [Fact]
        public void CQWavReaderReadsTheFormatAndTheSamplesOfAWavFile()
        {
            string dir = Media.NewFolder();
            string wav = Path.Combine(dir, "test.wav"), raw = Path.Combine(dir, "test.raw");
            string source = "-v error -f lavfi -i sine=frequency=440:sample_rate=8000:duration=1 -c:a pcm_s16le ";
            Media.Run("ffmpeg", source + "\"" + wav + "\"");
            Media.Run("ffmpeg", source + "-f s16le \"" + raw + "\"");

            var reader = new CQWavReader();
            reader.Open(wav);
            Assert.Equal(8000u, reader.AudioFormat.nSamplesPerSec);
            Assert.Equal(1, reader.AudioFormat.nChannels);
            Assert.Equal(16, reader.AudioFormat.wBitsPerSample);
            Assert.Equal(1.0, reader.Duration);
            var data = new MemoryStream();
            while (!reader.IsAudioEnd)
            {
                Assert.True(reader.GetNextAudio(data, 1000) > 0);
            }
            reader.Close();
            Assert.Equal(File.ReadAllBytes(raw), data.ToArray());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CQWavReaderFindsTheDataAfterAChunkOfOddSize()
        {
            string dir = Media.NewFolder();
            string wav = Path.Combine(dir, "test.wav");
            // A broadcast WAV: its bext chunk is 605 bytes long, so a pad byte follows it.
            Media.Run("ffmpeg", "-v error -f lavfi -i sine=frequency=440:sample_rate=8000:duration=1 -c:a pcm_s16le -write_bext 1 -metadata coding_history=ab \"" + wav + "\"");

            var reader = new CQWavReader();
            reader.Open(wav);
            Assert.Equal(1.0, reader.Duration);
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CQMyFileWriterWritesARecordingThatCQMyFileReaderReadsBack()
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.my");
            var start = new DateTime(2020, 1, 2, 3, 4, 5);
            var written = new List<CQMediaSample>();
            for (int i = 0; i < frames.Count; i++)
            {
                var time = TimeSpan.FromTicks(Media.FrameDuration.Ticks * i);
                written.Add(Media.Sample(frames[i].AnnexB(), QSampleTypes.Video, 1, frames[i].IsKey, time, Media.FrameDuration));
                written.Add(Media.Sample(Media.Ulaw(i), QSampleTypes.Audio, 2, false, time, Media.FrameDuration));
            }
            var writer = new CQMyFileWriter();
            writer.Open(new FileStream(file, FileMode.Create));
            writer.AddVideo(new CQStreamData_Video { Codec = VideoCodecs.H264, Width = Media.Width, Height = Media.Height });
            writer.AddAudio(new CQStreamData_Audio { Codec = AudioCodecs.ULAW, Channels = 1, BitDepth = 8, SamplingFrequency = 8000 });
            writer.StartDateTime = start;
            foreach (var sample in written)
            {
                writer.WriteNextSample(sample);
            }
            writer.Close();

            Assert.False(new CQMyFileReader().Open(Path.Combine(dir, "missing.my")));
            var reader = new CQMyFileReader();
            Assert.True(reader.Open(file));
            Assert.Equal(TimeSpan.FromSeconds(2), reader.Duration);
            var read = new List<CQMediaSample>();
            while (!reader.IsEnd())
            {
                var sample = new CQMediaSample();
                reader.GetNextSample(sample);
                read.Add(sample);
            }
            reader.Close();
            Assert.Equal(written.Select(x => x.Frame.ToArray()), read.Select(x => x.Frame.ToArray()));
            Assert.Equal(written.Select(x => x.Index.SampleType), read.Select(x => x.Index.SampleType));
            Assert.Equal(written.Select(x => x.Index.IsKeyFrame), read.Select(x => x.Index.IsKeyFrame));
            Assert.Equal(written.Select(x => start + x.Index.Time), read.Select(x => x.Index.FrameDateTime));
            Directory.Delete(dir, true);
        }
    }
}
