using QCommon.Configure;

namespace DraneFen.Protocol.RTP.Packeted
{
    /// <summary>
    /// H.264 packetizing currently defers entirely to the base class behaviour.
    /// </summary>
    public class CQRTP_H264Packeted : CQRTP_DefaultPacketed
    {
        protected override bool Internal_Packet()
        {
            bool bRet = base.Internal_Packet();
            return bRet;
        }
    }
}
