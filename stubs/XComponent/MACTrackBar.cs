// Stand-in (stubs/XComponent) for XComponent's MACTrackBar, the slider of the DPTZ zoom popup (001), which no package
// registry serves: a Control with the members its callers set, drawn as a track line with ticks, their values and a
// tracker, and moved by the mouse (click or drag), the wheel, the arrow keys and Page Up/Down (by LargeChange). A
// vertical slider has its Maximum at the top. ValueChanged tells each new Value.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XComponent.SliderBar
{
    public delegate void ValueChangedHandler(object sender, decimal value);

    public class MACTrackBar : Control
    {
        private int minimum = 0;
        private int maximum = 10;
        private int current = 0;

        public MACTrackBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public event ValueChangedHandler ValueChanged;

        public Color BorderColor { get; set; } = SystemColors.ActiveBorder;
        public int IndentHeight { get; set; } = 6;
        public int LargeChange { get; set; } = 2;
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
        public TickStyle TextTickStyle { get; set; } = TickStyle.None;
        public Color TickColor { get; set; } = Color.Gray;
        public int TickHeight { get; set; } = 4;
        public TickStyle TickStyle { get; set; } = TickStyle.None;
        public Color TrackerColor { get; set; } = Color.White;
        public Size TrackerSize { get; set; } = new Size(14, 14);
        public Color TrackLineColor { get; set; } = Color.Gray;
        public int TrackLineHeight { get; set; } = 1;

        public int Minimum
        {
            get { return minimum; }
            set { minimum = value; maximum = Math.Max(maximum, value); Value = current; Invalidate(); }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; minimum = Math.Min(minimum, value); Value = current; Invalidate(); }
        }

        /// <summary>
        /// Kept within Minimum and Maximum; a change is told through ValueChanged.
        /// </summary>
        public int Value
        {
            get { return current; }
            set
            {
                int next = Math.Max(minimum, Math.Min(maximum, value));
                if (next == current) return;
                current = next;
                Invalidate();
                if (ValueChanged != null) ValueChanged(this, next);
            }
        }

        private bool Vertical { get { return Orientation == Orientation.Vertical; } }

        private int Length { get { return (Vertical ? Height : Width) - 2 * Indent; } }

        private int Indent { get { return IndentHeight + (Vertical ? TrackerSize.Height : TrackerSize.Width) / 2; } }

        /// <summary>
        /// The distance of a value's place from the start of the track (the top of a vertical one).
        /// </summary>
        private int Offset(int value)
        {
            int span = maximum == minimum ? 0 : (value - minimum) * Length / (maximum - minimum);
            return Indent + (Vertical ? Length - span : span);
        }

        private int ValueAt(Point point)
        {
            if (Length <= 0) return current;
            int along = (Vertical ? Length - (point.Y - Indent) : point.X - Indent);
            return minimum + (int)Math.Round((double)along * (maximum - minimum) / Length);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int middle = (Vertical ? Width : Height) / 2;
            using (Brush line = new SolidBrush(TrackLineColor))
            using (Pen tick = new Pen(TickColor))
            using (Brush text = new SolidBrush(ForeColor))
            using (Brush tracker = new SolidBrush(TrackerColor))
            using (Pen border = new Pen(BorderColor))
            {
                Rectangle track = Vertical ? new Rectangle(middle - TrackLineHeight / 2, Indent, Math.Max(1, TrackLineHeight), Length)
                    : new Rectangle(Indent, middle - TrackLineHeight / 2, Length, Math.Max(1, TrackLineHeight));
                e.Graphics.FillRectangle(line, track);
                int near = middle - (Vertical ? TrackerSize.Width : TrackerSize.Height) / 2 - 2;
                for (int value = minimum; value <= maximum; value++)
                {
                    int at = Offset(value);
                    if (TickStyle == TickStyle.TopLeft || TickStyle == TickStyle.Both)
                        e.Graphics.DrawLine(tick, Place(at, near), Place(at, near - TickHeight));
                    if (TickStyle == TickStyle.BottomRight || TickStyle == TickStyle.Both)
                        e.Graphics.DrawLine(tick, Place(at, 2 * middle - near), Place(at, 2 * middle - near + TickHeight));
                    if (TextTickStyle == TickStyle.TopLeft || TextTickStyle == TickStyle.Both)
                        e.Graphics.DrawString(value.ToString(), Font, text, Place(at - Font.Height / 2, 0));
                }
                Point centre = Place(Offset(current), middle);
                Rectangle knob = new Rectangle(centre.X - TrackerSize.Width / 2, centre.Y - TrackerSize.Height / 2, TrackerSize.Width, TrackerSize.Height);
                e.Graphics.FillRectangle(tracker, knob);
                e.Graphics.DrawRectangle(border, knob);
            }
        }

        /// <summary>
        /// A point given along the track and across it.
        /// </summary>
        private Point Place(int along, int across)
        {
            return Vertical ? new Point(across, along) : new Point(along, across);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            Focus();
            Value = ValueAt(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left) Value = ValueAt(e.Location);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Value += Math.Sign(e.Delta);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Right) Value += 1;
            else if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Left) Value -= 1;
            else if (e.KeyCode == Keys.PageUp) Value += LargeChange;
            else if (e.KeyCode == Keys.PageDown) Value -= LargeChange;
        }
    }
}
