using System;
using System.Text;
using System.IO;

namespace JalbeRen.Spec
{
    /// <summary>
    /// BITMAPINFOHEADER layout. FromByte offsets and WriteTo order must stay in step to keep the
    /// 40-byte form.
    /// </summary>
    public class CQBITMAPINFOHEADER
    {
        /// <summary>
        /// 4+4+4+2+2+4+4+4+4+4+4 = 40 bytes.
        /// </summary>
        public const int Size = 40;
        /// <summary>
        /// 结构所需字节数
        /// </summary>
        public int biSize;        //结果长度
        /// <summary>
        /// LONG in the native struct but unsigned here. A negative (top-down) height reads as a
        /// large positive value.
        /// </summary>
        public uint biWidth;         //图意宽度
        public uint biHeight;       //图意高度
        public ushort biPlanes;      //数位平面数            
        public ushort biBitCount;       //每数包含比导数   1，4，8，24，32
        /// <summary>
        /// Kept as four characters rather than a DWORD. WriteTo emits its UTF-8 bytes, so anything
        /// other than exactly 4 ASCII characters shifts every later field.
        /// </summary>
        public string biCompression;     //压缩方式
        public uint biSizeImage;     //图意大小
        public int biXPelsPerMeter;  //水态分辨率
        public int biYPelsPerMeter;  //和平分辨率
        public uint biClrUsed;   //使用颜色数
        public uint biClrImportant; //重要颜色数

        /// <summary>
        /// 由byte[]转换CQBITMAPINFOHEADER数据结构
        /// </summary>
        public static CQBITMAPINFOHEADER FromByte(byte[] data)
        {
            CQBITMAPINFOHEADER header = null;
            if (data.Length >= 8)
            {
                header = new CQBITMAPINFOHEADER();
                header.biSize = BitConverter.ToInt32(data, 0);
                header.biWidth = BitConverter.ToUInt32(data, 4);
                header.biHeight = BitConverter.ToUInt32(data, 8);
                header.biPlanes = BitConverter.ToUInt16(data, 12);
                header.biBitCount = BitConverter.ToUInt16(data, 14);
                // Bytes 16..19 are decoded as text. A numeric compression code such as 0 comes out
                // as control characters, not digits.
                header.biCompression = Encoding.UTF8.GetString(data, 16, 4);
                header.biSizeImage = BitConverter.ToUInt32(data, 20);
                header.biXPelsPerMeter = BitConverter.ToInt32(data, 24);
                header.biYPelsPerMeter = BitConverter.ToInt32(data, 28);
                header.biClrUsed = BitConverter.ToUInt32(data, 32);
                header.biClrImportant = BitConverter.ToUInt32(data, 36);
            }

            return header;
        }


     

        // 写入数据到流.
        //
        //msdn结构体
        //typedef struct tagBITMAPINFOHEADER { 
        //    DWORD   biSize;                    //本次结构体大小
        //    LONG    biWidth;                    //图像宽度
        //    LONG    biHeight;                   //图像高度
        //    WORD    biPlanes;                   //图像层数量
        //    WORD    biBitCount;                 //位深度
        //    DWORD   biCompression;              //压缩方式           
        //    DWORD   biSizeImage;                //图像大小
        //    LONG    biXPelsPerMeter;            //横线分辨率
        //    LONG    biYPelsPerMeter;            //纵线分辨率
        //    DWORD   biClrUsed;                  //使用的颜色数
        //    DWORD   biClrImportant;             //重要颜色数
        //} BITMAPINFOHEADER, *LPBITMAPINFOHEADER, *PBITMAPINFOHEADER;
        public void WriteTo(BinaryWriter writer)
        {
            // 结构体大小.
            writer.Write(biSize);

            // 图像宽度
            writer.Write(biWidth);

            // 图像高度
            writer.Write(biHeight);

            // 图像层数量
            writer.Write(biPlanes);

            // 色深
            writer.Write(biBitCount);

            // 压缩方式 
            writer.Write(Encoding.UTF8.GetBytes(biCompression));

            // 图像大小
            writer.Write(biSizeImage);

            // 横线大小
            writer.Write(biXPelsPerMeter);

            // 纵线大小.
            writer.Write(biYPelsPerMeter);

            // 使用颜色数
            writer.Write(biClrUsed);

            // 重要颜色数.
            writer.Write(biClrImportant);
        }
    }
}
