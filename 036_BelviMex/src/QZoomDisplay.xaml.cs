using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZoomPlayer
{
    /// <summary>
    /// Digital zoom over a live picture, as the ZoomPlayer's UserControl1 does over a file: SetImage hands over
    /// the bitmap that the caller keeps writing frames into; the mouse wheel or the mini-map rectangle (QZoom)
    /// picks the part that is shown.
    /// </summary>
    public partial class QZoomDisplay : UserControl
    {
        public QZoomDisplay()
        {
            InitializeComponent();
        }

        public void SetImage(WriteableBitmap bmp)
        {
            img.Source = bmp;
            img_map.Source = bmp;
        }

        private void ui_zoom_OnZoomChange(double scalex, double scaley, double movex, double movey)
        {
            scale_xy.ScaleX = scalex;
            scale_xy.ScaleY = scaley;
            // The part that starts at the fraction movex, movey of the picture lands at the top-left corner.
            trans_xy.X = -(img.ActualWidth * movex) * scalex;
            trans_xy.Y = -(img.ActualHeight * movey) * scaley;
            textblock_zoom.Text = string.Format("{0}X", ui_zoom.Zoom);
        }

        private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ui_zoom.SetZoomRect(e.Delta);
        }

        /// <summary>
        /// Saves the zoomed view, at the picture's own size, as folder\yyyyMMdd_HHmmss.jpg.
        /// </summary>
        public void SnapShot(string folder)
        {
            try
            {
                BitmapSource source = (BitmapSource)img.Source;
                var view = new RenderTargetBitmap((int)img.ActualWidth, (int)img.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                view.Render(img);
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    context.DrawImage(view, new Rect(0, 0, source.PixelWidth, source.PixelHeight));
                }
                var bitmap = new RenderTargetBitmap(source.PixelWidth, source.PixelHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);

                var encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                Directory.CreateDirectory(folder);
                using (Stream stream = File.Create(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo) + ".jpg")))
                {
                    encoder.Save(stream);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
