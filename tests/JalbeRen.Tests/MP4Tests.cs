using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using JalbeRen.MP4;
using Xunit;

namespace JalbeRen.Tests
{
    public class MP4Tests
    {
        /// <summary>
        /// Boxes holding boxes, and the bytes of fields before their first child.
        /// </summary>
        static readonly Dictionary<string, int> Containers = new Dictionary<string, int>
        {
            { "moov", 0 }, { "trak", 0 }, { "mdia", 0 }, { "minf", 0 }, { "dinf", 0 }, { "stbl", 0 },
            { "dref", 8 }, { "stsd", 8 }, { "avc1", 78 }, { "hvc1", 78 },
        };

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WritesH264WhoseBoxSizesAreTheBytesWrittenAndReadsItBack(bool quickstart)
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.mp4");
            var writer = new CQMP4Writer();
            writer.SPS = Media.Nal(7);
            writer.PPS = Media.Nal(8);
            // Quick start keeps the moov in front of the data and rewrites it after every frame.
            writer.IsQuickStart = writer.IsRealUpdate = quickstart;
            writer.AddVideoStream(TimeSpan.FromSeconds(2), Media.Width, Media.Height, "H264");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                foreach (var frame in frames)
                {
                    writer.WriteVideo(new MemoryStream(frame.Avcc()), frame.IsKey, Media.FrameDuration);
                }
                writer.Close();
            }
            byte[] data = File.ReadAllBytes(file);
            Assert.Equal(data.Length, CheckBoxes(data, 0, data.Length));
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var reader = new CQMP4Reader();
            reader.Open(file);
            Assert.Equal(TimeSpan.FromSeconds(2), reader.Duration);
            Assert.Equal((uint)Media.Width, reader.VideoForamt.biWidth);
            Assert.Equal(Media.Nal(7), reader.avcC.SPSs[0]);
            AssertWritesTheMoovAgain(reader, data);
            var sample = new CQMediaSample();
            foreach (var frame in frames)
            {
                Assert.False(reader.IsEnd());
                reader.GetNextSample(sample);
                Assert.Equal(frame.Avcc(), sample.Frame.ToArray());
                Assert.Equal(frame.IsKey, sample.Index.IsKeyFrame);
            }
            Assert.True(reader.IsEnd());

            reader.Seek(TimeSpan.FromSeconds(0.5));
            reader.IsOnlyKey = true;
            var keys = new List<int>();
            while (!reader.IsEnd())
            {
                reader.GetNextSample(sample);
                keys.Add(frames.FindIndex(x => x.Avcc().SequenceEqual(sample.Frame.ToArray())));
            }
            Assert.Equal(new[] { 10, 20, 30, 40 }, keys);
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WritesH265WithTheHvcCOfItsParameterSetsAndReadsItBack()
        {
            var frames = Media.HevcFrames();
            var sets = frames[0].Nals.Take(3).ToList();
            Assert.Equal(new[] { 32, 33, 34 }, sets.Select(x => x[0] >> 1));
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.mp4");
            var writer = new CQMP4Writer();
            writer.VPS = sets[0];
            writer.SPS = sets[1];
            writer.PPS = sets[2];
            writer.AddVideoStream(TimeSpan.FromSeconds(2), Media.Width, Media.Height, "H265");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                foreach (var frame in frames)
                {
                    writer.WriteVideo(new MemoryStream(frame.Avcc()), frame.IsKey, Media.FrameDuration);
                }
                writer.Close();
            }
            byte[] data = File.ReadAllBytes(file);
            Assert.Equal(data.Length, CheckBoxes(data, 0, data.Length));
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var reader = new CQMP4Reader();
            reader.Open(file);
            Assert.Equal("H265", reader.VideoForamt.biCompression);
            Assert.Equal(new[] { 32, 33, 34 }, reader.hvcC.NalInfos.Select(x => x.nal_unit_type));
            Assert.Equal(sets, reader.hvcC.NalInfos.Select(x => x.nalUnits[0]));
            // x265 marks its frames progressive and frame only.
            Assert.True(reader.hvcC.progressive_source_flag);
            Assert.True(reader.hvcC.frame_only_constraint_flag);
            Assert.False(reader.hvcC.interlaced_source_flag);
            AssertWritesTheMoovAgain(reader, data);
            var sample = new CQMediaSample();
            foreach (var frame in frames)
            {
                reader.GetNextSample(sample);
                Assert.Equal(frame.Avcc(), sample.Frame.ToArray());
                Assert.Equal(VideoCodecs.Hevc, sample.Index.VideoCodec);
            }
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadsTheFramesOfAFileWhoseVideoChunksAreInterleavedWithAudio()
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string es = Path.Combine(dir, "test.es"), file = Path.Combine(dir, "test.mp4");
            File.WriteAllBytes(es, frames.SelectMany(x => x.AnnexB()).ToArray());
            // ffmpeg puts audio chunks between the video chunks, and one sample-to-chunk entry
            // covers several chunks of the same sample count.
            Media.Run("ffmpeg", "-v error -framerate 25 -f h264 -i \"" + es + "\" -f lavfi -i sine=sample_rate=8000 -c:v copy -c:a aac -shortest \"" + file + "\"");
            var reader = new CQMP4Reader();
            reader.Open(file);
            var sample = new CQMediaSample();
            foreach (var frame in frames)
            {
                reader.GetNextSample(sample);
                Assert.Equal(frame.Avcc(), sample.Frame.ToArray());
            }
            Assert.True(reader.IsEnd());
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ReadsAFileWithoutASyncSampleTableAsAllKeyFrames()
        {
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "intra.mp4");
            // With every frame a key frame, ffmpeg writes no stss.
            Media.Run("ffmpeg", "-v error -f lavfi -i testsrc=size=320x180:rate=25 -frames:v 50 -pix_fmt yuv420p -c:v libx264 -g 1 \"" + file + "\"");
            var reader = new CQMP4Reader();
            reader.Open(file);
            Assert.Equal(Media.FrameCount, reader.MediaIndexs.Count);
            Assert.True(reader.MediaIndexs.All(x => x.IsKeyFrame));
            // Seeking lands on the frame itself, the first at or after the time.
            reader.Seek(TimeSpan.FromSeconds(1.1));
            Assert.Equal(28, reader.VideoIndex);
            reader.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WritesGOPsThatStartNewChunksAndReadsThemBack()
        {
            var frames = Media.H264Frames();
            string dir = Media.NewFolder();
            string file = Path.Combine(dir, "test.mp4");
            var gops = Enumerable.Range(0, frames.Count / 10).Select(x => frames.Skip(x * 10).Take(10).ToList()).ToList();
            var writer = new CQMP4Writer();
            writer.SPS = Media.Nal(7);
            writer.PPS = Media.Nal(8);
            // Room for about one GOP, so the GOPs after the first start chunks of their own.
            writer.MaxChunkSize = gops.Max(x => x.Sum(f => f.Avcc().Length)) + 1;
            writer.AddVideoStream(TimeSpan.FromSeconds(2), Media.Width, Media.Height, "H264");
            using (var stream = new FileStream(file, FileMode.Create))
            {
                writer.Open(stream);
                foreach (var gop in gops)
                {
                    writer.WriteVideoGOP(gop.SelectMany(x => x.Avcc()).ToArray(), gop.Select(x => (uint)x.Avcc().Length).ToList(), TimeSpan.FromTicks(Media.FrameDuration.Ticks * gop.Count));
                }
                writer.Close();
            }
            Assert.Equal(frames.Count, Media.DecodedFrames(file));

            var reader = new CQMP4Reader();
            reader.Open(file);
            Assert.True(reader.moov.traks[0].mdia.minf.stbl.co64.Table.Count > 1);
            var sample = new CQMediaSample();
            foreach (var frame in frames)
            {
                reader.GetNextSample(sample);
                Assert.Equal(frame.Avcc(), sample.Frame.ToArray());
            }
            reader.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The moov a reader read, written again as the merge does, is the moov in the file.
        /// </summary>
        static void AssertWritesTheMoovAgain(CQMP4Reader reader, byte[] data)
        {
            long offset = reader.moov.Offset;
            uint size = reader.moov.Size;
            var moov = new MemoryStream();
            CQMP4Writer.Write_moov(reader.moov, new BinaryWriter(moov));
            Assert.Equal(data.Skip((int)offset).Take((int)size), moov.ToArray());
        }

        /// <summary>
        /// Walks the boxes from pos to end, checking that each box's size holds exactly its
        /// children; returns where the last box ends.
        /// </summary>
        static long CheckBoxes(byte[] data, long pos, long end)
        {
            while (pos < end)
            {
                long size = (long)Number(data, pos, 4);
                int header = 8;
                if (size == 1)
                {
                    size = (long)Number(data, pos + 8, 8);
                    header = 16;
                }
                Assert.InRange(size, header, end - pos);
                int skip;
                if (Containers.TryGetValue(Encoding.ASCII.GetString(data, (int)pos + 4, 4), out skip))
                {
                    Assert.Equal(pos + size, CheckBoxes(data, pos + header + skip, pos + size));
                }
                pos += size;
            }
            return pos;
        }

        static ulong Number(byte[] data, long pos, int count)
        {
            ulong n = 0;
            for (int i = 0; i < count; i++)
            {
                n = (n << 8) | data[pos + i];
            }
            return n;
        }
    }
}
