using System;
using System.Collections.Generic;
using System.IO;

namespace DraneFen.Protocol.RTP.Parse
{
    /// <summary>
    /// Turns the payloads of one stream's RTP packets into frames: Parse(packet, frame) adds a
    /// packet to the frame and sets HasFrame when the frame is complete, LastFrameIsKey when it
    /// is a key frame.
    /// </summary>
    public interface IQRTP_Parser : IDisposable
    {
        bool HasFrame { get; set; }
        bool LastFrameIsKey { get; set; }
        StartSuffixs StartSuffix { get; set; }
        StreamTypes StreamType { get; set; }
        List<byte[]> Frames { get; set; }

        bool Parse(CQRTPPacket src, MemoryStream frame);

        bool Parse(MemoryStream src);
    }
}
