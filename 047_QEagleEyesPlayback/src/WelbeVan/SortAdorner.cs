using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Collections;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace WelbeVan
{
    #region SortAdorner
    public class SortAdorner : Adorner
    {
        /// <summary>
        /// Both triangles are 10 wide and 5 high. The ascending one points down, the descending one
        /// points up.
        /// </summary>
        static Geometry _AscGeometry = Geometry.Parse("M 0,0 L 10,0 L 5,5 Z");
        static Geometry _DescGeometry = Geometry.Parse("M 0,5 L 10,5 L 5,0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            this.Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 px get no arrow.
            if (AdornedElement.RenderSize.Width < 20)
                return;
            
            GridViewColumnHeader header = this.AdornedElement as GridViewColumnHeader;
            if (header != null)
            {
                String displayText = header.Column.Header as string;
               
                Typeface typeface = new Typeface(new FontFamily(header.FontFamily.Source), header.FontStyle, header.FontWeight, header.FontStretch);

                FormattedText ft = new FormattedText(displayText, new CultureInfo("en-us"), FlowDirection.LeftToRight, typeface, header.FontSize, Brushes.Black);
                Size Heading = new Size()
                {
                    Width = ft.WidthIncludingTrailingWhitespace,
                    Height = ft.Height
                };

                // Right edge of the centred header text, e.g. width 100 and text 40 give 30 + 40 =
                // 70, and the arrow starts at 72.
                Double XStartingValue = (double)(this.ActualWidth - Heading.Width);
                XStartingValue = XStartingValue / 2;
                XStartingValue += Heading.Width;                

                // The clip stops the arrow 2 px short of the right edge. The vertical offset
                // centres the 5 px triangle, e.g. height 25 gives 10.
                drawingContext.PushClip(new RectangleGeometry(new Rect(new Point(0, 0), new Size(this.ActualWidth - 2, this.AdornedElement.RenderSize.Height))));
                drawingContext.PushTransform(new TranslateTransform(XStartingValue + 2, (AdornedElement.RenderSize.Height - 5) / 2));
                drawingContext.DrawGeometry(Brushes.Black, null,
                                (this.Direction == ListSortDirection.Ascending) ? _AscGeometry : _DescGeometry);

                drawingContext.Pop();
            }
        }
    }
    #endregion
}
