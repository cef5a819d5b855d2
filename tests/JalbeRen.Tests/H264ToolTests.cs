using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalbeRen.Tool;
using Xunit;

namespace JalbeRen.Tests
{
    public class H264ToolTests
    {
        [Fact]
        public void SplitsAKeyFrameAndReadsTheCroppedSizeFromItsSPS()
        {
            var frame = Media.H264Frames()[0];
            var tool = new CQH264Tool();
            List<byte[]> nals;
            // A 3-byte start code in front, 4-byte ones after it.
            var data = new byte[] { 0, 0, 1 }.Concat(frame.AnnexB().Skip(4)).ToArray();
            tool.Split(new MemoryStream(data), out nals);
            // The lengths match the source NAL units, so Split strips both the 3-byte and the
            // 4-byte start codes.
            Assert.Equal(frame.Nals.Select(x => x.Length), nals.Select(x => x.Length));
            // SPS (7) and PPS (8) lead the key frame, and its IDR slice (5) comes last.
            Assert.Equal(new[] { 7, 8 }, nals.Take(2).Select(x => x[0] & 0x1f));
            Assert.Equal(5, nals.Last()[0] & 0x1f);

            int width, height;
            // 180 lines are 12 macroblock rows less 12 cropped lines.
            Assert.True(tool.ParseSPS(nals[0], out width, out height));
            Assert.Equal(Media.Width, width);
            Assert.Equal(Media.Height, height);
            // A PPS is not an SPS, so parsing it fails.
            Assert.False(tool.ParseSPS(nals[1], out width, out height));
        }
    }
}
