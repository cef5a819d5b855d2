/*
 * Reads a byte array one bit at a time, most significant bit first, and decodes Exp-Golomb codes
 * from it. getBits builds an unsigned value from successive getBit calls, and getGolombU and
 * getGolombS decode on top of that. m_posBase is the current byte index, and m_posInBase is the
 * bit within it, counting down from 7.
 */
namespace JalbeRen
{
    public class CQBitstreamReader
    {
        private const int CHAR_BIT = 8;
        private byte[] m_ptr;
        private int m_size, m_posBase, m_posInBase;
        public CQBitstreamReader(byte[] data)
        {
            m_ptr = data;
            m_size = data.Length;
            m_posBase = 0;
            m_posInBase = CHAR_BIT - 1;
        }

        public bool getBit()
        {
            // Reads the current bit, then moves on; after bit 0 the position moves to bit 7 of the
            // next byte.
            bool result = (m_ptr[m_posBase] & (1 << m_posInBase)) > 0;
            m_posInBase--;
            if (m_posInBase < 0)
            {
                m_posInBase = CHAR_BIT - 1;
                m_posBase++;
                // A 0x03 byte entered right after two zero bytes is skipped. For bytes 00 00 03
                // 05, the bit after the second 00 comes from 05.
                if (m_posBase >= 2 && m_ptr[m_posBase - 2] == 0x00 && m_ptr[m_posBase - 1] == 0x00 && m_ptr[m_posBase] == 0x03)
                {
                    m_posBase++;
                }
            }
            return result;
        }
        public uint getBits(int num)
        {
            int ret = 0;
            for (int i = 0; i < num; i++)
            {
                if (getBit())
                {
                    // Bits are placed most significant first; reading 1, 0, 1 with num 3 gives 5.
                    ret = ret | (1 << ((num - i) - 1));
                }
            }
            return (uint)ret;
        }

        private void skipBits(int num)
        {
            // Skips whole bytes first, then the remaining bits; from bit 7, skipping 3 leaves the
            // position at bit 4 of the same byte.
            m_posBase += num / CHAR_BIT ;
            if (m_posInBase > num % CHAR_BIT)
            {
                m_posInBase -= num % CHAR_BIT ;
            }
            else
            {
                m_posBase++;
                m_posInBase = m_posInBase - (num % CHAR_BIT) + CHAR_BIT;
            }
        }

        public uint getGolombU()
        {
            // Starts at -1 because the loop also counts the terminating 1 bit, so the result is
            // the number of leading zeros.
            int zeroCnt = -1;
            bool tmp = false;
            while (tmp == false)
            {
                tmp = getBit();
                zeroCnt++;
            };
            // With 32 or more leading zeros, the method returns 0 without reading a suffix.
            if (zeroCnt >= 32)
            {
                return 0;
            }
            // The result is 2^zeroCnt - 1 plus the next zeroCnt bits. Bits 00101 give zeroCnt 2
            // and suffix 01, so the result is 3 + 1 = 4.
            return (uint)((1 << zeroCnt) - 1 + getBits(zeroCnt));
        }

        public int getGolombS()
        {
            int k = (int)getGolombU();
            // Odd codes map to positives and even codes to zero or negatives: 0→0, 1→1, 2→-1, 3→2,
            // 4→-2.
            if ((k & 0x1) == 1)
            {
                k = ((k + 1) >> 1);
            }
            else
            {
                k = -((k >> 1));
            }
            return k;
        }
    }
}
