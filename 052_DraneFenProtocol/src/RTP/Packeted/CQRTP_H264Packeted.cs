using System;
using System.Collections.Generic;
using QCommon.Configure;

namespace DraneFen.Protocol.RTP.Packeted
{
    /// <summary>
    /// Cuts an H.264 frame, NAL units each after a 00 00 01 or 00 00 00 01 start code (or one NAL unit without), into
    /// the payloads of RFC 6184: a NAL unit of up to MaxSize bytes as it is, a longer one into FU-A fragments.
    /// </summary>
    public class CQRTP_H264Packeted : CQRTP_DefaultPacketed
    {
        public const int MaxSize = 1400;

        protected override bool Internal_Packet()
        {
            bool bRet = base.Internal_Packet();
            byte[] data = Payloads[0];
            Payloads.Clear();
            List<int> starts = new List<int>();
            for (int i = 0; i + 2 < data.Length; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    starts.Add(i + 3);
                    i += 2;
                }
            }
            if (starts.Count == 0)
            {
                starts.Add(0);
            }
            for (int n = 0; n < starts.Count; n++)
            {
                int start = starts[n];
                int end = n + 1 < starts.Count ? starts[n + 1] - 3 : data.Length;
                // The zeros before the next start code (its fourth byte) are not part of the NAL unit.
                while (end > start && data[end - 1] == 0)
                {
                    end--;
                }
                if (end - start <= MaxSize)
                {
                    byte[] nal = new byte[end - start];
                    Array.Copy(data, start, nal, 0, nal.Length);
                    Payloads.Add(nal);
                    continue;
                }
                // FU-A: the indicator keeps the NAL header's F and NRI, each fragment's header its type; the NAL
                // header byte itself is not sent.
                byte indicator = new CQFU_INDICATOR() { F = data[start] >> 7, NRI = (data[start] >> 5) & 3, TYPE = 28 }.ToByte();
                for (int offset = start + 1; offset < end; offset += MaxSize)
                {
                    int size = Math.Min(MaxSize, end - offset);
                    byte[] fragment = new byte[size + 2];
                    fragment[0] = indicator;
                    fragment[1] = new CQFU_HEADER() { S = offset == start + 1 ? 1 : 0, E = offset + size == end ? 1 : 0, TYPE = data[start] & 0x1F }.ToByte();
                    Array.Copy(data, offset, fragment, 2, size);
                    Payloads.Add(fragment);
                }
            }
            return bRet;
        }
    }
}
