/*
 * Holds four bit fields and packs them into a single header byte when ToByte is called.
 */
namespace DraneFen.Protocol.RTP
{
    public class CQFU_HEADER
    {
        public int TYPE
        {
            get;
            set;
        }
        public int R
        {
            get;
            set;
        }
        public int E
        {
            get;
            set;
        }
        public int S
        {
            get;
            set;
        }

        public byte ToByte()
        {
            // The fields are not masked, so TYPE must fit in five bits and each flag must be 0 or
            // 1.
            return (byte)((S << 7) | (E << 6) | (R << 5) | (TYPE));
        }
    }
}
