using System;
using System.IO;
using System.Text;
using DraneFen.Protocol.RTP;
using DraneFen.Tool;

namespace DraneFen.Protocol.RTCP
{
    /// <summary>
    /// An RTCP receiver report of a received stream (held by the recorder's stream state): Update counts each RTP
    /// packet (RFC 3550 A.1 and A.8: extended highest sequence number, interarrival jitter), ToByte writes the
    /// report with the SDES CNAME that completes the compound packet.
    /// </summary>
    public class CQRTCP_RR
    {
        private uint m_BaseSeq;
        private uint m_Cycles;
        private ushort m_MaxSeq;
        private uint m_ExpectedPrior;
        private uint m_ReceivedPrior;
        private long m_Transit;
        private double m_Jitter;

        public CQRTCP_RR()
        {
            byte[] b = new byte[4];
            new Random().NextBytes(b);
            SSRC = BitConverter.ToUInt32(b, 0);
            CName = "QQ@" + Environment.MachineName;
        }
        /// <summary>
        /// This receiver's own SSRC.
        /// </summary>
        public uint SSRC { get; set; }
        public string CName { get; set; }
        /// <summary>
        /// The SSRC of the sender reported on (that of the first packet).
        /// </summary>
        public uint SourceSSRC { get; set; }
        public uint Received { get; set; }
        public uint HighestSeq { get { return m_Cycles | m_MaxSeq; } }
        public DateTime LastSend { get; set; }

        /// <summary>
        /// Counts a packet that arrived at arrival (in the stream's RTP clock units).
        /// </summary>
        public void Update(CQRTPPacket packet, long arrival)
        {
            long transit = arrival - (uint)packet.Timestamp;
            if (Received == 0)
            {
                SourceSSRC = (uint)packet.SSRC;
                m_BaseSeq = m_MaxSeq = packet.Sequencenumber;
            }
            else
            {
                ushort delta = (ushort)(packet.Sequencenumber - m_MaxSeq);
                if (delta < 0x8000)
                {
                    if (packet.Sequencenumber < m_MaxSeq)
                    {
                        m_Cycles += 0x10000;
                    }
                    m_MaxSeq = packet.Sequencenumber;
                }
                m_Jitter += (Math.Abs(transit - m_Transit) - m_Jitter) / 16;
            }
            m_Transit = transit;
            Received++;
        }

        public byte[] ToByte()
        {
            uint expected = HighestSeq - m_BaseSeq + 1;
            uint expectedInterval = expected - m_ExpectedPrior;
            int lostInterval = (int)(expectedInterval - (Received - m_ReceivedPrior));
            m_ExpectedPrior = expected;
            m_ReceivedPrior = Received;
            int lost = Math.Max(-0x800000, Math.Min(0x7FFFFF, (int)(expected - Received)));
            uint fraction = (expectedInterval == 0 || lostInterval <= 0) ? 0 : (uint)((lostInterval << 8) / expectedInterval);
            byte[] cname = Encoding.UTF8.GetBytes(CName);
            int sdesWords = (4 + 2 + cname.Length + 1 + 3) / 4;
            using (MemoryStream stream = new MemoryStream())
            {
                CQBinaryWriter writer = new CQBinaryWriter(stream);
                // RR (PT 201) with one report block, length 7 words after the first.
                writer.Write((byte)0x81);
                writer.Write((byte)201);
                writer.Write((ushort)7);
                writer.Write(SSRC);
                writer.Write(SourceSSRC);
                writer.Write((fraction << 24) | ((uint)lost & 0xFFFFFF));
                writer.Write(HighestSeq);
                writer.Write((uint)m_Jitter);
                // No sender report is read, so LSR and DLSR are zero.
                writer.Write((uint)0);
                writer.Write((uint)0);
                // SDES (PT 202): one chunk holding CNAME, ended by a zero item and padded to a word.
                writer.Write((byte)0x81);
                writer.Write((byte)202);
                writer.Write((ushort)sdesWords);
                writer.Write(SSRC);
                writer.Write((byte)1);
                writer.Write((byte)cname.Length);
                writer.Write(cname);
                writer.Write(new byte[(sdesWords + 1) * 4 - 4 - 4 - 2 - cname.Length]);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
