namespace DraneFen.Protocol.RTP
{
    public class CQOverTCP
    {
        /*
a. '$'


In the case of a Stream Data Channel, this is an
ASCII dollar sign, 36 decimal.


 b. 1 byte
In the case of a Stream Data Channel, this is the
[interleaved] channel identifier.

c. 2 bytes
The embedded binary data length (in network byte
order).
         
         */
        public byte Key
        {
            get;
            set;
        }
        public byte ID
        {
            get;
            set;
        }
        public int Size
        {
            get;
            set;
        }
        public CQOverTCP()
        {
            Key = 0x24;
        }
        /// <summary>
        /// Reads up to four bytes. When given fewer, the fields past the end keep their old values,
        /// and the result is still true unless the first byte is not '$'.
        /// </summary>
        public bool Parse(byte[] data)
        {
            bool ret = true;
            for (int i = 0; i < data.Length && i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        if (data[i] != 0x24)
                        {
                            ret = false;
                        }
                        break;
                    case 1:
                        ID = data[i];
                        break;
                    case 2:
                        Size = data[i];
                        break;
                    case 3:
                        // Size is big-endian: 0x01 0x2C gives 300.
                        Size = (Size << 8);
                        Size |= data[i];
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }
        public byte[] ToByte()
        {
            // Size is cut to 16 bits, so any value above 65535 is silently truncated.
            byte[] bytes = new byte[]{Key,
            ID,
            (byte)(Size >> 8),
            (byte)(Size )
            };
            return bytes;
        }
    }
}
