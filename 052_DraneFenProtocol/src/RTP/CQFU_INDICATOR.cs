/*
 * Holds three fields and packs them into one byte, with F in bit 7, NRI in bits 5–6 and TYPE in
 * the low bits.
 */
namespace DraneFen.Protocol.RTP
{
    public class CQFU_INDICATOR
    {
        public int TYPE
        {
            get;
            set;
        }
        public int NRI
        {
            get;
            set;
        }
        public int F
        {
            get;
            set;
        }
        public byte ToByte()
        {
            // Nothing is masked, so each value must already fit its bits.
            return (byte)((F << 7) | (NRI << 5) | (TYPE));
        }
    }
}
