/*
 * Passes each RTP packet through as a whole frame. Parse replaces the frame stream's contents with
 * the packet's Content and sets HasFrame, so every packet counts as a complete frame. The overload
 * that takes only a stream throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DraneFen.Protocol.RTP.Parse
{
    public class CQRTP_DefaultParse : IQRTP_Parser
    {
        public bool HasFrame { get; set; }
        public bool LastFrameIsKey { get; set; }
        public StartSuffixs StartSuffix { get; set; }
        public StreamTypes StreamType { get; set; }

        public bool Parse(CQRTPPacket src, System.IO.MemoryStream frame) {
            bool bRet = true;
            HasFrame = true;
            frame.SetLength(0);
            // ToArray copies the whole stream whatever its Position, so Content need not be
            // rewound first.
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
