/*
 * Shows a horizontal timeline window that spans ShowDuration and is centred on CurrentDateTime. It
 * draws a bar of recorded and idle segments for the device picked by Index, a merged bar for all
 * devices in TotalDeviceData1, a tick grid, and an optional two-thumb selection range. Property
 * callbacks feed into UpdateShowDuration and UpdateCurrentDateTime, which set
 * CurrentDateTimeMin/Max to the centre plus or minus half the duration and then rebuild the bars,
 * the grid and the thumb positions. Pixels and time convert through ShowDuration divided by
 * ActualWidth, in milliseconds per pixel, or through its inverse kept in m_MinUnit. Template parts
 * exist only after OnApplyTemplate, and segment widths stay zero until a size or duration change
 * has set m_MinUnit. Dragging the body pans the window, and dragging a thumb past an edge also
 * pans while pinning that end of the selection to the edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MultiPlayBackCommon.Define;
using System.Diagnostics;
using System.Windows.Input;

namespace MultiPlayBackCommon.UI
{
    /// <summary>
    /// A templated control: its look comes from the default style keyed to this type, and it
    /// reaches its visual elements only through the PART_ names read in OnApplyTemplate.
    /// </summary>
    public class MilestoneBar : Control
    {
       
        /// <summary>
        /// The DateTime.Now default is evaluated once, when the property is registered, so every
        /// instance without a set value starts at that same moment. Each change rebuilds the view
        /// through UpdateCurrentDateTime.
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register("CurrentDateTime", typeof(DateTime), typeof(MilestoneBar), new PropertyMetadata(DateTime.Now, CurrentDateTimePropertyChange));

        /// <summary>
        /// The edges of the visible window. UpdateShowDuration and UpdateCurrentDateTime overwrite
        /// both from CurrentDateTime and ShowDuration, so a value set from outside lasts only until
        /// the next update.
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeMaxProperty = DependencyProperty.Register("CurrentDateTimeMax", typeof(DateTime), typeof(MilestoneBar), new PropertyMetadata(DateTime.MaxValue));
        public static readonly DependencyProperty CurrentDateTimeMinProperty = DependencyProperty.Register("CurrentDateTimeMin", typeof(DateTime), typeof(MilestoneBar), new PropertyMetadata(DateTime.MinValue));
        /// <summary>
        /// The width of the visible window in time. GetTimeBarUnit picks a grid step only for 5, 10
        /// and 30 minutes and for 1, 2 and 4 hours; any other duration gets a one-minute step.
        /// </summary>
        public static readonly DependencyProperty ShowDurationPorperty = DependencyProperty.Register("ShowDuration", typeof(TimeSpan), typeof(MilestoneBar), new PropertyMetadata(TimeSpan.FromMinutes(5), ShowDurationPropertyChange));

        /// <summary>
        /// These label texts have no change callback, so changing them starts none of the Update
        /// methods.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(MilestoneBar), new PropertyMetadata("Camera"));
        public static readonly DependencyProperty DeviceName1Property = DependencyProperty.Register("DeviceName1", typeof(string), typeof(MilestoneBar), new PropertyMetadata("所有檢視的攝影機"));
        /// <summary>
        /// The key into TotalDeviceData1 for the single-device bar. The default -1 shows data only
        /// if such a key exists; otherwise the bar gets no items.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(int), typeof(MilestoneBar), new PropertyMetadata(-1, IndexPropertyChange));
        /// <summary>
        /// Registered under the same name as its CLR wrapper and with no change callback. Assigning
        /// new data therefore draws nothing until a later CurrentDateTime change, size change,
        /// Index change, or RefreshFlag toggle runs the update path.
        /// </summary>
        public static readonly DependencyProperty TotalDeviceDataProperty = DependencyProperty.Register("TotalDeviceData1", typeof(BufferShowDataManager), typeof(MilestoneBar));
        /// <summary>
        /// Toggles the selection canvas, the two masks and the jump buttons through
        /// UpdateIsShowSelectRange.
        /// </summary>
        public static readonly DependencyProperty IsShowSelectRangeProperty = DependencyProperty.Register("IsShowSelectRange", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(false, IsShowSelectRangePropertyChnage));
        /// <summary>
        /// Each change moves the begin thumb and the left mask through SetThumbLeftPos. Setting it
        /// while a thumb is being dragged repositions that thumb again from the new time.
        /// </summary>
        public static readonly DependencyProperty SelectBeginProperty = DependencyProperty.Register("SelectBegin", typeof(DateTime), typeof(MilestoneBar), new PropertyMetadata(DateTime.MinValue, SelectBeginPropertyChnage));
        /// <summary>
        /// Each change moves the end thumb and the right mask through SetThumbRightPos, measured
        /// from CurrentDateTimeMin.
        /// </summary>
        public static readonly DependencyProperty SelectEndProperty = DependencyProperty.Register("SelectEnd", typeof(DateTime), typeof(MilestoneBar), new PropertyMetadata(DateTime.MaxValue, SelectEndPropertyChnage));
        /// <summary>
        /// Written only by SetThumbLeftPos and SetThumbRightPos, as SelectEnd minus SelectBegin; it
        /// has no callback.
        /// </summary>
        public static readonly DependencyProperty SelectDurationProperty = DependencyProperty.Register("SelectDuration", typeof(TimeSpan), typeof(MilestoneBar));
        /// <summary>
        /// True only between a left-button press on the body and its release.
        /// OnCurrentDateTimeChange is raised only while this is set.
        /// </summary>
        public static readonly DependencyProperty IsDragProperty = DependencyProperty.Register("IsDrag", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(false));
        public static readonly DependencyProperty IsShowTimeGridProperty = DependencyProperty.Register("IsShowTimeGrid", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(true, IsShowTimeGridPropertyChnage));
        public static readonly DependencyProperty IsShowTotalDataProperty = DependencyProperty.Register("IsShowTotalData", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(true, IsShowTotalDataPropertyChnage));
        public static readonly DependencyProperty IsShowDeviceDataProperty = DependencyProperty.Register("IsShowDeviceData", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(true, IsShowDeviceDataPropertyChnage));
        /// <summary>
        /// The value itself carries no meaning. Because the callback fires only when the value
        /// changes, callers flip it to force RefreshData.
        /// </summary>
        public static readonly DependencyProperty RefreshFlagProperty = DependencyProperty.Register("RefreshFlag", typeof(bool), typeof(MilestoneBar), new PropertyMetadata(false, RefreshFlagPropertyChnage));

        /// <summary>
        /// Texts for the selection range labels. None of them has a callback; the template reads
        /// them.
        /// </summary>
        public static readonly DependencyProperty SelectionTitleBeginLeftProperty = DependencyProperty.Register("SelectionTitleBeginLeft", typeof(string), typeof(MilestoneBar), new PropertyMetadata("Begin"));
        public static readonly DependencyProperty SelectionTitleBeginRightProperty = DependencyProperty.Register("SelectionTitleBeginRight", typeof(string), typeof(MilestoneBar), new PropertyMetadata("Begin"));
        public static readonly DependencyProperty SelectionTitleEndLeftProperty = DependencyProperty.Register("SelectionTitleEndLeft", typeof(string), typeof(MilestoneBar), new PropertyMetadata("End"));
        public static readonly DependencyProperty SelectionTitleEndRightProperty = DependencyProperty.Register("SelectionTitleEndRight", typeof(string), typeof(MilestoneBar), new PropertyMetadata("End"));
        public static readonly DependencyProperty SelectionTitleDurationLeftProperty = DependencyProperty.Register("SelectionTitleDurationLeft", typeof(string), typeof(MilestoneBar), new PropertyMetadata("Duration"));
        public static readonly DependencyProperty SelectionTitleDurationRightProperty = DependencyProperty.Register("SelectionTitleDurationRight", typeof(string), typeof(MilestoneBar), new PropertyMetadata("Duration"));
     
        static MilestoneBar()
        {
            // Makes the control look up its default style by its own type, and that style supplies
            // the template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MilestoneBar), new FrameworkPropertyMetadata(typeof(MilestoneBar)));
        }

        [Category("MilestoneBar")]
        public BufferShowDataManager TotalDeviceData1
        {
            get { return (BufferShowDataManager)GetValue(TotalDeviceDataProperty); }
            set { SetValue(TotalDeviceDataProperty, value); }
        }

        [Category("MilestoneBar")]
        public DateTime CurrentDateTime
        {
            get { return (DateTime)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        /// <summary>
        /// Every property callback in this class has this shape: cast the owner and forward to the
        /// matching instance method. The cast guard skips objects of any other type.
        /// </summary>
        private static void CurrentDateTimePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateCurrentDateTime();

            }

        }
    
        [Category("MilestoneBar")]
        public TimeSpan ShowDuration
        {
            get { return (TimeSpan)GetValue(ShowDurationPorperty); }
            set { SetValue(ShowDurationPorperty, value); }
        }

        /// <summary>
        /// Fires when ShowDuration changes; the window edges, m_MinUnit, the bars, the grid and the
        /// thumbs are then all recomputed.
        /// </summary>
        private static void ShowDurationPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateShowDuration();

            }
        }

        [Category("MilestoneBar")]
        public int Index
        {
            get { return (int)GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
        }

        /// <summary>
        /// Switching Index rebuilds the device bar for the new key and also the merged bar.
        /// </summary>
        private static void IndexPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateIndex();
            }
        }

        [Category("MilestoneBar")]
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        [Category("MilestoneBar")]
        public string DeviceName1
        {
            get { return (string)GetValue(DeviceName1Property); }
            set { SetValue(DeviceName1Property, value); }
        }

        [Category("MilestoneBar")]
        public bool IsShowSelectRange
        {
            get { return (bool)GetValue(IsShowSelectRangeProperty); }
            set { SetValue(IsShowSelectRangeProperty, value); }
        }

        private static void IsShowSelectRangePropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateIsShowSelectRange();
            }
        }

        [Category("MilestoneBar")]
        public DateTime SelectBegin
        {
            get { return (DateTime)GetValue(SelectBeginProperty); }
            set
            {
                SetValue(SelectBeginProperty, value);
            }
        }

        private static void SelectBeginPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateSelectBegin();
            }
        }

        [Category("MilestoneBar")]
        public DateTime SelectEnd
        {
            get { return (DateTime)GetValue(SelectEndProperty); }
            set
            {
                SetValue(SelectEndProperty, value);
            }
        }

        private static void SelectEndPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateSelectEnd();
            }
        }
        [Category("MilestoneBar")]
        public TimeSpan SelectDuration
        {
            get { return (TimeSpan)GetValue(SelectDurationProperty); }

         set { SetValue(SelectDurationProperty, value); }
            
        }

        [Category("MilestoneBar")]
        public DateTime CurrentDateTimeMax
        {
            get { return (DateTime)GetValue(CurrentDateTimeMaxProperty); }
            set { SetValue(CurrentDateTimeMaxProperty, value); }
        }

        [Category("MilestoneBar")]
        public DateTime CurrentDateTimeMin
        {
            get { return (DateTime)GetValue(CurrentDateTimeMinProperty); }
            set { SetValue(CurrentDateTimeMinProperty, value); }
        }

        [Category("MilestoneBar")]
        public bool IsDrag
        {
            get { return (bool)GetValue(IsDragProperty); }
            set { SetValue(IsDragProperty, value); }
        }

        [Category("MilestoneBar")]
        public bool IsShowTimeGrid
        {
            get { return (bool)GetValue(IsShowTimeGridProperty); }
            set { SetValue(IsShowTimeGridProperty, value); }
        }
        private static void IsShowTimeGridPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateIsShowTimeGrid();
            }
        }

         [Category("MilestoneBar")]
        public bool IsShowTotalData
        {
            get { return (bool)GetValue(IsShowTotalDataProperty); }
            set { SetValue(IsShowTotalDataProperty, value); }
        }
        private static void IsShowTotalDataPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MilestoneBar mb = obj as MilestoneBar;
            if (mb != null)
            {
                mb.UpdateIsShowTotalData();
            }
        }

         [Category("MilestoneBar")]
         public bool IsShowDeviceData
         {
             get { return (bool)GetValue(IsShowDeviceDataProperty); }
             set { SetValue(IsShowDeviceDataProperty, value); }
         }
         private static void IsShowDeviceDataPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
         {
             MilestoneBar mb = obj as MilestoneBar;
             if (mb != null)
             {
                 mb.UpdateIsShowDeviceData();
             }
         }

         

         [Category("MilestoneBar")]
         public bool RefreshFlag
         {
             get { return (bool)GetValue(RefreshFlagProperty); }
             set { SetValue(RefreshFlagProperty, value); }
         }
         /// <summary>
         /// Refreshes with the current CurrentDateTime; m_MinUnit is not recomputed on this path.
         /// </summary>
         private static void RefreshFlagPropertyChnage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
         {
             MilestoneBar mb = obj as MilestoneBar;
             if (mb != null)
             {
                 mb.RefreshData();
             }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleBeginLeft
         {
             get { return (string)GetValue(SelectionTitleBeginLeftProperty); }
             set { SetValue(SelectionTitleBeginLeftProperty, value); }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleBeginRight
         {
             get { return (string)GetValue(SelectionTitleBeginRightProperty); }
             set { SetValue(SelectionTitleBeginRightProperty, value); }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleEndLeft
         {
             get { return (string)GetValue(SelectionTitleEndLeftProperty); }
             set { SetValue(SelectionTitleEndLeftProperty, value); }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleEndRight
         {
             get { return (string)GetValue(SelectionTitleEndRightProperty); }
             set { SetValue(SelectionTitleEndRightProperty, value); }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleDurationLeft
         {
             get { return (string)GetValue(SelectionTitleDurationLeftProperty); }
             set { SetValue(SelectionTitleDurationLeftProperty, value); }
         }
         [Category("MilestoneBar")]
         public string SelectionTitleDurationRight
         {
             get { return (string)GetValue(SelectionTitleDurationRightProperty); }
             set { SetValue(SelectionTitleDurationRightProperty, value); }
         }

         /// <summary>
         /// Raised from UpdateCurrentDateTime only while IsDrag is true, so values set from code
         /// with no pan in progress do not raise it.
         /// </summary>
         public delegate void CurrentDateTimeChangeDelegate(object sender);


         public event CurrentDateTimeChangeDelegate OnCurrentDateTimeChange;
         public delegate void DragBeginDelegate(object sender);
         public delegate void DragEndDelegate(object sender);
         /// <summary>
         /// Raised in OnMouseLeftButtonUp after mouse capture is released, and only if a pan was
         /// active.
         /// </summary>
         public event DragEndDelegate OnDragEnd;



        /// <summary>
        /// Pixels per millisecond (ActualWidth / ShowDuration), set only in UpdateShowDuration.
        /// CalcWidth multiplies segment spans by it, so it is zero until the first size or duration
        /// change. For example, 600 px over 5 minutes gives 600 / 300000 = 0.002 px per ms.
        /// </summary>
        private double m_MinUnit;
        /// <summary>
        /// The pointer position from the previous pan step; each move measures the change from here
        /// and then replaces it.
        /// </summary>
        private Point m_LastPoint;

        /// <summary>
        /// Template parts taken from GetTemplateChild; they stay null until OnApplyTemplate has
        /// run.
        /// </summary>
        private Grid m_GridCurrentDateTime;
        private ItemsControl m_ItemsControlBar;
        private ItemsControl m_ItemsControlTotalBar;
        private ItemsControl m_ItemsControlTimeBar;
        private Canvas m_CanvasSelectRange;
        /// <summary>
        /// Each thumb sits inside its grid, and a thumb moves by moving that grid on
        /// m_CanvasSelectRange with Canvas.SetLeft.
        /// </summary>
        private Thumb m_ThumbSelectLeft;
        private Grid m_GridSelectLeft;
        private Grid m_GridSelectRight;
        private Thumb m_ThumbSelectRight;
        private TextBlock m_TextBlockLeftTime;
        private TextBlock m_TextBlockRightTime;

        private Border m_BorderSelectDataLeft;
        private Border m_BorderSelectDataRight;
        /// <summary>
        /// MoveL buttons set CurrentDateTime to SelectBegin and MoveR buttons set it to SelectEnd.
        /// UpdateCurrentDateTime shows the _LeftSide or _RightSide copy when that end lies before
        /// or after the window.
        /// </summary>
        private Button m_ButtonSelectRangeMoveL_LeftSide;
        private Button m_ButtonSelectRangeMoveR_LeftSide;
        private Button m_ButtonSelectRangeMoveL_RightSide;
        private Button m_ButtonSelectRangeMoveR_RightSide;
        /// <summary>
        /// The widths of these rectangles cover the area outside the selection: the left one runs
        /// from 0 to the begin thumb, the right one from the end thumb to ActualWidth.
        /// </summary>
        private System.Windows.Shapes.Rectangle m_RectangleSelectRangeLeftMask;
        private System.Windows.Shapes.Rectangle m_RectangleSelectRangeRightMask;


       

        /// <summary>
        /// The visibility of m_BorderDeviceName follows IsShowDeviceData, and that of
        /// m_BorderDeviceName1 follows IsShowTotalData.
        /// </summary>
        private FrameworkElement m_BorderDeviceName;
        private FrameworkElement m_BorderDeviceName1;

  

        /// <summary>
        /// Raised when a left-button press on the body starts a pan.
        /// </summary>
        public event DragEndDelegate OnDragBegin;
        /// <summary>
        /// The template is not available yet here, so the constructor only hooks events. The size
        /// hook keeps m_MinUnit and the bars in step with the width.
        /// </summary>
        public MilestoneBar()
        {
            Loaded += new RoutedEventHandler(MilestoneBar_Loaded);
            SizeChanged+=new SizeChangedEventHandler(MilestoneBar_SizeChanged);
            
        }

      


        /// <summary>
        /// Runs after the template is applied. It sizes the four jump buttons to the current-time
        /// grid's height, with no null checks, so those parts must be present.
        /// </summary>
        void MilestoneBar_Loaded(object sender, RoutedEventArgs e)
        {
            m_ButtonSelectRangeMoveL_LeftSide.Height = m_GridCurrentDateTime.ActualHeight;
            m_ButtonSelectRangeMoveR_LeftSide.Height = m_GridCurrentDateTime.ActualHeight;

            m_ButtonSelectRangeMoveL_RightSide.Height = m_GridCurrentDateTime.ActualHeight;
            m_ButtonSelectRangeMoveR_RightSide.Height = m_GridCurrentDateTime.ActualHeight;
        }
        /// <summary>
        /// A press whose original source is a TextBlock is ignored, so clicking a label does not
        /// start a pan. Capturing the mouse keeps move and button-up events arriving even after the
        /// pointer leaves the control.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);


            if (e.OriginalSource is TextBlock)
                return;

            CaptureMouse();
            m_LastPoint = e.GetPosition(this);
            IsDrag = true;

            if (OnDragBegin != null)
            {
                OnDragBegin(this);
            }

        }

        /// <summary>
        /// Rebuilds the window, the bars, the grid and the selection from the current
        /// CurrentDateTime.
        /// </summary>
        public void RefreshData()
        {
            UpdateCurrentDateTime();
        }

        /// <summary>
        /// Pans against the pointer. Example: 5 minutes over 600 px is 500 ms per px; moving right
        /// by 10 px gives change = -10, so CurrentDateTime moves 5 s earlier and the content
        /// follows the pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsDrag)
            {
                Point pt = e.GetPosition(this);
                double change = m_LastPoint.X - pt.X;
                // A zero change is skipped, so m_LastPoint keeps the last point that actually
                // moved.
                if (Math.Abs(change) > 0)
                {
                    double d = ShowDuration.TotalMilliseconds / ActualWidth;

                    double newDelay = change * d;

                    CurrentDateTime = CurrentDateTime.AddMilliseconds(newDelay);
                    m_LastPoint = pt;
                }

            }
        }
        /// <summary>
        /// Only a press that started a pan is finished here; the capture is released before IsDrag
        /// is cleared and OnDragEnd is raised.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsDrag)
            {
                ReleaseMouseCapture();
                IsDrag = false;
                if (OnDragEnd != null)
                {
                    OnDragEnd(this);
                }
            }

        }

        /// <summary>
        /// The grids, the canvas, the thumbs, m_ItemsControlBar and the four buttons are used right
        /// after lookup with no null checks, so the template must provide these parts. Event hooks
        /// are added each time this runs.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_GridCurrentDateTime = GetTemplateChild("PART_GridCurrentDateTime") as Grid;

            m_ItemsControlBar = GetTemplateChild("PART_ItemsControlBar") as ItemsControl;
            m_ItemsControlBar.SizeChanged += new SizeChangedEventHandler(m_ItemsControlBar_SizeChanged);
            m_ItemsControlTotalBar = GetTemplateChild("PART_ItemsControlTotalBar") as ItemsControl;
            m_ItemsControlTimeBar = GetTemplateChild("PART_ItemsControlTimeBar") as ItemsControl;
            m_GridSelectLeft = GetTemplateChild("PART_GridSelectLeft") as Grid;
            m_GridSelectRight = GetTemplateChild("PART_GridSelectRight") as Grid;
          
            // One SelectRangeData instance is shared by both grids, so IsBoundLeft and
            // IsBoundRight read through either DataContext refer to the same object.
            // CalcSelectRange and UpdateCurrentDateTime rely on this when they read only the left
            // grid's.
            m_GridSelectLeft.DataContext= m_GridSelectRight.DataContext = new SelectRangeData();

            m_CanvasSelectRange = GetTemplateChild("PART_CanvasSelectRange") as Canvas;
            m_CanvasSelectRange.SizeChanged += new SizeChangedEventHandler(m_CanvasSelectRange_SizeChanged);
            m_CanvasSelectRange.IsVisibleChanged += new DependencyPropertyChangedEventHandler(m_CanvasSelectRange_IsVisibleChanged);

            m_ThumbSelectLeft = GetTemplateChild("PART_ThumbSelectLeft") as System.Windows.Controls.Primitives.Thumb;
            m_ThumbSelectLeft.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(m_ThumbSelectLeft_DragStarted);
            m_ThumbSelectLeft.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(m_ThumbSelectLeft_DragDelta);
            m_ThumbSelectLeft.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(m_ThumbSelectLeft_DragCompleted);

            m_ThumbSelectRight = GetTemplateChild("PART_ThumbSelectRight") as System.Windows.Controls.Primitives.Thumb;
            m_ThumbSelectRight.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(m_ThumbSelectRight_DragStarted);
            m_ThumbSelectRight.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(m_ThumbSelectRight_DragDelta);
            m_ThumbSelectRight.DragCompleted += new System.Windows.Controls.Primitives.DragCompletedEventHandler(m_ThumbSelectRight_DragCompleted);

            m_TextBlockRightTime = GetTemplateChild("PART_TextBlockRightTime") as TextBlock;
            m_TextBlockLeftTime = GetTemplateChild("PART_TextBlockLeftTime") as TextBlock;
            
            m_BorderSelectDataLeft=GetTemplateChild("PART_BorderSelectDataLeft") as Border;
            m_BorderSelectDataRight = GetTemplateChild("PART_BorderSelectDataRight") as Border;

            m_RectangleSelectRangeLeftMask = GetTemplateChild("PART_RectangleSelectRangeLeftMask") as System.Windows.Shapes.Rectangle;
            m_RectangleSelectRangeRightMask = GetTemplateChild("PART_RectangleSelectRangeRightMask") as System.Windows.Shapes.Rectangle;
            m_ButtonSelectRangeMoveL_LeftSide = GetTemplateChild("PART_ButtonSelectRangeMoveL_LeftSide") as Button;
            m_ButtonSelectRangeMoveR_LeftSide = GetTemplateChild("PART_ButtonSelectRangeMoveR_LeftSide") as Button;
            m_ButtonSelectRangeMoveL_RightSide = GetTemplateChild("PART_ButtonSelectRangeMoveL_RightSide") as Button;
            m_ButtonSelectRangeMoveR_RightSide = GetTemplateChild("PART_ButtonSelectRangeMoveR_RightSide") as Button;

            // Both MoveL buttons share one click handler, and both MoveR buttons share another.
            m_ButtonSelectRangeMoveL_LeftSide.Click += new RoutedEventHandler(m_ButtonSelectRangeMoveL_LeftSide_Click);
            m_ButtonSelectRangeMoveL_RightSide.Click += new RoutedEventHandler(m_ButtonSelectRangeMoveL_LeftSide_Click);
            m_ButtonSelectRangeMoveR_LeftSide.Click += new RoutedEventHandler(m_ButtonSelectRangeMoveR_LeftSide_Click);
            m_ButtonSelectRangeMoveR_RightSide.Click += new RoutedEventHandler(m_ButtonSelectRangeMoveR_LeftSide_Click);
            m_BorderDeviceName=GetTemplateChild("PART_BorderDeviceName") as FrameworkElement;
            m_BorderDeviceName1 = GetTemplateChild("PART_BorderDeviceName1") as FrameworkElement;
         
            // Callbacks that ran before the template existed found null parts, so the current
            // visibility flags are applied once here.
            IsDrag = false;
            UpdateIsShowTimeGrid();
            UpdateIsShowTotalData();
            UpdateIsShowDeviceData();
            UpdateIsShowSelectRange();
        }

     
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Converts an x position in pixels into a time, measured from the window's left edge.
        /// Example: 5 minutes over 600 px is 500 ms per px, so x = 300 gives CurrentDateTimeMin +
        /// 150 s, which is the centre.
        /// </summary>
        public DateTime GetDateTimeFromPos(Point pt)
        {
            DateTime newDateTime = CurrentDateTime;

            double d = ShowDuration.TotalMilliseconds / ActualWidth;

            d *= pt.X;

            newDateTime = CurrentDateTimeMin.AddMilliseconds(d);
            return newDateTime;
        }

        /// <summary>
        /// Recentres the window on the selection end; the CurrentDateTime callback then moves the
        /// thumbs and updates the buttons.
        /// </summary>
        private void m_ButtonSelectRangeMoveR_LeftSide_Click(object sender, RoutedEventArgs e)
        {
            CurrentDateTime = SelectEnd;
        }

        private void m_ButtonSelectRangeMoveL_LeftSide_Click(object sender, RoutedEventArgs e)
        {
            CurrentDateTime = SelectBegin;
        }

        /// <summary>
        /// Undoes what DragStarted showed and clears IsBoundRight, so later window changes move the
        /// end thumb again.
        /// </summary>
        void m_ThumbSelectRight_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            m_TextBlockRightTime.Visibility = System.Windows.Visibility.Hidden;
            m_BorderSelectDataRight.Visibility = System.Windows.Visibility.Hidden;
            m_GridCurrentDateTime.Visibility = System.Windows.Visibility.Visible;


            SelectRangeData data = m_GridSelectRight.DataContext as SelectRangeData;
            if (data != null)
            {
                data.IsBoundRight = false;
            }
        }

        /// <summary>
        /// Moves the end thumb by the drag delta unless the thumb is at an edge. At an edge it pans
        /// the window instead and pins SelectEnd to that edge. canMove is read before anything
        /// moves, so it reflects the position before this step.
        /// </summary>
        void m_ThumbSelectRight_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            bool canMove = CanMove();

            double left = Canvas.GetLeft(m_GridSelectRight);
            double thumbRightPos = GetThumbRightPos();

            // At or past the right edge while dragging right, SelectEnd is pinned to the current
            // right edge and marked as bound, so UpdateCurrentDateTime leaves this thumb alone.
            // The window then pans later; for example, 5 px at 500 ms per px gives 2.5 s. canMove
            // is not checked here, because moving right cannot cross the begin thumb.
            if (thumbRightPos >= ActualWidth && e.HorizontalChange > 0)
            {
                double min = ShowDuration.TotalMilliseconds / ActualWidth;

                SelectRangeData srd = m_GridSelectRight.DataContext as SelectRangeData;
                if (srd != null)
                {

                    SelectEnd = CurrentDateTimeMax;
                    srd.IsBoundRight = true;
                    CurrentDateTime = CurrentDateTime.AddMilliseconds(min * e.HorizontalChange);
                }

            }
            else if (thumbRightPos <= 1 && e.HorizontalChange < 0)
            {
                // At the left edge while dragging left, the window pans earlier only while the
                // thumbs have not met. SelectEnd is set after the pan, so it takes the new
                // CurrentDateTimeMin.
                if (canMove)
                {
                    double min = ShowDuration.TotalMilliseconds / ActualWidth;

                    SelectRangeData srd = m_GridSelectRight.DataContext as SelectRangeData;
                    if (srd != null)
                    {

                        srd.IsBoundRight = true;
                        CurrentDateTime = CurrentDateTime.AddMilliseconds(min * e.HorizontalChange);
                        SelectEnd = CurrentDateTimeMin;
                    }
                }
            }
            else if (canMove || (!canMove && e.HorizontalChange > 0))
            {
                // A normal move goes ahead when the thumbs are apart. When they have met, only a
                // rightward move away from the begin thumb is allowed. The new pixel position is
                // then turned into SelectEnd.
                Canvas.SetLeft(m_GridSelectRight, left + e.HorizontalChange);
                CalcSelectRange(false);
            }
        }

        /// <summary>
        /// While dragging, the time label is shown and the current-time grid is hidden. The data
        /// border appears only when both the merged bar and the device bar are shown.
        /// </summary>
        void m_ThumbSelectRight_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            m_TextBlockRightTime.Visibility = System.Windows.Visibility.Visible;

            if (IsShowTotalData && IsShowDeviceData)
            {
                m_BorderSelectDataRight.Visibility = System.Windows.Visibility.Visible;
            }
            m_GridCurrentDateTime.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// The thumb grids follow the canvas height. A previous size of 0 by 0 marks the first
        /// layout of a visible canvas, so the selection starts at CurrentDateTime and lasts one
        /// grid unit; for example, 10:17 to 10:22 with 30-minute or 1-hour windows.
        /// </summary>
        void m_CanvasSelectRange_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            m_GridSelectLeft.Height = e.NewSize.Height;
            m_GridSelectRight.Height = e.NewSize.Height;
            if (m_CanvasSelectRange.Visibility == Visibility.Visible)
            {
                if (e.PreviousSize.Width==0 && e.PreviousSize.Height==0)
                {
                    SelectBegin = CurrentDateTime;
                    SelectEnd = CurrentDateTime.Add(GetTimeBarUnit());
                }
            }
        }

        /// <summary>
        /// Each time the canvas becomes visible with a real size, the selection is reset to
        /// CurrentDateTime plus one grid unit. An earlier selection is therefore not kept across
        /// hiding and showing.
        /// </summary>
        void m_CanvasSelectRange_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (m_CanvasSelectRange.Visibility == Visibility.Visible &&
                m_CanvasSelectRange.ActualHeight != 0 && m_CanvasSelectRange.ActualWidth != 0)
            {
                SelectBegin = CurrentDateTime;
                SelectEnd = CurrentDateTime.Add(GetTimeBarUnit());
            }
        }

        /// <summary>
        /// Undoes what DragStarted showed and clears IsBoundLeft, so later window changes move the
        /// begin thumb again.
        /// </summary>
        void m_ThumbSelectLeft_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            m_GridCurrentDateTime.Visibility = System.Windows.Visibility.Visible;
            m_TextBlockLeftTime.Visibility = System.Windows.Visibility.Hidden;
            m_BorderSelectDataLeft.Visibility = System.Windows.Visibility.Hidden;
            SelectRangeData data = m_GridSelectLeft.DataContext as SelectRangeData;
            if (data != null)
            {
                data.IsBoundLeft = false;
            }
        }

        /// <summary>
        /// Places the begin thumb at an offset in time from CurrentDateTimeMin. Example: 60 s at
        /// 0.002 px per ms gives x = 120, the left mask width is 120, and the grid's left is set so
        /// that the thumb's left edge lands at x - 1. A negative offset gives a zero-width mask but
        /// still moves the grid to a negative x.
        /// </summary>
        private void SetThumbLeftPos(TimeSpan data)
        {
            if (m_RectangleSelectRangeLeftMask != null)
            {
                 
                 double d = ActualWidth / ShowDuration.TotalMilliseconds;
                    double x = data.TotalMilliseconds * d;
                    if (x >= 0)
                    {
                        m_RectangleSelectRangeLeftMask.Width = x;
                    }
                    else
                    {
                        m_RectangleSelectRangeLeftMask.Width = 0;
                    }

                // This is the thumb's offset inside its own grid; subtracting it makes the thumb,
                // not the grid, sit at x. GetThumbLeftPos adds the same offset plus 1 back, so it
                // returns x again.
                Point tPos2 = m_ThumbSelectLeft.TranslatePoint(new Point(0, 0), m_GridSelectLeft);

                x = x - tPos2.X-1;

                Canvas.SetLeft(m_GridSelectLeft, x);
             
                // Recomputed on every thumb placement, so SelectDuration stays in step with
                // SelectBegin and SelectEnd.
                SelectDuration = SelectEnd - SelectBegin;


            }
        }

        /// <summary>
        /// Both DateTime overloads measure from CurrentDateTimeMin, so the thumbs must be placed
        /// again whenever the window moves.
        /// </summary>
        private void SetThumbLeftPos(DateTime data)
        {
            SetThumbLeftPos(data - CurrentDateTimeMin);
        }
        private void SetThumbRightPos(DateTime data)
        {
            SetThumbRightPos(data - CurrentDateTimeMin);
        }
        /// <summary>
        /// Places the end thumb so that its right edge sits at x + 1, where x is the time offset
        /// turned into pixels; GetThumbRightPos then returns x + 1. The right mask fills from there
        /// to ActualWidth and is clamped to zero when the thumb lies past the width.
        /// </summary>
        private void SetThumbRightPos(TimeSpan data)
        {
            if (m_RectangleSelectRangeRightMask != null)
            {
                double d = ActualWidth / ShowDuration.TotalMilliseconds;
                double x = data.TotalMilliseconds * d;

                Point tPos = m_ThumbSelectRight.TranslatePoint(new Point(0, 0), m_GridSelectRight);

                x = x - tPos.X - m_ThumbSelectRight.Width + 1;
                Canvas.SetLeft(m_GridSelectRight, x);
                double val = ActualWidth - GetThumbRightPos();
                if (val >= 0)
                {
                    m_RectangleSelectRangeRightMask.Width = val;
                }
                else
                {
                    m_RectangleSelectRangeRightMask.Width = 0;
                }

                SelectDuration = SelectEnd - SelectBegin;


            }
        }

        /// <summary>
        /// Returns the begin thumb's left edge in canvas pixels plus 1, which is the inverse of the
        /// placement in SetThumbLeftPos.
        /// </summary>
        private double GetThumbLeftPos()
        {
            double x = 0;

            x = Canvas.GetLeft(m_GridSelectLeft);
                  
        
                Point pt = m_ThumbSelectLeft.TranslatePoint(new Point(0, 0), m_GridSelectLeft);

                x = x + pt.X + 1;

                return x;
        }

        /// <summary>
        /// Returns the end thumb's right edge in canvas pixels: the grid's left plus the thumb's
        /// offset inside it plus the thumb's Width. This uses the declared Width, not ActualWidth,
        /// so the template must set it.
        /// </summary>
        private double GetThumbRightPos()
        {
            double x=0;

            Point pt = m_ThumbSelectRight.TranslatePoint(new Point(0, 0), m_GridSelectRight);

            {

                x = Canvas.GetLeft(m_GridSelectRight);

                x = x + pt.X + m_ThumbSelectRight.Width;
            }
                return x;
        }

        /// <summary>
        /// True while the begin edge, truncated to whole pixels, is at or left of the end edge
        /// minus 1. Example: left 120.7 and right 122.2 give 120 &lt;= 121, so true; left 121.9 and
        /// right 122.2 give 121 &lt;= 121, still true.
        /// </summary>
        private bool CanMove()
        {
           int left = (int)GetThumbLeftPos();
            int right = (int)GetThumbRightPos() - 1;
           return  left <= right ;
        }

        /// <summary>
        /// Turns the dragged thumb's pixel position into a time with ms per px and clears that
        /// side's bound flag. Setting SelectBegin or SelectEnd fires its callback, which places the
        /// thumb again from the new time.
        /// </summary>
        private void CalcSelectRange(bool isleft)
        {
            // The left grid's DataContext is the shared SelectRangeData, so it serves the right
            // side too.
            SelectRangeData srd = m_GridSelectLeft.DataContext as SelectRangeData;
            if (srd != null)
            {
                double min = ShowDuration.TotalMilliseconds / ActualWidth;

                if (isleft)
                {
                    srd.IsBoundLeft = false;

                    double d = GetThumbLeftPos();


                    SelectBegin = CurrentDateTimeMin.AddMilliseconds(d * min);
                }
                else
                {
                    srd.IsBoundRight = false;

                    double d = GetThumbRightPos();
                    SelectEnd = CurrentDateTimeMin.AddMilliseconds(d * min);


                }
            }
        }

        /// <summary>
        /// Mirrors the end-thumb handler: at the left edge it pans earlier and pins SelectBegin; at
        /// the right edge it pans later while the thumbs are apart; otherwise it moves the begin
        /// thumb.
        /// </summary>
        void m_ThumbSelectLeft_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            bool canMove = CanMove();
          
            double left = Canvas.GetLeft(m_GridSelectLeft);
           
            double thumbLeftPos = GetThumbLeftPos();

            // At or before pixel 0 while dragging left, SelectBegin is pinned to the window's left
            // edge before the pan. The bound flag stops UpdateCurrentDateTime from moving the
            // thumb, and canMove is not needed because moving left cannot cross the end thumb.
            if (thumbLeftPos <= 0 && e.HorizontalChange < 0)
            {
                double min = ShowDuration.TotalMilliseconds / ActualWidth;

                SelectRangeData srd = m_GridSelectLeft.DataContext as SelectRangeData;
                if (srd != null)
                {

                    SelectBegin = CurrentDateTimeMin;
                    srd.IsBoundLeft = true;
                    CurrentDateTime = CurrentDateTime.AddMilliseconds(min * e.HorizontalChange);

                }

            }
            else if (thumbLeftPos >= ActualWidth - 1 && e.HorizontalChange > 0)
            {
                // Near the right edge while dragging right, the window pans only while the thumbs
                // are apart. SelectBegin is pinned to CurrentDateTimeMax from before the pan.
                if (canMove)
                {
                    double min = ShowDuration.TotalMilliseconds / ActualWidth;

                    SelectRangeData srd = m_GridSelectLeft.DataContext as SelectRangeData;
                    if (srd != null)
                    {
                        SelectBegin = CurrentDateTimeMax;
                        srd.IsBoundLeft = true;
                        CurrentDateTime = CurrentDateTime.AddMilliseconds(min * e.HorizontalChange);
                    }
                }
            }
            else if (canMove || (!canMove && e.HorizontalChange < 0))
            {
                // A normal move goes ahead when the thumbs are apart. When they have met, only a
                // leftward move away from the end thumb is allowed.
                Canvas.SetLeft(m_GridSelectLeft, left + e.HorizontalChange);
                CalcSelectRange(true);
            }
        }

        /// <summary>
        /// This is the same show and hide step as the end thumb's DragStarted, here for the begin
        /// side's label and data border.
        /// </summary>
        void m_ThumbSelectLeft_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            m_TextBlockLeftTime.Visibility = System.Windows.Visibility.Visible;
            if (IsShowTotalData && IsShowDeviceData)
            {
                m_BorderSelectDataLeft.Visibility = System.Windows.Visibility.Visible;
            }
            m_GridCurrentDateTime.Visibility = System.Windows.Visibility.Hidden;
        }

      

        /// <summary>
        /// A change in the control's width changes m_MinUnit and every pixel position, so the whole
        /// view is rebuilt.
        /// </summary>
        void MilestoneBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
                UpdateShowDuration();
        }

        /// <summary>
        /// The device bar's own size changes trigger the same full rebuild as the control's.
        /// </summary>
        void m_ItemsControlBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateShowDuration();
        }
        
        /// <summary>
        /// Recomputes the window edges and m_MinUnit, then the bars, the grid and the thumbs. Only
        /// this method sets m_MinUnit, so every width computed in CalcWidth depends on it having
        /// run after the last size or duration change.
        /// </summary>
        void UpdateShowDuration()
        {
              CurrentDateTimeMin = CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);
              CurrentDateTimeMax = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);
              m_MinUnit = ActualWidth / ShowDuration.TotalMilliseconds;
            

                // UpdateIndex also calls UpdateTotalData when the device bar exists, so the merged
                // bar may be built twice here.
                UpdateIndex();
                UpdateTotalData();
                if (m_ItemsControlTimeBar != null)
                {
                    // Clearing the source makes UpdateTimeBar build a new cell list with the new
                    // cell width, instead of reusing cells sized for the old width or duration.
                    m_ItemsControlTimeBar.ItemsSource = null;
                }
                UpdateTimeBar();
              
                if (IsShowSelectRange)
                {
                   // The thumbs are placed only once the template has supplied the shared
                   // SelectRangeData.
                   SelectRangeData  srd = m_GridSelectLeft.DataContext as SelectRangeData;
                   if (srd != null)
                   {
                       SetThumbLeftPos(SelectBegin);
                       SetThumbRightPos(SelectEnd);
                   }
                }
        }

        /// <summary>
        /// Shows the entry for Index, clipped to the window and filled with idle gaps. It does
        /// nothing before the template is applied or while TotalDeviceData1 is null, and it
        /// refreshes the merged bar afterwards.
        /// </summary>
        private void UpdateIndex()
        {
            if (m_ItemsControlBar!=null)
            {

                if (TotalDeviceData1 == null)
                    return;

                if (TotalDeviceData1.ContainsKey(Index) == true)
                {
                    m_ItemsControlBar.ItemsSource = BuildShowDataList(ClipBufferShowData(TotalDeviceData1[Index]));
                }
                else
                {
                    m_ItemsControlBar.ItemsSource = null;
                }

                  UpdateTotalData();
            }
        }

        /// <summary>
        /// Called from the SelectBegin callback; the placement is measured against the current
        /// window.
        /// </summary>
        private void UpdateSelectBegin()
        {
                SetThumbLeftPos(SelectBegin);
        }

        private void UpdateSelectEnd()
        {
                SetThumbRightPos(SelectEnd);
        }

       
        /// <summary>
        /// Moves the window to CurrentDateTime without touching m_MinUnit, since a pan changes no
        /// pixel scale. It rebuilds the bars and the grid, raises OnCurrentDateTimeChange during a
        /// mouse pan, and places the thumbs that are not bound to an edge.
        /// </summary>
        private void UpdateCurrentDateTime()
        {
                CurrentDateTimeMin = CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);
                CurrentDateTimeMax = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);
             


                    UpdateIndex();
                    UpdateTotalData();
                    UpdateTimeBar();
                    if (OnCurrentDateTimeChange != null && IsDrag)
                    {
                        OnCurrentDateTimeChange(this);
                    }

                    // The null check covers calls made before the template is applied, such as the
                    // property's first change.
                    if (IsShowSelectRange && m_GridSelectLeft != null)
                    {
                        SelectRangeData srd = m_GridSelectLeft.DataContext as SelectRangeData;
                        if (srd != null)
                        {
                            // A bound side is pinned to a window edge during a thumb drag, and its
                            // thumb is left where it is while the window pans underneath it.
                            if (!srd.IsBoundLeft)
                            {
                                TimeSpan v = SelectBegin - CurrentDateTimeMin;
                                SetThumbLeftPos(v);
                                // Inside the window, both begin jump buttons are hidden. Outside
                                // it, only the button on that side is shown; the other keeps its
                                // earlier visibility.
                                if (SelectBegin >= CurrentDateTimeMin && SelectBegin <= CurrentDateTimeMax)
                                {
                                    m_ButtonSelectRangeMoveL_LeftSide.Visibility = System.Windows.Visibility.Collapsed;
                                    m_ButtonSelectRangeMoveL_RightSide.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else if (SelectBegin < CurrentDateTimeMin)
                                {
                                    m_ButtonSelectRangeMoveL_LeftSide.Visibility = System.Windows.Visibility.Visible;
                                }
                                else if (SelectBegin > CurrentDateTimeMax)
                                {
                                    m_ButtonSelectRangeMoveL_RightSide.Visibility = System.Windows.Visibility.Visible;
                                }
                            }

                            // The same rule applies for SelectEnd and its pair of MoveR buttons.
                            if (!srd.IsBoundRight)
                            {
                                TimeSpan v = SelectEnd - CurrentDateTimeMin;
                                SetThumbRightPos(v);
                                if (SelectEnd >= CurrentDateTimeMin && SelectEnd <= CurrentDateTimeMax)
                                {
                                    m_ButtonSelectRangeMoveR_LeftSide.Visibility = System.Windows.Visibility.Collapsed;
                                    m_ButtonSelectRangeMoveR_RightSide.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                else
                                    if (SelectEnd < CurrentDateTimeMin)
                                {
                                    m_ButtonSelectRangeMoveR_LeftSide.Visibility = System.Windows.Visibility.Visible;
                                }
                                    else
                                        if (SelectEnd > CurrentDateTimeMax)
                                        {
                                            m_ButtonSelectRangeMoveR_RightSide.Visibility = System.Windows.Visibility.Visible;
                                        }

                            }
                        }
                    }
        }

        /// <summary>
        /// Maps ShowDuration to the grid step: 5 and 10 minutes give 1 minute, 30 minutes and 1
        /// hour give 5, 2 hours gives 10, 4 hours gives 30, and anything else gives 1 minute.
        /// Equality is exact, so 29.5 minutes falls to the 1-minute default.
        /// </summary>
        private TimeSpan GetTimeBarUnit()
        {
            TimeSpan unit = TimeSpan.FromMinutes(1);


            if (ShowDuration == TimeSpan.FromMinutes(5))
            {
                unit = TimeSpan.FromMinutes(1);
            }
            else
                if (ShowDuration == TimeSpan.FromMinutes(10))
                {
                    unit = TimeSpan.FromMinutes(1);
                }
                else
                    if (ShowDuration == TimeSpan.FromMinutes(30))
                    {
                        unit = TimeSpan.FromMinutes(5);
                    }
                    else
                        if (ShowDuration == TimeSpan.FromHours(1))
                        {
                            unit = TimeSpan.FromMinutes(5);
                        }
                        else
                            if (ShowDuration == TimeSpan.FromHours(2))
                            {
                                unit = TimeSpan.FromMinutes(10);
                            }
                            else
                                if (ShowDuration == TimeSpan.FromHours(4))
                                {
                                    unit = TimeSpan.FromMinutes(30);
                                }

            return unit;
        }

        /// <summary>
        /// Builds the tick cells for the grid and an Offset that shifts them so the ticks line up
        /// with real times. Nothing happens before the template or while the grid is hidden;
        /// showing it again later does not rebuild it here.
        /// </summary>
        private void UpdateTimeBar()
        {
            if (m_ItemsControlTimeBar == null)
            {
                return;
            }
            if (IsShowTimeGrid)
            {
                TimeSpan unit = GetTimeBarUnit();


                List<TimeBarData> tb = m_ItemsControlTimeBar.ItemsSource as List<TimeBarData>;


                // NumOfCell is truncated to a whole number, while cellWidth uses the exact ratio.
                // Example: 30 minutes with a 5-minute step over 600 px gives 6 cells of 100 px.
                int NumOfCell = (int)(ShowDuration.TotalMilliseconds / unit.TotalMilliseconds);
                double cellWidth = m_ItemsControlTimeBar.ActualWidth / (ShowDuration.TotalMilliseconds / unit.TotalMilliseconds);

                Debug.WriteLine("NumOfCell:" + NumOfCell);
                Debug.WriteLine("cellwidth:" + cellWidth);

                // This range builds one cell more than NumOfCell on the left and two more on the
                // right, so shifted cells still cover the edges. For 6 cells, i runs from -4 to 4,
                // which is nine cells.
                int startIndex = -NumOfCell / 2 - 1;
                int endIndex = NumOfCell / 2 + 2;


                DateTime tDt = CurrentDateTime;
                if (unit.TotalMinutes >= 1)
                {

                    // Rounds the time down to a whole multiple of the step within the hour and
                    // drops the seconds. Example: 10:17:40 with a 5-minute step gives 17 / 5 = 3,
                    // then 3 * 5 = 15, so 10:15:00, and the cells run from 09:55 to 10:35.
                    int delta = CurrentDateTime.Minute;
                    delta = (int)(delta / (unit.TotalMinutes));
                    delta = (int)(delta * (unit.TotalMinutes));
                    tDt = new DateTime(CurrentDateTime.Year, CurrentDateTime.Month, CurrentDateTime.Day, CurrentDateTime.Hour, delta, 0);

                }
                if (tb == null)
                {
                    tb = new List<TimeBarData>();
                    for (int i = startIndex; i < endIndex; i++)
                    {
                        tb.Add(new TimeBarData(tDt.AddMilliseconds(unit.TotalMilliseconds * i), cellWidth, 0));
                    }
                }
                else
                {
                    // An existing list is kept only while CurrentDateTime stays within half a step
                    // of its element at NumOfCell / 2; otherwise it is built again from the
                    // rounded time.
                    var duration = CurrentDateTime - tb[NumOfCell / 2].Time;
                    if (Math.Abs(duration.Ticks) > (unit.Ticks / 2))
                    {
                        tb = new List<TimeBarData>();
                        for (int i = startIndex; i < endIndex; i++)
                        {
                            tb.Add(new TimeBarData(tDt.AddMilliseconds(unit.TotalMilliseconds * i), cellWidth, 0));
                        }
                    }
                }

                // With the indices above, element NumOfCell / 2 is the cell at i = -1. Example:
                // 10:17:40 against 10:10 is 460000 ms, which at 600 px per 30 minutes is about
                // 153.3 px.
                var dif = CurrentDateTime - tb[NumOfCell / 2].Time;


                double offset = dif.TotalMilliseconds * (m_ItemsControlTimeBar.ActualWidth /(ShowDuration.TotalMilliseconds));


                foreach (var tbd in tb)
                {

                    // With an even cell count the shift adds half a cell, and with an odd count it
                    // is the plain offset. In the example above, six cells give -(153.3 + 50) =
                    // -203.3 px for every cell.
                    if ((NumOfCell % 2) == 0)
                    {

                        tbd.Offset = -(offset + cellWidth / 2);

                    }
                    else
                    {
                        tbd.Offset = -offset;
                    }


                }

                m_ItemsControlTimeBar.ItemsSource = tb;
            }
        }

        /// <summary>
        /// Hiding collapses all four jump buttons, but showing leaves them for
        /// UpdateCurrentDateTime to decide. The masks are used without null checks once the canvas
        /// exists.
        /// </summary>
        private void UpdateIsShowSelectRange()
        {

            if (m_CanvasSelectRange != null)
            {

                if (IsShowSelectRange)
                {
                    m_CanvasSelectRange.Visibility = System.Windows.Visibility.Visible;
                    m_RectangleSelectRangeLeftMask.Visibility = Visibility.Visible;
                    m_RectangleSelectRangeRightMask.Visibility = Visibility.Visible;
                }
                else
                {
                    m_CanvasSelectRange.Visibility = System.Windows.Visibility.Collapsed;
                    m_RectangleSelectRangeLeftMask.Visibility = Visibility.Collapsed;
                    m_RectangleSelectRangeRightMask.Visibility = Visibility.Collapsed;
                    m_ButtonSelectRangeMoveL_LeftSide.Visibility = System.Windows.Visibility.Collapsed;
                    m_ButtonSelectRangeMoveL_RightSide.Visibility = System.Windows.Visibility.Collapsed;
                    m_ButtonSelectRangeMoveR_LeftSide.Visibility = System.Windows.Visibility.Collapsed;
                    m_ButtonSelectRangeMoveR_RightSide.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// The merged bar and its label border switch together with IsShowTotalData.
        /// </summary>
        private void UpdateIsShowTotalData()
        {
           
            if (m_ItemsControlTotalBar != null)
            {

                if (IsShowTotalData)
                {
                    m_ItemsControlTotalBar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_ItemsControlTotalBar.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if (m_BorderDeviceName1!=null)
            {
                if (IsShowTotalData)
                {
                    m_BorderDeviceName1.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_BorderDeviceName1.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        
        }

        /// <summary>
        /// The device bar and its label border switch together with IsShowDeviceData.
        /// </summary>
        private void UpdateIsShowDeviceData()
        {
            
            if (m_ItemsControlBar != null)
            {

                if (IsShowDeviceData)
                {
                    m_ItemsControlBar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_ItemsControlBar.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
           
           
            if (m_BorderDeviceName != null)
            {

                if (IsShowDeviceData)
                {
                    m_BorderDeviceName.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_BorderDeviceName.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
           
        }

        /// <summary>
        /// This only changes visibility; the cells are built by UpdateTimeBar.
        /// </summary>
        private void UpdateIsShowTimeGrid()
        {
            if (m_ItemsControlTimeBar != null)
            {

                if (IsShowTimeGrid)
                {
                    m_ItemsControlTimeBar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    m_ItemsControlTimeBar.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }


        /// <summary>
        /// Builds the merged bar for all entries. Null or empty data returns early and leaves the
        /// previous items in place. m_ItemsControlTotalBar is used without a null check, so the
        /// template must be applied first.
        /// </summary>
        private void UpdateTotalData()
        {
            if (TotalDeviceData1 == null)
                return;

            if (TotalDeviceData1.Count ==0)
                return;

            // With a single entry there is nothing to merge, so its clipped segments go straight
            // to BuildShowDataList.
            if (TotalDeviceData1.Count <= 1)
            {
                m_ItemsControlTotalBar.ItemsSource=BuildShowDataList(ClipBufferShowData(TotalDeviceData1.First()));
                return;
            }

            try
            {
                // Each clipped segment goes into a new BufferShowData. The End changes made while
                // merging then land on these new instances, not on the objects held in
                // TotalDeviceData1.
                List<BufferShowData> ll = new List<BufferShowData>();
                for (int xx = 0; xx < TotalDeviceData1.Count; xx++)
                {
                    List<BufferShowData> cl = ClipBufferShowData(TotalDeviceData1.ElementAt(xx).Value);

                    foreach (var oo in cl)
                    {
                        ll.Add(new BufferShowData(oo));
                    }

                }


                // When no device has a segment in the window, the bar still gets one idle segment
                // that spans the whole window.
                if (ll.Count <= 0)
                {
                    m_ItemsControlTotalBar.ItemsSource = BuildShowDataList(new List<BufferShowData>());
                    return;
                }




                // The sort uses BufferShowData's own comparison, and the merge below depends on
                // that order.
                ll.Sort();

                List<BufferShowData> nl = new List<BufferShowData>();

                nl.Add(ll.First());

                int startIndex = 0;
                int endIndex = 0;
                // A segment whose Begin falls inside an already merged segment extends that one,
                // but only when its End is not inside any merged segment. Otherwise it is added as
                // a new segment. Example: 10:00-10:05, 10:03-10:08 and 10:20-10:25 become
                // 10:00-10:08 and 10:20-10:25.
                for (int i = 1; i < ll.Count; i++)
                {
                    startIndex = nl.FindIndex(p => (p.Begin <= ll[i].Begin && ll[i].Begin <= p.End));
                    if (startIndex > -1)
                    {
                        endIndex = nl.FindIndex(p => (p.Begin <= ll[i].End && ll[i].End <= p.End));
                        if (endIndex == -1)
                        {


                            nl[startIndex].End = ll[i].End;


                        }


                    }
                    else
                    {



                        nl.Add(ll[i]);
                    }

                }


                if (nl.Count > 0)
                {
                    m_ItemsControlTotalBar.ItemsSource = BuildShowDataList(nl);
                }

            }
            catch (Exception e1)
            {
                // An exception during merging is only traced, and the bar keeps its previous
                // items.
                Trace.WriteLine(e1.Message);
            }

        }


    

        /// <summary>
        /// Keeps segments that overlap the open window: Begin before the right edge and End after
        /// the left edge. A segment that only touches an edge is dropped. Segments are not trimmed
        /// here; BuildShowDataList does that.
        /// </summary>
        List<BufferShowData> ClipBufferShowData(List<BufferShowData> data)
        {
             DateTime min=CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);
             DateTime max = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);

           return data.Where(oo => oo.Begin < max && oo.End > min).ToList<BufferShowData>();
        }

        /// <summary>
        /// Turns segments into display items with true for data and false for idle. It inserts idle
        /// gaps, trims to the window, and pads both ends, so the widths add up to the window. The
        /// input is expected in time order without overlaps.
        /// </summary>
        private List<ShowData> BuildShowDataList(List<BufferShowData> data)
        {
            List<ShowData> ret = new List<ShowData>();

            DateTime min = CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);
            DateTime max = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);

            foreach (BufferShowData bsd in data)
            {
              if (bsd.End<bsd.Begin)
              {
                  Trace.WriteLine(data.ToString());
              }
                // Any mismatch between the previous End (already trimmed) and this Begin becomes
                // an idle segment. Example: a window of 10:00-10:05 with 09:58-10:01 and
                // 10:02-10:07 gives data 10:00-10:01, idle 10:01-10:02 and data 10:02-10:05.
                if (ret.Count > 0 && ret.Last<ShowData>().End != bsd.Begin)
                {
                    ShowData rr = new ShowData(ret.Last<ShowData>().End, bsd.Begin, false);
                    CalcWidth(rr);
                   
                    ret.Add(rr);


                
                }

                ShowData nbsd = new ShowData(bsd, true);

                // Trimming happens on the new ShowData, so the BufferShowData passed in keeps its
                // own times.
                if (nbsd.Begin < min)
                {
                    nbsd.Begin = min;
                }

                if (nbsd.End > max)
                {
                    nbsd.End = max;
                }

                CalcWidth(nbsd);
                ret.Add(nbsd);
            }

            if (ret.Count > 0)
            {
                // Idle padding fills from the left edge to the first item and from the last item
                // to the right edge, so at 0.002 px per ms a 1-minute pad is 120 px wide.
                if (ret.First<ShowData>().Begin > min)
                {
                    ShowData n1 = new ShowData(min, ret.First<ShowData>().Begin, false);
                    CalcWidth(n1);
                    // Insert idle data
                    ret.Insert(0, n1);
                }
                if (ret.Last<ShowData>().End < max)
                {
                    // Add idle data
                    ShowData n1 = new ShowData(ret.Last<ShowData>().End, max, false);
                    CalcWidth(n1);
                    ret.Add(n1);
                }
            }
            else
            {
                // With no segments, the whole window is one idle item.
                ShowData n1 = new ShowData(min, max, false);
                CalcWidth(n1);
                ret.Add(n1);
            }
         
            return ret;

        }
        /// <summary>
        /// Width is the span in milliseconds times m_MinUnit. A negative span is only traced and
        /// keeps its negative width.
        /// </summary>
        private void CalcWidth(ShowData data)
        {
            TimeSpan ts = data.End - data.Begin;
            data.ShowWidth = ts.TotalMilliseconds * m_MinUnit;
            if (data.ShowWidth < 0)
            {
                Trace.WriteLine("data.ShowWidth < 0 " + data.ToString());
            }
        }

    }
}
