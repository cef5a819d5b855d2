/*
 * Draws a second filled bar over a standard WPF progress bar, with its own value range and brush.
 * Each of the four Sub dependency properties and every size change calls Update. Update turns
 * SubValue into a pixel width stored in m_SubPos and invalidates the control. OnRender then
 * redraws a rectangle of that width into a DrawingVisual added after the template's visuals, so
 * the overlay covers the normal bar from the left edge.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
namespace PlaybackSkin
{
    public class CQProgressBar : ProgressBar
    {
        private static readonly DependencyProperty SubValueProperty;
        private static readonly DependencyProperty SubMaximumProperty;
        private static readonly DependencyProperty SubMinimumProperty;
        private static readonly DependencyProperty SubForegroundProperty;

        /// <summary>
        /// Width in pixels of the overlay rectangle, written by Update and read by OnRender.
        /// </summary>
        private double m_SubPos;
        private readonly DrawingVisual m_SubVisual = new DrawingVisual();
        /// <summary>
        /// All four properties share SubPropertyChange, so changing the brush, the range or the
        /// value each recalculates and redraws the overlay.
        /// </summary>
        static CQProgressBar()
        {
            SubValueProperty = DependencyProperty.Register("SubValue",
                typeof(Double), typeof(CQProgressBar), new PropertyMetadata(
                    new PropertyChangedCallback(SubPropertyChange)));

            SubMaximumProperty = DependencyProperty.Register("SubMaximum",
                typeof(Double), typeof(CQProgressBar), new PropertyMetadata(
                    new PropertyChangedCallback(SubPropertyChange)));

            SubMinimumProperty = DependencyProperty.Register("SubMinimum",
                typeof(Double), typeof(CQProgressBar), new PropertyMetadata(
                    new PropertyChangedCallback(SubPropertyChange)));

            SubForegroundProperty = DependencyProperty.Register("SubForeground",
                typeof(Brush), typeof(CQProgressBar), new PropertyMetadata(
                    new PropertyChangedCallback(SubPropertyChange)));
        }
        private static void SubPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CQProgressBar ctrl = (CQProgressBar)obj;

            ctrl.Update();
            
        }
        public Double SubValue
        {
            get { return (Double)GetValue(SubValueProperty); }
            set { SetValue(SubValueProperty, value); }
        }
        public Double SubMaximum
        {
            get { return (Double)GetValue(SubMaximumProperty); }
            set { SetValue(SubMaximumProperty, value); }
        }
        public Double SubMinimum
        {
            get { return (Double)GetValue(SubMinimumProperty); }
            set { SetValue(SubMinimumProperty, value); }
        }
        public Brush SubForeground
        {
            get { return (Brush)GetValue(SubForegroundProperty); }
            set { SetValue(SubForegroundProperty, value); }
        }

        public CQProgressBar()
        {
            this.SubForeground = Brushes.Red;
            this.SubMaximum = 100;
            this.SubMinimum = 0;
            this.SubValue = 0;
            // Set after the property assignments above, whose Update calls have already run, so 50
            // stays until the first size change or Sub property change.
            m_SubPos = 50;

            SizeChanged += new SizeChangedEventHandler(CQProgressBar_SizeChanged);
            // Registers the overlay as a visual child; the two overrides below make WPF count it
            // and return it.
            AddVisualChild(m_SubVisual);
        }

        protected override int VisualChildrenCount
        {
            // One more than the template's children, to make room for the overlay visual.
            get { return base.VisualChildrenCount + 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            // Any index past the template children returns the overlay, so it is the last child
            // and draws on top.
            return index < base.VisualChildrenCount ? base.GetVisualChild(index) : m_SubVisual;
        }

        void CQProgressBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Update();
        }

        private void Update()
        {
            // Pixels per unit is width over the range, and SubMinimum maps to the left edge.
            // Example: width 200 and range 0 to 100 with SubValue 25 gives 50 pixels. A zero range
            // divides by zero and gives infinity or NaN.
            double m = SubMaximum - SubMinimum;
            double w = ActualWidth / m;

            m_SubPos = w * (SubValue - SubMinimum);

            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Drawn into a child visual placed after the template visuals.
            using (DrawingContext dc = m_SubVisual.RenderOpen())
            {
                // m_SubPos must not be negative here, since Rect rejects a negative width; a
                // SubValue below SubMinimum gives one.
                dc.DrawRectangle(SubForeground, null,
                    new Rect(0, 0, m_SubPos, ActualHeight));
            }
        }
    }
}
