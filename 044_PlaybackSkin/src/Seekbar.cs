/*
 * Implements a seek bar control whose template supplies a track, a thumb and a progress fill, plus
 * an optional tip button that floats beside the thumb as an adorner. Minimum, Maximum, Value and
 * Orientation are dependency properties. A change to Value or to the control's size moves the
 * thumb through a TranslateTransform and resizes the fill, and a change to either bound rescales
 * Value. A press on the track or thumb raises OnDragBegin and captures the mouse; each pointer
 * position then becomes a clamped Value through Caulate, and the release raises OnDragEnd. Until
 * OnApplyTemplate finds the template parts, thumb and orientation updates do nothing and no mouse
 * input is handled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Input;

namespace PlaybackSkin
{
    /// <summary>
    /// Value itself is never coerced into the range. Only Caulate clamps what the pointer produces,
    /// and UpdateThumb clamps where the thumb is drawn, so code can still assign Value outside
    /// Minimum..Maximum.
    /// </summary>
    public class SeekBar1 : Control
    {
        #region 附属属性
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty OrientationProperty;
        public static readonly RoutedEvent OnDragBeginEvent;
        public static readonly RoutedEvent OnDragEndEvent;
        public static readonly DependencyProperty IsShowThumbTipProperty;
        #endregion
        #region 控件
        FrameworkElement m_Border_SeekThumb;//滑块
        FrameworkElement m_Border_SeekBar;//Seekbar容器
        FrameworkElement m_Border_Progress1;// 进度
        FrameworkElement m_Border_Progress2;// 进度背景
        TooltipAdorner myAdorner;
        #endregion 
        #region 静态构造函数
        static SeekBar1()
        {
            // Points the default style lookup at this type, so the theme style keyed on SeekBar1
            // supplies the template that OnApplyTemplate searches for its PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SeekBar1), new FrameworkPropertyMetadata(typeof(SeekBar1)));
            OnDragBeginEvent = EventManager.RegisterRoutedEvent("OnDragBegin", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeekBar1));
            OnDragEndEvent = EventManager.RegisterRoutedEvent("OnDragEnd", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SeekBar1));
            MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(SeekBar1), new PropertyMetadata(100.0, MaximumPropertyChange));
            MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(SeekBar1), new PropertyMetadata(0.0, MinimumPropertyChange));
            // BindsTwoWayByDefault means a binding on Value pushes drag results back to its source
            // even without Mode=TwoWay.
            FrameworkPropertyMetadata _ValuePropertyMetadata = new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ValuePropertyChange);
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(SeekBar1), _ValuePropertyMetadata);
            OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SeekBar1), new PropertyMetadata(Orientation.Horizontal, OrientationPropertyChange));
            IsShowThumbTipProperty = DependencyProperty.Register("IsShowThumbTip", typeof(bool), typeof(SeekBar1), new PropertyMetadata(false, ShowThumbTipPropertyChange));
        }

        [global::System.ComponentModel.Category("SeekBar1")]
        public bool IsShowThumbTip
        {
            get
            {
                return (bool)GetValue(IsShowThumbTipProperty);
            }
            set
            {
                SetValue(IsShowThumbTipProperty, value);
            }
        }
        private static void ShowThumbTipPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 seekbar = obj as SeekBar1;
            if (seekbar != null)
            {
                seekbar.UpdateIsShowThumbTip();
            }
        }

        [global::System.ComponentModel.Category("SeekBar1")]
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {

                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// WPF calls this only when the stored value really changes, so the thumb is redrawn once
        /// per distinct Value.
        /// </summary>
        private static void ValuePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 seekbar = obj as SeekBar1;
            if (seekbar != null)
            {
                seekbar.UpdateThumb();
            }
        }

        [global::System.ComponentModel.Category("SeekBar1")]
        public double Maximum
        {

            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {

                SetValue(MaximumProperty, value);
            }
        }
        private static void MaximumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 seekbar = obj as SeekBar1;
            if (seekbar != null)
            {
                // Rescales Value so it keeps the same fraction of the range when Maximum moves.
                // Example: Minimum 0, Maximum 100 changed to 200, Value 50 becomes 100. An empty
                // old range has no fraction to keep, so Value stays.
                double NewInterval = (double)args.NewValue - seekbar.Minimum;
                double OldInterval = (double)args.OldValue - seekbar.Minimum;
                double value = seekbar.Value - seekbar.Minimum;
                if (OldInterval != 0)
                {
                    value /= OldInterval;
                    value *= NewInterval;
                }
                // Assigning Value here fires ValuePropertyChange, which redraws the thumb for the
                // rescaled value.
                seekbar.Value = value + seekbar.Minimum;
            }
        }

        [global::System.ComponentModel.Category("SeekBar1")]
        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
            }
        }
        /// <summary>
        /// Works like the Maximum handler, but it reads the old and new bounds from args, because
        /// seekbar.Minimum already holds the new value when this runs.
        /// </summary>
        private static void MinimumPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 seekbar = obj as SeekBar1;
            if (seekbar != null)
            {
                double NewInterval = seekbar.Maximum - (double)args.NewValue;
                double OldInterval = seekbar.Maximum - (double)args.OldValue;
                // Example: Maximum 100, Minimum changed from 0 to 50, Value 50. OldInterval is 100
                // and NewInterval is 50, so 50 becomes 0.5 of the range, then 25, and Value ends
                // at 75.
                double value = seekbar.Value - (double)args.OldValue;
                if (OldInterval != 0)
                {
                    value /= OldInterval;
                    value *= NewInterval;
                }
                seekbar.Value = value + (double)args.NewValue;

            }
        }


        [global::System.ComponentModel.Category("SeekBar1")]
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }
        private static void OrientationPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SeekBar1 seekbar = obj as SeekBar1;
            if (seekbar != null)
            {
                // Only the alignment and the current offset move to the new axis here. The fill
                // size is recomputed by the next UpdateThumb, on the next Value or size change.
                seekbar.UpdateOrientation();
            }
        }

        [global::System.ComponentModel.Category("SeekBar1")]
        public event RoutedEventHandler OnDragBegin
        {
            add { this.AddHandler(OnDragBeginEvent, value); }
            remove { this.RemoveHandler(OnDragBeginEvent, value); }
        }


        [global::System.ComponentModel.Category("SeekBar1")]
        public event RoutedEventHandler OnDragEnd
        {
            add { this.AddHandler(OnDragEndEvent, value); }
            remove { this.RemoveHandler(OnDragEndEvent, value); }
        }
        #endregion 
        #region 构造函数
        public SeekBar1() { }
        #endregion 
        #region 重写 OnApplyTemplate

        /// <summary>
        /// Looks up the template parts, applies the current tip and orientation settings to them,
        /// and hooks mouse handling on both the thumb and the track.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The thumb offset depends on the track's ActualWidth or ActualHeight, so each resize
            // has to place it again for the same Value.
            this.SizeChanged += new SizeChangedEventHandler(SeekBar1_SizeChanged);
            try
            {
                // The template must name its elements exactly as these strings; a missing or
                // wrongly typed part is left null.
                m_Border_Progress1 = this.GetTemplateChild("PART_Border_Prgoress1") as FrameworkElement;
                m_Border_Progress2 = this.GetTemplateChild("PART_Border_Prgoress2") as FrameworkElement;
                m_Border_SeekThumb = this.GetTemplateChild("PART_Border_SeekThumb") as FrameworkElement;
                m_Border_SeekBar = this.GetTemplateChild("PART_Border_SeekBar") as FrameworkElement;
                // Property callbacks that ran before the template existed found null parts and did
                // nothing, so both settings are applied again here.
                UpdateIsShowThumbTip();
                UpdateOrientation();
                // If the thumb or track part is missing, this dereference throws. The message goes
                // to Trace and none of the handlers below are attached.
                m_Border_SeekThumb.MouseLeftButtonDown += new MouseButtonEventHandler(m_Border_SeekThumb_MouseLeftButtonDown);
                m_Border_SeekThumb.MouseLeftButtonUp += new MouseButtonEventHandler(m_Border_SeekThumb_MouseLeftButtonUp);
                m_Border_SeekThumb.MouseMove += new MouseEventHandler(m_Border_SeekThumb_MouseMove);
                m_Border_SeekBar.MouseLeftButtonDown += new MouseButtonEventHandler(m_Border_SeekBar_MouseLeftButtonDown);
                m_Border_SeekBar.MouseMove += new MouseEventHandler(m_Border_SeekBar_MouseMove);
                m_Border_SeekBar.MouseLeftButtonUp += new MouseButtonEventHandler(m_Border_SeekBar_MouseLeftButtonUp);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Resizes change the pixels per unit of Value, so the thumb is placed again.
        /// </summary>
        void SeekBar1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumb();
        }
        /// <summary>
        /// Adds a collapsed tip adorner over the thumb when enabled. When disabled, removes every
        /// adorner on the thumb, not only this one. Each enable call adds another adorner. A thumb
        /// with no adorner layer above it shows no tip.
        /// </summary>
        private void UpdateIsShowThumbTip()
        {
            if (m_Border_SeekThumb != null)
            {
                if (IsShowThumbTip)
                {
                    // The adorner layer is looked up from the thumb's visual tree.
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(m_Border_SeekThumb);
                    // The child is a Button, and UpdateThumbTip relies on that type when it sets
                    // the tip content.
                    myAdorner = new TooltipAdorner(m_Border_SeekThumb, new Button());
                    // Starts collapsed so no tip shows until a press on the thumb or track makes
                    // it visible.
                    myAdorner.Visibility = Visibility.Collapsed;

                    if (layer != null)
                        layer.Add(myAdorner);
                }
                else
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(m_Border_SeekThumb);
                    // GetAdorners is asked only when a layer exists, and it can still return null
                    // when the thumb has no adorners.
                    Adorner[] adorns = layer == null ? null : layer.GetAdorners(m_Border_SeekThumb);
                    if (adorns != null)
                    {
                        foreach (Adorner ador in adorns)
                        {
                            layer.Remove(ador);
                        }
                    }
                    myAdorner = null;
                }
            }
        }
        /// <summary>
        /// Switches the thumb between sliding along the left edge and sliding down from the top.
        /// The thumb stretches across the other axis, so it fills the bar's thickness.
        /// </summary>
        void UpdateOrientation()
        {

            if (m_Border_SeekBar != null && m_Border_SeekThumb != null)
            {

                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        m_Border_SeekThumb.HorizontalAlignment = HorizontalAlignment.Left;
                        m_Border_SeekThumb.VerticalAlignment = VerticalAlignment.Stretch;
                        TranslateTransform transform2 = m_Border_SeekThumb.RenderTransform as TranslateTransform;
                        if (transform2 != null)
                        {
                            // Moves the offset of the old axis onto the new one, so the thumb
                            // keeps its distance along the bar and stops drifting sideways.
                            transform2.X = transform2.Y;
                            transform2.Y = 0;
                        }

                        break;
                    case Orientation.Vertical:
                        m_Border_SeekThumb.HorizontalAlignment = HorizontalAlignment.Stretch;
                        m_Border_SeekThumb.VerticalAlignment = VerticalAlignment.Top;
                        TranslateTransform transform = m_Border_SeekThumb.RenderTransform as TranslateTransform;
                        if (transform != null)
                        {
                            transform.Y = transform.X;
                            transform.X = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Maps Value onto the track. The thumb's centre sits at the proportional point, the thumb
        /// is clamped inside the track at both ends, and Progress1 is sized to reach the thumb's
        /// centre.
        /// </summary>
        void UpdateThumb()
        {
            if (m_Border_SeekBar != null && m_Border_SeekThumb != null)
            {
                TranslateTransform Transform = m_Border_SeekThumb.RenderTransform as TranslateTransform;
                if (Transform == null)
                {
                    // A template without a TranslateTransform on the thumb gets one here, which
                    // UpdateOrientation and the adorner then reuse.
                    m_Border_SeekThumb.RenderTransform = Transform = new TranslateTransform();
                }
                switch (Orientation)
                {
                    case Orientation.Horizontal:
                        {
                            // Example: track 200 wide, range 0..100, thumb 20 wide, Value 50. The
                            // proportion is 2, so 100 minus 10 gives X 90 and a fill of 100. Value
                            // 0 gives -10, which is clamped to X 0 with a fill of 10. Value 100
                            // gives 190, and since 20+190 exceeds 200, X becomes 180 with a fill
                            // of 190.
                            double proportion = m_Border_SeekBar.ActualWidth / (Maximum - Minimum);
                            double width = proportion * (Value - Minimum);
                            width = width - m_Border_SeekThumb.ActualWidth / 2.0;  //调整不是填充
                            // Keeps the thumb from leaving the start of the track; the fill still
                            // reaches the thumb's centre.
                            if (width < 0)
                            {
                                m_Border_Progress1.Width = m_Border_SeekThumb.ActualWidth / 2.0;
                                Transform.X = 0;
                            }
                            else if (m_Border_SeekThumb.ActualWidth + width > m_Border_SeekBar.ActualWidth)
                            {

                                m_Border_Progress1.Width = m_Border_SeekBar.ActualWidth - m_Border_SeekThumb.ActualWidth / 2.0;
                                Transform.X = m_Border_SeekBar.ActualWidth - m_Border_SeekThumb.ActualWidth;
                            }
                            else
                            {
                                m_Border_Progress1.Width = width + m_Border_SeekThumb.ActualWidth / 2.0;
                                Transform.X = width;
                            }
                        }
                        break;
                    case Orientation.Vertical:
                        {
                            // Mirrors the horizontal case, measuring heights from the top of the
                            // track.
                            double proportion = m_Border_SeekBar.ActualHeight / (Maximum - Minimum);
                            double Height = proportion * (Value - Minimum);
                            Height = Height - m_Border_SeekThumb.ActualHeight / 2.0;//调整不是填充
                            if (Height < 0)
                            {
                                m_Border_Progress1.Height = m_Border_SeekThumb.ActualHeight / 2.0;
                                Transform.Y = 0;
                            }
                            else if (m_Border_SeekThumb.ActualHeight + Height > m_Border_SeekBar.ActualHeight)
                            {

                                m_Border_Progress1.Height = m_Border_SeekBar.ActualHeight - m_Border_SeekThumb.ActualHeight / 2.0;
                                Transform.Y = m_Border_SeekBar.ActualHeight - m_Border_SeekThumb.ActualHeight;
                            }
                            else
                            {
                                m_Border_Progress1.Height = Height + m_Border_SeekThumb.ActualHeight / 2.0;
                                Transform.Y = Height;
                            }

                        }
                        break;
                }
                if (myAdorner != null)
                {
                    // The adorner reads this during its arrange pass to put the tip below the
                    // thumb when horizontal and beside it when vertical.
                    myAdorner.Orientation = Orientation;
                }
            }
        }
        /// <summary>
        /// Turns a point in track coordinates into a Value by linear scaling, clamped to the range.
        /// Being protected and virtual, it lets a derived control change the mapping.
        /// </summary>
        protected virtual void Caulate(Point data)
        {
            double scale;
            switch (Orientation)
            {
                case Orientation.Horizontal:
                    // Example: track 200 wide, range 0..100, so the scale is 0.5 and a pointer at
                    // X 50 gives Value 25. Under capture the pointer can be at X -10, giving -5,
                    // and that is clamped to Minimum.
                    scale = (Maximum - Minimum) / m_Border_SeekBar.ActualWidth;
                    double x = data.X * scale + Minimum;
                    if (x <= Minimum)
                    {
                        Value = Minimum;
                    }
                    else if (x >= Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = x;
                    }
                    break;
                case Orientation.Vertical:
                    scale = (Maximum - Minimum) / m_Border_SeekBar.ActualHeight;
                    double y = data.Y * scale + Minimum;
                    if (y <= Minimum)
                    {
                        Value = Minimum;
                    }
                    else if (y >= Maximum)
                    {
                        Value = Maximum;
                    }
                    else
                    {
                        Value = y;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// A press anywhere on the track jumps Value to that point and starts a drag.
        /// </summary>
        void m_Border_SeekBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Visible;
            }
            // OnDragBegin is raised before the first Value change, so its handlers see the drag
            // start before the position moves.
            this.RaiseEvent(new RoutedEventArgs(OnDragBeginEvent, this));
            Caulate(e.GetPosition(this.m_Border_SeekBar));
            // Capture keeps MouseMove events coming while the pointer leaves the track, and
            // Caulate clamps those positions to the ends.
            m_Border_SeekBar.CaptureMouse();
            // Marking the press handled stops it from bubbling further as a plain mouse press.
            e.Handled = true;
        }
        void m_Border_SeekBar_MouseMove(object sender, MouseEventArgs e)
        {
            // Plain hovering is ignored; only moves with the left button down update Value.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Caulate(e.GetPosition(this.m_Border_SeekBar));
            }
        }

        /// <summary>
        /// Hides the tip, ends the capture started on press, and then reports the end of the drag.
        /// </summary>
        void m_Border_SeekBar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                // Hidden keeps the tip's layout space, unlike the Collapsed state it was created
                // with.
                myAdorner.Visibility = Visibility.Hidden;
            }
            m_Border_SeekBar.ReleaseMouseCapture();
            this.RaiseEvent(new RoutedEventArgs(OnDragEndEvent, this));

        }
        /// <summary>
        /// Positions are taken relative to the track, not the thumb, so dragging the thumb uses the
        /// same mapping as clicking the track.
        /// </summary>
        void m_Border_SeekThumb_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Caulate(e.GetPosition(this.m_Border_SeekBar));
            }
        }
        /// <summary>
        /// Sets what the tip button shows. It does nothing when the tip is off, because myAdorner
        /// is then null.
        /// </summary>
        protected void UpdateThumbTip(object data)
        {
            if (this.myAdorner != null)
            {
                Button button = myAdorner.Child as Button;
                button.Content = data;

            }
        }
        /// <summary>
        /// Mirrors the track's release handler for a drag that started on the thumb.
        /// </summary>
        void m_Border_SeekThumb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Hidden;
            }
            m_Border_SeekThumb.ReleaseMouseCapture();
            this.RaiseEvent(new RoutedEventArgs(OnDragEndEvent, this));
        }
        /// <summary>
        /// Mirrors the track's press handler. The capture is taken by the thumb, so the thumb's own
        /// move and release handlers serve this drag.
        /// </summary>
        void m_Border_SeekThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (myAdorner != null)
            {
                myAdorner.Visibility = Visibility.Visible;
            }
            this.RaiseEvent(new RoutedEventArgs(OnDragBeginEvent, this));
            Caulate(e.GetPosition(this.m_Border_SeekBar));
            m_Border_SeekThumb.CaptureMouse();
            e.Handled = true;
        }
        #endregion 
    }
    #region 滑块tip控件
    /// <summary>
    /// Adorner that hosts one child element next to the adorned thumb. It sizes itself to the thumb
    /// and shifts the child so it stays within its visual parent.
    /// </summary>
    class TooltipAdorner : Adorner
    {

        public FrameworkElement m_Child;
        public Orientation Orientation { get; set; }
        public TooltipAdorner(UIElement element, FrameworkElement child)
            : base(element)
        {
            this.m_Child = child;
            this.AddLogicalChild(child);
            this.AddVisualChild(child);
            Orientation = Orientation.Horizontal;
        }
        /// <summary>
        /// Horizontally, the child is centred below the thumb and then shifted to stay inside the
        /// parent. Example: thumb 20, child 60, so the offset is 20. At X 5 the offset shrinks to
        /// 5, aligning the child with the track start. At X 170 in a parent 200 wide, 210
        /// overshoots by 10, so the offset becomes 30.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            DependencyObject rootGrid = VisualTreeHelper.GetParent(this);
            if (rootGrid != null)
            {
                FrameworkElement rootGrid2 = rootGrid as FrameworkElement;
                // The adorned element's translation tells how far along the track the thumb is.
                // Without a TranslateTransform the child is not arranged at all.
                TranslateTransform tf = AdornedElement.RenderTransform as TranslateTransform;

                if (tf != null)
                {

                    switch (Orientation)
                    {
                        case Orientation.Horizontal:
                            double ChildNeedAdjustHOffset = m_Child.ActualWidth - this.ActualWidth;
                            ChildNeedAdjustHOffset /= 2.0;
                            if (tf.X <= ChildNeedAdjustHOffset)//没足够容量调整
                            {
                                // This leaves the offset equal to tf.X, so the child's left edge
                                // lines up with the thumb's untranslated origin.
                                ChildNeedAdjustHOffset -= (ChildNeedAdjustHOffset - tf.X);
                            }
                            else if (tf.X + this.ActualWidth + ChildNeedAdjustHOffset >= rootGrid2.ActualWidth)
                            {

                                // The centred child's right edge is at tf.X + ActualWidth +
                                // offset. The overshoot past the parent width is added to the
                                // offset, shifting the child left by that amount.
                                double overOffset = (tf.X + this.ActualWidth + ChildNeedAdjustHOffset) - rootGrid2.ActualWidth;
                                Trace.WriteLine(tf.X + this.ActualWidth + ChildNeedAdjustHOffset);
                                ChildNeedAdjustHOffset = ChildNeedAdjustHOffset + overOffset;
                            }
                            // A y of ActualHeight puts the child just below the thumb, because the
                            // adorner is sized to the thumb.
                            m_Child.Arrange(new Rect(-ChildNeedAdjustHOffset, this.ActualHeight, m_Child.ActualWidth, m_Child.ActualHeight));
                            break;
                        case Orientation.Vertical:
                            // Same clamping on the vertical axis, with the child placed to the
                            // right of the thumb.
                            double ChildNeedAdjustVOffset = m_Child.ActualHeight - this.ActualHeight;
                            ChildNeedAdjustVOffset /= 2.0;
                            if (tf.Y <= ChildNeedAdjustVOffset)
                            {
                                ChildNeedAdjustVOffset -= (ChildNeedAdjustVOffset - tf.Y);
                            }
                            else if (tf.Y + this.ActualHeight + ChildNeedAdjustVOffset >= rootGrid2.ActualHeight)
                            {
                                double overOffset = (tf.Y + this.ActualHeight + ChildNeedAdjustVOffset) - rootGrid2.ActualHeight;
                                ChildNeedAdjustVOffset = ChildNeedAdjustVOffset + overOffset;
                            }
                            m_Child.Arrange(new Rect(this.ActualWidth, -ChildNeedAdjustVOffset, m_Child.ActualWidth, m_Child.ActualHeight));
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // With no visual parent there is nothing to clamp against, so the child is only
                // centred below the thumb.
                double ChildNeedAdjustHOffset = m_Child.ActualWidth - this.ActualWidth;
                ChildNeedAdjustHOffset /= 2.0;
                m_Child.Arrange(new Rect(-ChildNeedAdjustHOffset, this.ActualHeight, m_Child.ActualWidth, m_Child.ActualHeight));
            }
            return finalSize;
        }

        /// <summary>
        /// The child is measured so it has a size to arrange, but the adorner reports the thumb's
        /// render size. That makes its ActualWidth and ActualHeight match the thumb in
        /// ArrangeOverride.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            m_Child.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Always returns the single child for any index, matching the count of one above.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return m_Child;
        }

        /// <summary>
        /// Together with AddLogicalChild in the constructor, this exposes the child in the logical
        /// tree as well as the visual one.
        /// </summary>
        protected override global::System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                System.Collections.ArrayList children = new System.Collections.ArrayList();
                children.Add(m_Child);
                return children.GetEnumerator();
            }
        }

        /// <summary>
        /// UpdateThumbTip casts this to Button, which holds as long as UpdateIsShowThumbTip is what
        /// creates the adorner.
        /// </summary>
        public UIElement Child
        {
            get
            {
                return m_Child;
            }

        }
    }
    #endregion
}
