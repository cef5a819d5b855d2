using System.Drawing;
using System.Windows.Forms;

namespace RallaFen
{
    /// <summary>
    /// A pane's panel with a selection frame: BorderWidth pixels wide (0 for none), drawn inside the panel's edge; the
    /// docked decoder moves in by as much, so the frame shows around the picture.
    /// </summary>
    public class CustomPanel : Panel
    {
        private int borderWidth;

        public int BorderWidth
        {
            get { return borderWidth; }
            set
            {
                borderWidth = value;
                Padding = new Padding(value);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderWidth > 0)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Yellow, borderWidth, ButtonBorderStyle.Solid, Color.Yellow, borderWidth, ButtonBorderStyle.Solid,
                    Color.Yellow, borderWidth, ButtonBorderStyle.Solid, Color.Yellow, borderWidth, ButtonBorderStyle.Solid);
        }
    }
}
