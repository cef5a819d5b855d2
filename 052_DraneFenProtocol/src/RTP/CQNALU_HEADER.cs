/*
 * Holds three fields and packs them into one byte: F in bit 7, NRI in bits 5–6 and TYPE in bits
 * 0–4, unmasked.
 */
namespace DraneFen.Protocol.RTP
{
    public class CQNALU_HEADER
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
            return (byte)((F << 7) | (NRI << 5) | (TYPE));
        }
    }
}
