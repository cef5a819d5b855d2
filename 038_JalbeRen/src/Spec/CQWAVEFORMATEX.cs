/*
 * Holds the wave-format fields and fills them from a little-endian byte array laid out as
 * WAVEFORMATEX. cbSize is read only when the array is long enough to contain it.
 */
using System;

namespace JalbeRen.Spec
{
    /// <summary>
    /// Audio format.
    /// </summary>
    public class CQWAVEFORMATEX      //Audio Parameters
    {

        //格式种类 Format
        public ushort wFormatTag;
        //通道数量 Channels
        public ushort nChannels;
        //采样频率 Sample Rate
        public uint nSamplesPerSec;
        //传输速率
        public uint nAvgBytesPerSec;
        //数据块的对齐字节数
        public ushort nBlockAlign;
        //每位采样数 16
        public ushort wBitsPerSample;  //      
        /// <summary>
        /// Stays 0 when the source array has only the 16-byte base layout.
        /// </summary>
        public ushort cbSize;//附加信息长度


        /// <summary>
        /// 由byte[]转换CQWAVEFORMATEX数据结构
        /// </summary>
        public static CQWAVEFORMATEX FromByte(byte[] data)
        {
            CQWAVEFORMATEX result = null;
            // Arrays shorter than 16 bytes return null, and callers then receive no format.
            if (data.Length >= 16)
            {
                result = new CQWAVEFORMATEX();
                result.wFormatTag = BitConverter.ToUInt16(data, 0);
                result.nChannels = BitConverter.ToUInt16(data, 2);
                result.nSamplesPerSec = BitConverter.ToUInt32(data, 4);
                result.nAvgBytesPerSec = BitConverter.ToUInt32(data, 8);
                result.nBlockAlign = BitConverter.ToUInt16(data, 12);
                result.wBitsPerSample = BitConverter.ToUInt16(data, 14);
                // An 18-byte array fills cbSize; a 16-byte array leaves it at 0.
                if (data.Length >= 18)
                    result.cbSize = BitConverter.ToUInt16(data, 16);
            }

            return result;
     
        }
    }
}
