/*
 * Implements a templated WPF slider whose thumb, value label, track, tick bar and end labels are
 * named template parts fetched in OnApplyTemplate. A press on the root grid or thumb records the
 * starting value, captures the mouse on the thumb and starts a drag. Each mouse move then shifts
 * the thumb's left margin, and Calc turns that pixel offset into Value. Value is clamped by
 * ValueCoerce, and once the control is loaded UpdateValue maps it back to thumb and label
 * positions. ArrangeOverride insets the track around the end labels, and releasing the thumb
 * raises OnValueChanged with the start and final values.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.ComponentModel;

namespace SolteNix.UI
{
    public class QSlider : Control
    {
        #region 全局变量-------------------------------------------
        /// <summary>
        /// Defaults are Minimum 0, Maximum 255, Value 0 and TickFrequency 0; each change callback
        /// acts only once the control is loaded.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty TickFrequencyProperty;

        //Template控件对象
        private FrameworkElement m_TextBlock_Left;
        /// <summary>
        /// Set in OnApplyTemplate; the update and layout methods use these without null checks, so
        /// the template must supply every named part.
        /// </summary>
        private FrameworkElement m_TextBlock_Right;
        private FrameworkElement m_Polygon_Thumb;
        private Grid m_Grid_Root;
        private FrameworkElement m_Border_Thumb_Value;
        private FrameworkElement m_Rectangle_Track;
        private TickBar m_TickBar_Top;
        //事件对象
        public static readonly RoutedEvent ValueChangedEvent;
        //控制参数
        private bool m_IsDrag;//滑块拖到状态
        /// <summary>
        /// Distance from the pointer to the thumb's left edge at press time, subtracted on each
        /// move so the thumb keeps its grip point instead of snapping its left edge to the pointer.
        /// </summary>
        private double m_Offset;
        /// <summary>
        /// Reported as the old value of OnValueChanged when the thumb is released.
        /// </summary>
        private double m_OldValue;//开始拖拽时的值
        #endregion 全局变量-----------------------------------------

        #region 静态方法
        static QSlider()
        {
            // Bubbling event whose args carry old and new double values; it is raised only from
            // the thumb's mouse-up handler.
            ValueChangedEvent = EventManager.RegisterRoutedEvent("OnValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(QSlider));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(QSlider), new FrameworkPropertyMetadata(typeof(QSlider)));
            MaximumProperty = DependencyProperty.Register("Maximum"
                                                           , typeof(double)
                                                           , typeof(QSlider)
                                                           , new PropertyMetadata(255d, new PropertyChangedCallback(MaximumPropertyChange)));
            MinimumProperty = DependencyProperty.Register("Minimum"
                                                           , typeof(double)
                                                           , typeof(QSlider)
                                                           , new PropertyMetadata(0d, new PropertyChangedCallback(MinimumPropertyChange)));

            // The coerce callback clamps every set into Minimum..Maximum before the change
            // callback runs.
            ValueProperty = DependencyProperty.Register("Value"
                                                           , typeof(double)
                                                           , typeof(QSlider)
                                                           , new PropertyMetadata(0d, new PropertyChangedCallback(ValuePropertyChange)
                                                           , new CoerceValueCallback(ValueCoerce)));
            TickFrequencyProperty = DependencyProperty.Register("TickFrequency"
                                                           , typeof(double)
                                                           , typeof(QSlider)
                                                           , new PropertyMetadata(0d, new PropertyChangedCallback(TickFrequencyPropertyChange)));

        }

        //---------------------OnValueChanged----------------------------------------------------
        [Category("QSlider")]
        public event RoutedEventHandler OnValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }


        #region Maximum Property
        [Category("QSlider")]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void MaximumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QSlider slider = obj as QSlider;
            // The IsLoaded guard keeps callbacks away from template parts too early; values set
            // before loading are applied later by OnApplyTemplate and ArrangeOverride.
            if (slider != null && slider.IsLoaded)
            {
                slider.UpdateMaximum();
            }
        }
        #endregion

        #region Minimum Property
        [Category("QSlider")]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void MinimumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QSlider slider = obj as QSlider;
            if (slider != null && slider.IsLoaded)
            {
                slider.UpdateMinimum();
            }
        }

        #endregion

        #region Value Property
        [Category("QSlider")]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValuePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QSlider slider = obj as QSlider;
            if (slider != null && slider.IsLoaded)
            {
                slider.UpdateValue();
            }
            
        }

        /// <summary>
        /// Clamps against the limits current when Value is set, e.g. with Maximum 255 a value of
        /// 300 becomes 255; with no QSlider the value passes through unchanged.
        /// </summary>
        private static object ValueCoerce(DependencyObject obj, object value)
        {
            QSlider slider = obj as QSlider;
            double m_Value = (double)value;

            if (slider != null)
            {
                if (m_Value > slider.Maximum)
                {
                    m_Value = slider.Maximum;
                }
                else if (m_Value < slider.Minimum)
                {
                    m_Value = slider.Minimum;
                }
            }
            return m_Value;
        }
        #endregion

        #region TickFrequency Property
        [Category("QSlider")]
        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        private static void TickFrequencyPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            QSlider slider = obj as QSlider;
            if (slider != null && slider.IsLoaded)
            {
                slider.UpdateTickFrequency();
            }
        }

        #endregion
        #endregion---------------------------------------------------



        #region 私有方法
        private void UpdateMaximum()
        {
            
        }

        private void UpdateMinimum()
        {
            
        }

        /// <summary>
        /// Maps Value linearly onto the track width, e.g. Minimum 0, Maximum 255, Value 51 and
        /// track width 200 give a thumb left margin of 51 * 200 / 255 = 40.
        /// </summary>
        private void UpdateValue()
        {
            if (this.Value >= this.Minimum && this.Value <= this.Maximum )
            {
                double m_Rate = Maximum - Minimum;
                m_Rate = (this.Value - Minimum) * m_Rectangle_Track.ActualWidth / m_Rate;

                m_Polygon_Thumb.Margin = new Thickness(m_Rate, 0, 0, 0);

                // The label shows the value truncated to an integer, so 51.9 displays as 51.
                m_Border_Thumb_Value.DataContext = (int)this.Value;

                double m_HalfPolygonThumbWidth = m_Polygon_Thumb.ActualWidth / 2;
                double m_PolygonThumbLeft = m_Polygon_Thumb.Margin.Left;

                // Centers the label on the thumb: with thumb width 10, label width 30 and thumb
                // left 40, the label left is 40 - 15 + 5 = 30 and its right edge 60.
                double m_Border_Thumb_Value_Left = m_PolygonThumbLeft - m_Border_Thumb_Value.ActualWidth / 2 + m_HalfPolygonThumbWidth;
                double m_Border_Thumb_Value_Right = m_Border_Thumb_Value_Left + m_Border_Thumb_Value.ActualWidth;
                double m_Border_Thumb_Value_Right_Margin = 0;
                // When the label's right edge passes the root grid's width, a negative right
                // margin equal to the overflow is used, e.g. root width 50 and right edge 60 give
                // -10.
                if (m_Border_Thumb_Value_Right > m_Grid_Root.ActualWidth)
                {
                    m_Border_Thumb_Value_Right_Margin = m_Grid_Root.ActualWidth - m_Border_Thumb_Value_Right;
                }

                m_Border_Thumb_Value.Margin = new Thickness(m_PolygonThumbLeft - m_Border_Thumb_Value.ActualWidth / 2 + m_HalfPolygonThumbWidth, 0, m_Border_Thumb_Value_Right_Margin, 0);
            }
        }

        /// <summary>
        /// Copies range and step to the tick bar; runs after the template is applied and whenever
        /// TickFrequency changes while loaded.
        /// </summary>
        private void UpdateTickFrequency()
        {
            m_TickBar_Top.Minimum = this.Minimum;
            m_TickBar_Top.Maximum = this.Maximum;
            m_TickBar_Top.TickFrequency = this.TickFrequency;
        }
        #endregion

        #region Override方法
        //------------------Override---------------
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up by name and cast with as; the handlers wired here drive
            // dragging.
            m_Grid_Root = this.GetTemplateChild("Grid_Root") as Grid;
            m_Grid_Root.MouseLeftButtonDown += new MouseButtonEventHandler(m_Grid_Root_MouseLeftButtonDown);
            m_Grid_Root.MouseMove += new MouseEventHandler(m_Grid_Root_MouseMove);

            m_TextBlock_Left = this.GetTemplateChild("TextBlock_Left") as FrameworkElement;
            m_TextBlock_Right = this.GetTemplateChild("TextBlock_Right") as FrameworkElement;

            m_Polygon_Thumb = this.GetTemplateChild("Polygon_Thumb") as FrameworkElement;
            m_Polygon_Thumb.MouseLeftButtonDown += new MouseButtonEventHandler(m_Polygon_Thumb_MouseLeftButtonDown);
            m_Polygon_Thumb.MouseLeftButtonUp += new MouseButtonEventHandler(m_Polygon_Thumb_MouseLeftButtonUp);

            m_Border_Thumb_Value = this.GetTemplateChild("Border_Thumb_Value") as FrameworkElement;

            m_Rectangle_Track = this.GetTemplateChild("Rectangle_Track") as FrameworkElement;

            m_TickBar_Top = this.GetTemplateChild("TickBar_Top") as TickBar;

            this.UpdateTickFrequency();
        }

        void m_Grid_Root_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves only while a press on the grid or thumb has set the drag flag.
            if (m_IsDrag == true)
            {
                double m_HalfPolygonThumbWidth = m_Polygon_Thumb.ActualWidth / 2;

                Point m_Point = e.GetPosition(m_Grid_Root);
                // Pointer X minus the grip offset gives the new left margin, clamped below at 0
                // and above at the control width less the track's right margin and half the thumb,
                // e.g. width 220, margin 10, thumb 10 give 205.
                double m_Rate = m_Point.X - m_Offset;

                if (m_Rate < 0)
                {
                    m_Rate = 0;
                }
                double m_RootGirdMaxWidth = this.ActualWidth - m_Rectangle_Track.Margin.Right - m_Polygon_Thumb.ActualWidth / 2;
                if (m_Rate > m_RootGirdMaxWidth)
                {
                    m_Rate = m_RootGirdMaxWidth;
                }

                m_Polygon_Thumb.Margin = new Thickness(m_Rate, 0, 0, 0);
                // Calc derives Value from the new margin, and the Value callback then repositions
                // thumb and label through UpdateValue.
                this.Calc();
            }
        }

        void m_Polygon_Thumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raised before the drag state is cleared, with the value recorded at press as old and
            // the current Value as new, even when they are equal.
            RaiseEvent(new RoutedPropertyChangedEventArgs<double>(m_OldValue, this.Value, ValueChangedEvent));

            m_Polygon_Thumb.ReleaseMouseCapture();
            m_IsDrag = false;
        }

        void m_Polygon_Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captures the mouse on the thumb so its release still reaches this handler after the
            // pointer leaves it.
            m_OldValue = this.Value;

            Point m_Point = e.GetPosition(m_Grid_Root);
            m_Offset = m_Point.X - m_Polygon_Thumb.Margin.Left;

            m_IsDrag = true;
            m_Polygon_Thumb.CaptureMouse();
        }

        /// <summary>
        /// A press on the grid centers the thumb under the pointer and updates Value before
        /// starting the drag, e.g. pointer X 100 and thumb width 10 give a left margin of 95 and an
        /// offset of 5.
        /// </summary>
        void m_Grid_Root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_OldValue = this.Value;

            Point m_Point = e.GetPosition(m_Grid_Root);
            m_Polygon_Thumb.Margin = new Thickness(m_Point.X - m_Polygon_Thumb.ActualWidth / 2, 0, 0, 0);
            this.Calc();

            m_Offset = m_Point.X - m_Polygon_Thumb.Margin.Left;

            m_IsDrag = true;
            m_Polygon_Thumb.CaptureMouse();
        }

        /// <summary>
        /// Inverse of UpdateValue's mapping: Minimum plus left margin times (Maximum - Minimum) /
        /// track width, e.g. margin 40, range 0 to 255, track 200 give 51; out-of-range results are
        /// clamped by ValueCoerce.
        /// </summary>
        private void Calc()
        {
            double rate = this.Maximum - this.Minimum;
            rate /= m_Rectangle_Track.ActualWidth;
            rate *= m_Polygon_Thumb.Margin.Left;
            this.Value = rate + this.Minimum;
        }

        #region 对Template控件进行布局
        //对Template控件进行布局
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // After the base arrange provides actual widths, each side is inset by half the wider
            // of its end label and the thumb.
            Size result = base.ArrangeOverride(arrangeBounds);
            double testtesttest111 = m_TextBlock_Left.ActualWidth / 2;
            if (m_TextBlock_Left.ActualWidth < m_Polygon_Thumb.ActualWidth)
            {
                testtesttest111 = m_Polygon_Thumb.ActualWidth / 2;
                // E.g. label width 6 and thumb width 10 give testtesttest111 = 5 and a label left
                // margin of 5 - 3 = 2; a label of width 20 keeps testtesttest111 = 10 and its
                // margin.
                m_TextBlock_Left.Margin = new Thickness(m_Polygon_Thumb.ActualWidth / 2 - m_TextBlock_Left.ActualWidth / 2, 0, 0, 0);
            }

            double testtesttest222 = m_TextBlock_Right.ActualWidth / 2;
            if (m_TextBlock_Right.ActualWidth < m_Polygon_Thumb.ActualWidth)
            {
                testtesttest222 = m_Polygon_Thumb.ActualWidth / 2;
                // Mirrors the left side with a right margin of half the thumb minus half the
                // label.
                m_TextBlock_Right.Margin = new Thickness(0, 0, -m_TextBlock_Right.ActualWidth / 2 + m_Polygon_Thumb.ActualWidth / 2, 0);
            }

            // Track and tick bar share the same insets, so ticks line up with the positions
            // UpdateValue computes from the track width.
            m_TickBar_Top.Margin = m_Rectangle_Track.Margin = new Thickness(testtesttest111, 0, testtesttest222, 0);

            // Repositions thumb and label on each arrange, since the track width they depend on
            // may have just changed.
            this.UpdateValue();

            return result;
        }
        #endregion
        #endregion

     }
}
