/*
 * Pairs a saved snapshot file's path and capture time with a thumbnail decoded from that file.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace QPlaybackSnapshot.Define
{
    public class SnapshotData
    {
        public SnapshotData(string fullname, DateTime time)
        {
            Time = time;
            FullName = fullname;
            MemoryStream stream = new MemoryStream();
            BitmapImage bitmapimage = new BitmapImage();
            // The whole file is copied into memory, so the bitmap keeps no handle on the file
            // itself.
            byte[] bytes = System.IO.File.ReadAllBytes(fullname);
            stream.Write(bytes, 0, bytes.Length);
            stream.Position = 0;
            bitmapimage.BeginInit();
            bitmapimage.StreamSource = stream;
            // Setting only the width decodes a 200-pixel-wide thumbnail, with the height scaled to
            // keep the aspect ratio.
            bitmapimage.DecodePixelWidth = 200;
            bitmapimage.EndInit();

            Image = bitmapimage;
        }

        public String FullName { get; set; }
        public DateTime Time { get; set; }
        public ImageSource Image { get; set; }
    }
}
