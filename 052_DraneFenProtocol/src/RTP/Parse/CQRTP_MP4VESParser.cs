/*
 * Collects the payloads of a video stream into the caller's frame stream until a packet carries
 * the RTP marker bit. It then scans the frame for the MPEG-4 VOP start code 00 00 01 B6 and sets
 * LastFrameIsKey from the coding type in the byte after it. Payloads are written at the frame
 * stream's current position, and the stream is never truncated here.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DraneFen.Protocol.RTP.Parse
{
    public class CQRTP_MP4VESParser : IQRTP_Parser
    {
        private byte[] m_Buffer1 = null;
        public System.Collections.Generic.List<byte[]> Frames { get; set; }
        public bool HasFrame { get; set; }
        public bool LastFrameIsKey { get; set; }
        public StartSuffixs StartSuffix { get; set; }
        public StreamTypes StreamType { get; set; }

        public CQRTP_MP4VESParser()
        {
            this.StreamType = StreamTypes.Video;
        }

        public bool Parse(System.IO.MemoryStream src)
        {
            throw new NotSupportedException();
        }

        public bool Parse(CQRTPPacket src, System.IO.MemoryStream frame)
        {
            bool bRet = true;
            // The scratch buffer grows to the largest payload seen and is reused afterwards, so
            // iRead below equals the payload length.
            if (m_Buffer1 == null)
            {
                m_Buffer1 = new byte[src.Content.Length];
            }
            else if (m_Buffer1.Length < src.Content.Length)
            {
                m_Buffer1 = new byte[src.Content.Length];
            }
            // Read starts at Position, which may be at the end after Content was filled.
            src.Content.Position = 0;
            int iRead = src.Content.Read(m_Buffer1, 0, m_Buffer1.Length);
            frame.Write(m_Buffer1, 0, iRead);
            // HasFrame is false for every packet of a frame except the last, the one whose marker
            // bit is set.
            this.HasFrame = src.Marker;
            System.Diagnostics.Trace.WriteLine(this.HasFrame);
            if (this.HasFrame)
            {
                frame.Position = 0;
                byte[] buff = new byte[4];
                int iLen = 0;
                // Each pass reads four bytes and, on a miss, steps back three, so the window moves
                // one byte at a time. For 00 00 01 B6 40, the tag 0x40 has top bits 01, which
                // gives case 1 and a non-key frame.
                for (int i = 0; i < frame.Length - 4; i++)
                {
                    iLen = frame.Read(buff, 0, buff.Length);

                    if (buff[0] == 0 && buff[1] == 0 && buff[2] == 1 && buff[3] == 0xB6)
                    {
                        int iTag = frame.ReadByte();
                        // The top two bits are the MPEG-4 vop_coding_type: 0 is I, 1 is P, 2 is B
                        // and 3 is S. Case 3 leaves LastFrameIsKey unchanged.
                        int iFlag = iTag & 0xc0;
                        iFlag >>= 6;
                        switch (iFlag)
                        {
                            case 0:
                                {

                                    this.LastFrameIsKey = true;
                                }
                                break;
                            case 1:
                            case 2:
                                {
                                    this.LastFrameIsKey = false;

                                }
                                break;
                            default:
                                {
                                    System.Diagnostics.Trace.WriteLine("");
                                }
                                break;
                        }
                        frame.Position = 0;
                        return true;
                    }
                    else
                    {
                        frame.Position = frame.Position - 3;
                        // A short read means the end of the frame was reached. The scan then
                        // stops, LastFrameIsKey keeps its earlier value, and the frame's Position
                        // is left where the scan ended.
                        if (iLen != buff.Length)
                        {
                            break;
                        }
                    }
                }
            }
            return bRet;
        }

        public void Dispose()
        {
        }
    }
}
