using System;
using System.IO;

namespace DraneFen.Protocol.RTP.Parse
{
    /// <summary>
    /// Gathers the NAL units of H.264 payloads (single NAL unit packets and FU-A fragments) into
    /// one frame until the marker bit, each after the StartSuffix start code. A frame holding an
    /// IDR slice is a key frame. The next packet after a complete frame starts a new one.
    /// </summary>
    public class CQRTP_H264Parse : IQRTP_Parser
    {
        private bool m_IsKey;
        public System.Collections.Generic.List<byte[]> Frames { get; set; }
        public bool HasFrame { get; set; }
        public bool LastFrameIsKey { get; set; }
        public StartSuffixs StartSuffix { get; set; }
        public StreamTypes StreamType { get; set; }

        public CQRTP_H264Parse()
        {
            this.StreamType = StreamTypes.Video;
        }

        /// <summary>
        /// False for a payload that is neither a single NAL unit nor an FU-A fragment.
        /// </summary>
        public bool Parse(CQRTPPacket src, MemoryStream frame)
        {
            bool bRet = true;
            byte[] payload = src.Content.ToArray();
            if (this.HasFrame)
            {
                frame.SetLength(0);
            }
            int type = (payload.Length > 0) ? payload[0] & 0x1F : 0;
            if (type >= 1 && type <= 23)
            {
                WriteStart(frame);
                frame.Write(payload, 0, payload.Length);
                m_IsKey |= (type == 5);
            }
            else if (type == 28 && payload.Length > 2)
            {
                // FU-A: indicator, then the header S E R TYPE; the first fragment (S) carries the
                // NAL header rebuilt from the indicator's F and NRI and the header's type.
                int nal = payload[1] & 0x1F;
                if ((payload[1] & 0x80) != 0)
                {
                    WriteStart(frame);
                    frame.WriteByte(new CQNALU_HEADER() { F = payload[0] >> 7, NRI = (payload[0] >> 5) & 3, TYPE = nal }.ToByte());
                }
                frame.Write(payload, 2, payload.Length - 2);
                m_IsKey |= (nal == 5);
            }
            else
            {
                bRet = false;
            }
            this.HasFrame = src.Marker;
            if (this.HasFrame)
            {
                this.LastFrameIsKey = m_IsKey;
                m_IsKey = false;
                frame.Position = 0;
            }
            return bRet;
        }

        private void WriteStart(MemoryStream frame)
        {
            if (this.StartSuffix == StartSuffixs.Start4)
            {
                frame.WriteByte(0);
            }
            if (this.StartSuffix != StartSuffixs.None)
            {
                frame.Write(new byte[] { 0, 0, 1 }, 0, 3);
            }
        }

        public bool Parse(MemoryStream src)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
