/*
 * Holds an RTP and RTCP port pair that is read from and printed as "rtp-rtcp" text. CopyTo copies
 * both ports into another instance, and IsEmpty checks both.
 */
using System;

namespace DraneFen.Protocol.RTSP.Define
{
    public class CQTransportPort
    {
        public CQTransportPort()
        {
            RTP = 0;
            RTCP = 0;
        }
        public void CopyTo(CQTransportPort data)
        {
            data.RTP = RTP;
            data.RTCP = RTCP;
        }
        //client_port=4588-4589
        public bool Parse(string data)
        {
            // Parse always returns true. A part that isn't a number leaves that port unchanged,
            // and text without exactly one dash changes neither port and only writes an empty
            // trace line.
            bool ret = true;
            string[] ports = data.Split('-');
            if (ports.Length == 2)
            {
                int port;

                if (int.TryParse(ports[0], out port))
                {
                    RTP = port;
                }
                if (int.TryParse(ports[1], out port))
                {
                    RTCP = port;
                }
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("");
            }
            return ret;
        }
        public int RTP
        {
            get;
            set;
        }
        public int RTCP
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when either port is zero or negative, so only a pair with both ports
        /// positive counts as filled.
        /// </summary>
        public bool IsEmpty()
        {
            bool ret = false;
            if (RTP <= 0)
                ret = true;
            if (RTCP <= 0)
                ret = true;
            return ret;
        }
        public override string ToString()
        {
            return string.Format("{0}-{1}", RTP, RTCP);
        }
    }
}
