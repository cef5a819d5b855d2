// CQFastResizeImage.cs
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace ResizeImage
{
    // 高速参照处理类
    public class CQFastResizeImage : IDisposable
    {
        // 输入流
        private Stream m_Stream_Src;
        // 输出流
        private Stream m_Stream_Dst;
        // 图片缩放处理
        private TransformedBitmap m_TransformedBitmap;

        // 调整前图片的大小
        public Size ImageSize_Src { get; set; }

        // 调整后图片的大小
        public Size ImageSize_Dst { get; set; }

        // 调整指定文件尺寸的图片
        // string src = 图片文件完整路径
        // string dst = 出力先文件本体完整路径
        // size       = 图片缩放率
        public bool Resize(string src, string dst, double size)
        {
            // 如果缩放率不是100%
            if (size != 1)
            {
                // 读取图片文件
                byte[] buffer = File.ReadAllBytes(src);

                // 输入流
                m_Stream_Src = new MemoryStream(buffer);

                // 从输入流中作成位图
                BitmapDecoder decoder = BitmapDecoder.Create(m_Stream_Src, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

                // 调整前只读取第1帧
                BitmapFrame frame = decoder.Frames[0];

                // 调整前图片的大小
                ImageSize_Src = new Size(frame.Width, frame.Height);

                // 用指定的比例相乘得到新图片的大小
                double DstWidth = frame.Width * size;
                // The ratio multiplies each side, so size 0.5 halves each side: a
                // 1920x1080 frame becomes 960x540. A size of 0 gives zero dimensions.
                double DstHeight = frame.Height * size;

                // 调整后图片的大小
                ImageSize_Dst = new Size(DstWidth, DstHeight);

                // 进行图片的图片缩放处理
                m_TransformedBitmap = new TransformedBitmap(frame, new ScaleTransform(DstWidth / frame.Width, DstHeight / frame.Height, 0, 0));

                // 作成图片处理
                BitmapFrame bitmapframe = BitmapFrame.Create(m_TransformedBitmap);

                // 输出流
                m_Stream_Dst = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // 输出为JPG格式
                JpegBitmapEncoder outEncoder = new JpegBitmapEncoder();

                // 收集图片
                outEncoder.Frames.Add(bitmapframe);

                // 输出图片文件
                outEncoder.Save(m_Stream_Dst);
            }
            else
            {
                // 不进行大小调整直接输出图片文件
                File.Copy(src, dst, true);
            }

            // Every path that finishes returns true. A missing source, an undecodable image or an
            // unwritable dst surfaces as an exception instead. With size 1 the file is copied byte
            // for byte, so dst keeps the source format rather than JPEG. The encoded JPEG stays in
            // m_Stream_Dst, which only Dispose closes, so call Dispose before reading dst.
            return true;
        }

        // 调整指定文件尺寸的图片
        // string src = 图片文件完整路径
        // string dst = 出力先文件本体完整路径
        // size       = 出力先目标尺寸
        public bool Resize(string src, string dst, Size size)
        {
            // 读取图片文件
            byte[] buffer = File.ReadAllBytes(src);

            // 输入流
            m_Stream_Src = new MemoryStream(buffer);

            // 从输入流中作成位图
            BitmapDecoder decoder = BitmapDecoder.Create(m_Stream_Src, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);

            // 调整前只读取第1帧
            BitmapFrame frame = decoder.Frames[0];

            // 调整前图片的大小
            ImageSize_Src = new Size(frame.Width, frame.Height);

            // 宽度缩放比率
            double WidthRatio = size.Width / frame.Width;

            // 高度缩放比率
            double HeightRatio = size.Height / frame.Height;

            // 新图片的大小
            double DstWidth, DstHeight;

            // The smaller ratio is chosen so the result fits inside size and keeps its aspect
            // ratio. For 1920x1080 into 800x600 the ratios are 0.417 and 0.556, so the width ratio
            // wins. Equal ratios also take this branch.
            if (WidthRatio <= HeightRatio)
            {
                // The width lands exactly on size.Width, since 1920 × 0.417 = 800.
                DstWidth  = frame.Width  * WidthRatio;
                // The height uses the same ratio, so 1080 × 0.417 = 450, which is under the 600
                // limit.
                DstHeight = frame.Height * WidthRatio;
            }
            else
            {
                // This is the case where the image is tall for the box. For 1000x1000 into 800x400
                // the ratios are 0.8 and 0.4, so 0.4 scales both sides.
                DstWidth  = frame.Width  * HeightRatio;
                // This gives 400x400: the height reaches size.Height and the width stays under it.
                DstHeight = frame.Height * HeightRatio;
            }

            // 调整后图片的大小
            ImageSize_Dst = new Size(DstWidth, DstHeight);

            // 进行图片的图片缩放处理
            m_TransformedBitmap = new TransformedBitmap(frame, new ScaleTransform(DstWidth / frame.Width, DstHeight / frame.Height, 0, 0));

            // 作成图片处理
            BitmapFrame bitmapframe = BitmapFrame.Create(m_TransformedBitmap);

            // 输出流
            m_Stream_Dst = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

            // 输出为JPG格式
            JpegBitmapEncoder outEncoder = new JpegBitmapEncoder();

            // 收集图片
            outEncoder.Frames.Add(bitmapframe);

            // 输出图片文件
            outEncoder.Save(m_Stream_Dst);

            // Frame Width and Height are WPF device-independent units of 1/96 inch, so
            // ImageSize_Src and ImageSize_Dst equal pixel counts only for 96 DPI images.
            return true;
        }
        #region IDisposable 成员
        // The bulk of the clean-up
        public void Dispose()
        {
            // 输入流
            if (m_Stream_Src != null)
            {
                // Only the streams of the latest Resize call are closed, because each call
                // overwrites these fields.
                m_Stream_Src.Close();
                m_Stream_Src.Dispose();
                // Nulling the field lets Dispose run again without effect.
                m_Stream_Src = null;
            }

            // 输出流
            if (m_Stream_Dst != null)
            {
                // Closing the output FileStream flushes the encoded JPEG to dst, and until then
                // the file on disk may be incomplete.
                m_Stream_Dst.Close();
                m_Stream_Dst.Dispose();
                m_Stream_Dst = null;
            }
        }

        #endregion
    }
}
