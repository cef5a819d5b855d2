using System;

namespace DraneFen.Protocol.RTSP.Define
{
    //RTP-Info = "RTP-Info" CRLF url SEQ [RTPTIME] *(CRLF url SEQ [RTPTIME]) CRLF

    //url = "url" ":" Absoluteyor relative URL of stream control
    //SEQ = "seq" ":" "First Seq Num" 
    //RTPTIME = "rtptime" "First RTP timestamp"

    //for example:
    //RTP-Info: url=/demo/movie/,seq=9793,rtptime=2973872448
    public class CQRTPInfo
    {
        public string URL
        {
            get;
            set;
        }
        public ushort SeqNo
        {
            get;
            set;
        }
        public int RTP_Time
        {
            get;
            set;
        }
        /// <summary>
        /// Starts at a random sequence number, seeded from the current millisecond, so two objects
        /// made in the same millisecond get the same value.
        /// </summary>
        public CQRTPInfo()
        {
            byte[] b = new byte[4];
            new Random(DateTime.Now.Millisecond).NextBytes(b);
            SeqNo= BitConverter.ToUInt16(b, 0);
            RTP_Time = 0;
        }
        public override string ToString()
        {
            string ret = "";
            ret += "url=" + URL;
            ret += ";seq=" + SeqNo;
            // Setting RTP_Time to int.MinValue leaves rtptime out of the header.
            if (RTP_Time != int.MinValue)
            {
                ret += ";rtptime=" + RTP_Time.ToString();
            }
            // ret always holds "url=" at this point, so the prefix and CRLF are always added.
            if (!string.IsNullOrEmpty(ret))
            {
                ret = "RTP-Info: " + ret;
                ret = ret + "\r\n";
            }
            return ret;
        }
    }
}
