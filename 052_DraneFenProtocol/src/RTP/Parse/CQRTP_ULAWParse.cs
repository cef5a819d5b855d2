/*
 * Treats each RTP packet of an audio stream as a complete frame. The constructor marks the stream
 * as audio, and Parse copies the packet's whole Content over the frame stream's former contents
 * and sets HasFrame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DraneFen.Protocol.RTP.Parse
{
    public class CQRTP_ULAWParse : IQRTP_Parser
    {

        public CQRTP_ULAWParse()
        {
            this.StreamType = StreamTypes.Audio;
        }
        public bool HasFrame { get; set; }
        public bool LastFrameIsKey { get; set; }
        public StartSuffixs StartSuffix { get; set; }
        public StreamTypes StreamType { get; set; }

        public bool Parse(CQRTPPacket src, System.IO.MemoryStream frame)
        {
            bool bRet = true;
            // HasFrame is set on every call regardless of the marker bit, and LastFrameIsKey is
            // never set by this parser.
            HasFrame = true;
            frame.SetLength(0);
            frame.Write(src.Content.ToArray(), 0, (int)src.Content.Length);
            return bRet;
        }

        public void Dispose()
        {
        }

        public bool Parse(MemoryStream src)
        {
            throw new NotSupportedException();
        }

        public System.Collections.Generic.List<byte[]> Frames { get; set; }
    }
}
