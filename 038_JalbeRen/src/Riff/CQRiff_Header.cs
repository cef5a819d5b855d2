/*
 * Converts the 8-byte RIFF chunk header (a 4-character name and an int32 size) and the 12-byte
 * RIFF header (which adds a 4-character type) between byte arrays and objects, and writes them
 * through a BinaryWriter. FromByte returns null when the array is too short. BitConverter reads in
 * the machine's byte order, while BinaryWriter writes little-endian.
 */
using System;
using System.Text;
using System.IO;

namespace JalbeRen.Riff
{
    public class CQRIFF_Chunk
    {
        /// <summary>
        /// Riff头固定长度
        /// </summary>
        public const int RIFF_Size = sizeof(UInt32) * 2;
        /// <summary>
        /// 由byte[]转换CQRIFF_Chunk数据结构
        /// </summary>
        public static CQRIFF_Chunk FromByte(byte[] data)
        {
            CQRIFF_Chunk chunk = null;
            // Arrays shorter than 8 bytes yield null, which ParseList treats as the end of
            // parsing.
            if (data.Length >= CQRIFF_Chunk.RIFF_Size)
            {
                chunk = new CQRIFF_Chunk();
                chunk.Name = Encoding.UTF8.GetString(data, 0, 4);
                // The size is signed, so a value of 0x80000000 or higher reads as negative.
                chunk.Size = BitConverter.ToInt32(data, 4);
            }

            return chunk;
        }

        /// <summary>
        /// 写入块结构数据.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {            
            // 标记
            writer.Write(Encoding.UTF8.GetBytes(this.Name));

            // 长度
            writer.Write(this.Size);
        }

        /// <summary>
        /// 获取或设置名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 获取或设置大小
        /// </summary>
        public int Size { get; set; }
    }

    /// <summary>
    /// A chunk header followed by a 4-character type; ParseList uses the type as the tag for LIST
    /// entries.
    /// </summary>
    public class CQRIFF_Header
    {
        /// <summary>
        /// Riff头固定长度
        /// </summary>
        public const int RIFF_Size = sizeof(UInt32) * 3;

        /// <summary>
        /// 由byte[]转换CQRIFF_Header数据结构
        /// </summary>
        public static CQRIFF_Header FromByte(byte[] data)
        {
            CQRIFF_Header header = null;
            // Needs all 12 bytes, because the type is read from offsets 8 to 11.
            if (data.Length >= RIFF_Size)
            {
                header = new CQRIFF_Header();               
                header.Name = Encoding.UTF8.GetString(data, 0, 4);
                header.Size = BitConverter.ToInt32(data, 4);
                header.Type = Encoding.UTF8.GetString(data, 8, 4);
            }

            return header;
        }

        /// <summary>
        /// 写入文件结构数据，注意：长度为整个文件的减去8个字节引起.
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {            
            // 标记.RIFF
            writer.Write(Encoding.UTF8.GetBytes(this.Name));

            // 长度
            writer.Write(this.Size);

            // WAVE .结构体
            writer.Write(Encoding.UTF8.GetBytes(this.Type));
        }

        /// <summary>
        /// 获取或设置文件名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 获取或设置大小
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// 获取或设置类型
        /// </summary>
        public string Type { get; set; }
    }
}
