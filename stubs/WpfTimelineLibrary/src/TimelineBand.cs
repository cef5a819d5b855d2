// Part of the WpfTimelineLibrary stand-in (see TimelineTray.cs): one band of the tray.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TimelineLibrary
{
    /// <summary>
    /// Shows TimelineWindowSize units (hours, days or months, by its place in the tray) centred on the tray's current
    /// time: a scale, the marks in lanes by RowOverride, and a red line at the current time. Dragging it scrolls the
    /// time; OnCanvasBeginDrag and OnCanvasEndDrag tell where the drag began and ended.
    /// </summary>
    public class TimelineBand : FrameworkElement
    {
        public static readonly DependencyProperty TimelineWindowSizeProperty =
            DependencyProperty.Register("TimelineWindowSize", typeof(int), typeof(TimelineBand),
                new FrameworkPropertyMetadata(4, FrameworkPropertyMetadataOptions.AffectsRender));

        private const double ScaleHeight = 16;
        private static readonly BrushConverter Colours = new BrushConverter();
        private bool m_Dragging;
        private double m_LastX;

        public event Action<Point> OnCanvasBeginDrag;
        public event Action<Point> OnCanvasEndDrag;

        public int TimelineWindowSize
        {
            get { return (int)GetValue(TimelineWindowSizeProperty); }
            set { SetValue(TimelineWindowSizeProperty, value); }
        }

        private TimelineTray Tray
        {
            get { return Parent as TimelineTray; }
        }

        /// <summary>0 hours, 1 days, 2 months.</summary>
        private int Unit
        {
            get { return Tray == null ? 0 : Math.Min(2, Tray.Bands.IndexOf(this)); }
        }

        private TimeSpan Span
        {
            get
            {
                double size = Math.Max(1, TimelineWindowSize);
                return Unit == 0 ? TimeSpan.FromHours(size) : Unit == 1 ? TimeSpan.FromDays(size) : TimeSpan.FromDays(size * 365.25 / 12);
            }
        }

        private DateTime Start
        {
            get
            {
                DateTime current = Tray.CurrentDateTime;
                long half = Span.Ticks / 2;
                return current.Ticks - half < DateTime.MinValue.Ticks ? DateTime.MinValue : current.AddTicks(-half);
            }
        }

        private double ToX(DateTime time)
        {
            return (time - Start).Ticks * ActualWidth / Span.Ticks;
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Black, new Pen(Brushes.DimGray, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            if (Tray == null || ActualWidth <= 0)
                return;
            double dip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            DateTime start = Start, end = start + Span;

            // The scale: a tick and a label at each whole unit.
            DateTime tick = Unit == 0 ? new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0)
                          : Unit == 1 ? start.Date : new DateTime(start.Year, start.Month, 1);
            string format = Unit == 0 ? "HH:mm" : Unit == 1 ? "MM/dd" : "yyyy/MM";
            Pen tickPen = new Pen(Brushes.Gray, 1);
            for (; tick <= end; tick = Unit == 0 ? tick.AddHours(1) : Unit == 1 ? tick.AddDays(1) : tick.AddMonths(1))
            {
                double x = ToX(tick);
                dc.DrawLine(tickPen, new Point(x, 0), new Point(x, ActualHeight));
                dc.DrawText(Text(tick.ToString(format, CultureInfo.InvariantCulture), Brushes.LightGray, dip), new Point(x + 2, 0));
            }

            // The marks, one lane per RowOverride in use.
            List<int> rows = Rows();
            foreach (TimelineEvent te in Tray.Events)
            {
                if (te.EndDate < start || te.StartDate > end)
                    continue;
                Rect rect = Place(te, rows);
                Brush brush = Brushes.Gray;
                try { brush = (Brush)Colours.ConvertFromInvariantString(te.EventColor); } catch (Exception) { }
                dc.DrawRectangle(brush, null, rect);
            }

            double now = ToX(Tray.CurrentDateTime);
            dc.DrawLine(new Pen(Brushes.Red, 2), new Point(now, 0), new Point(now, ActualHeight));
            if (Unit == 0)
                dc.DrawText(Text(Tray.CurrentDateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), Brushes.Red, dip),
                            new Point(now + 3, ActualHeight - ScaleHeight));
        }

        private List<int> Rows()
        {
            return Tray.Events.Select(e => e.RowOverride).Distinct().OrderBy(r => r).ToList();
        }

        private Rect Place(TimelineEvent te, List<int> rows)
        {
            int lane = rows.IndexOf(te.RowOverride);
            double laneHeight = Math.Max(1, (ActualHeight - ScaleHeight) / Math.Max(1, rows.Count));
            double x = ToX(te.StartDate);
            double width = te.IsDuration ? ToX(te.EndDate) - x : 0;
            if (te.WidthOverride > 0)
                width = te.WidthOverride;
            if (width < 2)
            {
                x -= 1;
                width = 2;
            }
            double top = te.TopOverride > 0 ? te.TopOverride : ScaleHeight + lane * laneHeight + 1;
            double height = te.HeightOverride > 0 ? te.HeightOverride : Math.Max(1, laneHeight - 2);
            return new Rect(x, top, width, height);
        }

        private FormattedText Text(string text, Brush brush, double dip)
        {
            return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, brush, dip);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Tray == null || !CaptureMouse())
                return;
            m_Dragging = true;
            m_LastX = e.GetPosition(this).X;
            if (OnCanvasBeginDrag != null)
                OnCanvasBeginDrag(e.GetPosition(this));
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            if (m_Dragging && ActualWidth > 0)
            {
                // Dragging to the right goes back in time.
                long ticks = (long)((p.X - m_LastX) * Span.Ticks / ActualWidth);
                m_LastX = p.X;
                DateTime current = Tray.CurrentDateTime;
                if (current.Ticks - ticks >= DateTime.MinValue.Ticks && current.Ticks - ticks <= DateTime.MaxValue.Ticks)
                    Tray.CurrentDateTime = current.AddTicks(-ticks);
            }
            else if (Tray != null)
            {
                List<int> rows = Rows();
                TimelineEvent hit = Tray.Events.LastOrDefault(te => Place(te, rows).Contains(p));
                ToolTip = hit == null ? null : hit.Title + "\r\n" + hit.Description;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!m_Dragging)
                return;
            m_Dragging = false;
            ReleaseMouseCapture();
            if (OnCanvasEndDrag != null)
                OnCanvasEndDrag(e.GetPosition(this));
            e.Handled = true;
        }
    }
}
