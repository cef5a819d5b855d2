using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalbeRen.MKV;
using Xunit;

namespace JalbeRen.Tests
{
    public class MKVTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WritesVideoAndUlawAudioAndReadsThemBackForwardRewindAndKeyOnly(bool audioFirst)
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.mkv");
            var writer = new CQMKVWriter();
            writer.AddVideo_H264(Media.Width, Media.Height, new TimeSpan(), CQMKVWriter.BuildH264Codecdata(Media.Nal(7), Media.Nal(8)));
            writer.AddAudio_ULAW(1, 8, 8000, null);
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                for (int i = 0; i < frames.Count; i++)
                {
                    var time = TimeSpan.FromTicks(Media.FrameDuration.Ticks * i);
                    // Audio written first comes before the first key frame.
                    if (audioFirst)
                        writer.WriteNextSample(Media.Sample(Media.Ulaw(i), QSampleTypes.Audio, 2, false, time, Media.FrameDuration));
                    writer.WriteNextSample(Media.Sample(frames[i].Avcc(), QSampleTypes.Video, 1, frames[i].IsKey, time, Media.FrameDuration));
                    if (!audioFirst)
                        writer.WriteNextSample(Media.Sample(Media.Ulaw(i), QSampleTypes.Audio, 2, false, time, Media.FrameDuration));
                }
                writer.Close();
            }
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var reader = new CQMKVReader();
            reader.Open(file);
            Assert.Equal(TimeSpan.FromSeconds(2), reader.Duration);
            Assert.Equal((uint)Media.Width, reader.VideoForamt.biWidth);
            Assert.Equal((uint)Media.Height, reader.VideoForamt.biHeight);
            Assert.Equal(8000u, reader.AudioFormat.nSamplesPerSec);
            Assert.Equal(AudioCodecs.ULAW, reader.GetStreamAudio().Codec);
            var video = reader.MediaIndexs.Where(x => x.SampleType == QSampleTypes.Video).ToList();
            Assert.Equal(frames.Count, video.Count);
            // Every frame one frame duration after the one before, across the clusters too.
            for (int i = 1; i < video.Count; i++)
            {
                Assert.Equal(Media.FrameDuration, video[i].Time - video[i - 1].Time);
            }

            var sample = new CQMediaSample();
            int v = 0, a = 0;
            while (!reader.IsEnd())
            {
                reader.GetNextSample(sample);
                if (sample.Index.SampleType == QSampleTypes.Video)
                {
                    Assert.Equal(frames[v].Avcc(), sample.Frame.ToArray());
                    Assert.Equal(frames[v].IsKey, sample.Index.IsKeyFrame);
                    v++;
                }
                else
                {
                    Assert.Equal(Media.Ulaw(a++), sample.Frame.ToArray());
                }
            }
            Assert.Equal(frames.Count, v);
            Assert.Equal(frames.Count, a);

            // Seeking lands on the key frame that starts the GOP holding the time.
            reader.Seek(TimeSpan.FromSeconds(1.1));
            reader.GetNextSample(sample);
            Assert.Equal(frames[20].Avcc(), sample.Frame.ToArray());

            Assert.Equal(new[] { 40, 30, 20, 10, 0 }, ReadGOPs(reader, frames, Oretetions.Rewind, false));
            Assert.Equal(new[] { 0, 10, 20, 30, 40 }, ReadGOPs(reader, frames, Oretetions.Forward, true));
            Assert.Equal(new[] { 40, 30, 20, 10, 0 }, ReadGOPs(reader, frames, Oretetions.Rewind, true));
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WritesGOPBatchesWhoseFramesKeepTheirTimesAcrossTheClustersABatchOpens(bool audioFirst)
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "gops.mkv");
            var writer = new CQMKVWriter();
            writer.AddVideo_H264(Media.Width, Media.Height, new TimeSpan(), CQMKVWriter.BuildH264Codecdata(Media.Nal(7), Media.Nal(8)));
            writer.AddAudio_ULAW(1, 8, 8000, null);
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                // One GOP, then four: the second batch opens a new cluster at frame 30, its key
                // frame after more than MaxBlockCount blocks.
                foreach (var batch in new[] { new[] { 0, 10 }, new[] { 10, 50 } })
                {
                    var data = new MemoryStream();
                    var gops = new List<CQMediaFrameData>();
                    for (int i = batch[0]; i < batch[1]; i++)
                    {
                        byte[] frame = frames[i].Avcc(), audio = Media.Ulaw(i);
                        var picture = new CQMediaFrameData { Stream = 1, IsKey = frames[i].IsKey, Size = (uint)frame.Length };
                        var sound = new CQMediaFrameData { Stream = 2, Size = (uint)audio.Length };
                        // Audio first opens the batch with a frame that is not a key frame.
                        foreach (var part in audioFirst ? new[] { sound, picture } : new[] { picture, sound })
                        {
                            data.Write(part == picture ? frame : audio, 0, (int)part.Size);
                            gops.Add(part);
                        }
                    }
                    writer.WriteGOP(data.ToArray(), gops, TimeSpan.FromTicks(Media.FrameDuration.Ticks * (batch[1] - batch[0])));
                }
                writer.Close();
            }
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var reader = new CQMKVReader();
            reader.Open(file);
            var video = reader.MediaIndexs.Where(x => x.SampleType == QSampleTypes.Video).ToList();
            Assert.Equal(frames.Count, video.Count);
            for (int i = 0; i < video.Count; i++)
            {
                Assert.Equal(TimeSpan.FromTicks(Media.FrameDuration.Ticks * i), video[i].Time);
            }
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadsTheFramesOfATrackEntryHoldingAFieldTheReaderDoesNotKeep()
        {
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "forced.mkv");
            // The forced disposition writes FlagForced into the track entry. Colour fields and
            // CRC-32 elements, which the reader does not skip in video settings and tags, are left out.
            Media.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=320x180:rate=25 -frames:v 50 -pix_fmt yuv420p -c:v libx264 -color_range unknown -chroma_sample_location unspecified -write_crc32 0 -disposition:v forced \"" + file + "\"");
            var reader = new CQMKVReader();
            reader.Open(file);
            Assert.Equal(Media.FrameCount, reader.MediaIndexs.Count(x => x.SampleType == QSampleTypes.Video));
            reader.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The first frame of each GOP read from the start (or the end when rewinding).
        /// </summary>
        static List<int> ReadGOPs(CQMKVReader reader, List<H264Frame> frames, Oretetions oretetion, bool onlykey)
        {
            var firsts = new List<int>();
            var gop = new List<CQMediaSample>();
            int count;
            reader.SetOretetion(oretetion);
            reader.IsOnlyKey = onlykey;
            reader.Seek(oretetion == Oretetions.Forward ? TimeSpan.Zero : reader.Duration);
            while (!reader.IsEnd())
            {
                reader.GetGOP(ref gop, out count);
                Assert.Equal(onlykey ? 1 : 20, count);
                firsts.Add(frames.FindIndex(x => x.Avcc().SequenceEqual(gop[0].Frame.ToArray())));
            }
            return firsts;
        }
    }
}
