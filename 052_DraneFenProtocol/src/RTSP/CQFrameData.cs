/*
 * Carries one media frame: a byte stream that the constructor creates empty, a payload number and
 * the SDP media type the frame belongs to.
 */
using System;
using System.IO;
namespace DraneFen.Protocol.RTSP
{
    public class CQFrameData
    {
        public CQFrameData()
        {

            Frame = new MemoryStream();

        }
        public MemoryStream Frame
        {
            get;
            set;
        }
        public System.Int32 Payload
        {
            get;
            set;
        }
        public DraneFen.Protocol.SDP.media_data.types Type
        {
            get;
            set;
        }
    }
}
