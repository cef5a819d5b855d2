/*
 * Draws a scrollable time ruler and a row of recorded and gap segments for playback, centred on
 * CurrentDateTime and spanning ShowDuration. Property callbacks, OnApplyTemplate and every arrange
 * pass all lead to UpdateCurrentDateTime and UpdateRecordDatas. Those two methods rebuild plain
 * lists and hand them as ItemsSource to the two ItemsControls taken from the template. Both
 * methods write CurrentDateTimeMax and CurrentDateTimeMin as the visible window, CurrentDateTime
 * plus or minus half of ShowDuration. The mouse wheel and left-button dragging move
 * CurrentDateTime, and nothing is drawn until OnApplyTemplate has found the template parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Collections.Specialized;
using System.Windows.Documents;
using System.ComponentModel;

namespace QEagleEyesPlaybackCommon.UI
{
    /// <summary>
    /// Templated control: its look comes from the default style, whose template must supply the two
    /// ItemsControls named PART_ItemsControlTimeBar and PART_ItemsControlRecordBar.
    /// </summary>
    public class CQEagleEyesBar : Control
    {
        #region 公开事件

        /// <summary>
        /// 开始拖动
        /// </summary>
        public static readonly RoutedEvent DragBeginEvent = EventManager.RegisterRoutedEvent
        (
            "OnDragBegin",
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(CQEagleEyesBar)
        );

        /// <summary>
        /// Direct routing means only handlers attached to this bar itself are called. OnMouseDown
        /// raises it after it has captured the mouse and set IsDrag.
        /// </summary>
        public event RoutedEventHandler OnDragBegin
        {
            add { AddHandler(DragBeginEvent, value); }
            remove { RemoveHandler(DragBeginEvent, value); }
        }


        /// <summary>
        /// 结束拖动
        /// </summary>
        public static readonly RoutedEvent DragEndEvent = EventManager.RegisterRoutedEvent
        (
            "OnDragEnd",
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(CQEagleEyesBar)
        );

        /// <summary>
        /// OnMouseUp raises this before it clears IsDrag, so handlers still read IsDrag as true.
        /// </summary>
        public event RoutedEventHandler OnDragEnd
        {
            add { AddHandler(DragEndEvent, value); }
            remove { RemoveHandler(DragEndEvent, value); }
        }



        #endregion

        #region 静态初始化

        /// <summary>
        /// Points the default style key at this type, so WPF looks up the style and template keyed
        /// by CQEagleEyesBar in the theme resources.
        /// </summary>
        static CQEagleEyesBar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata
            (
                typeof(CQEagleEyesBar),
                new FrameworkPropertyMetadata(typeof(CQEagleEyesBar))
            );
        }

        #endregion

        #region 依赖属性

        /// <summary>
        /// 最大日期
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DateTime MaximumDateTime
        {
            get { return (DateTime)GetValue(MaximumDateTimeProperty); }
            set { SetValue(MaximumDateTimeProperty, value); }
        }

        /// <summary>
        /// 最大日期 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty MaximumDateTimeProperty = DependencyProperty.Register
        (
            "MaximumDateTime",
            typeof(DateTime),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                DateTime.MaxValue,
                MaximumDateTimePropertyChange
            )
        );

        /// <summary>
        /// 最大日期 - 绑定回调
        /// </summary>
        private static void MaximumDateTimePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Changing the upper bound does not re-clamp CurrentDateTime against the new value;
            // the callback only rebuilds both rows for the current time.
            CQEagleEyesBar control = obj as CQEagleEyesBar;

            control.UpdateCurrentDateTime();
            control.UpdateRecordDatas();
        }



        /// <summary>
        /// 最小日期
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DateTime MinimumDateTime
        {
            get { return (DateTime)GetValue(MinimumDateTimeProperty); }
            set { SetValue(MinimumDateTimeProperty, value); }
        }

        /// <summary>
        /// 最小日期 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty MinimumDateTimeProperty = DependencyProperty.Register
        (
            "MinimumDateTime",
            typeof(DateTime),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                DateTime.MinValue,
                MinimumDateTimePropertyChange
            )
        );

        /// <summary>
        /// 最小日期 - 绑定回调
        /// </summary>
        private static void MinimumDateTimePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // As with the maximum, the callback only redraws and does not clamp CurrentDateTime.
            CQEagleEyesBar control = obj as CQEagleEyesBar;

            control.UpdateCurrentDateTime();
            control.UpdateRecordDatas();

        }



        /// <summary>
        /// 当前日期
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DateTime CurrentDateTime
        {
            // The default is DateTime.Now, read once when the type's static fields are
            // initialised, so every instance without a set value starts at that same moment.
            get { return (DateTime)GetValue(CurrentDateTimeProperty); }
            set { SetValue(CurrentDateTimeProperty, value); }
        }

        /// <summary>
        /// 当前日期 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeProperty = DependencyProperty.Register
        (
            "CurrentDateTime",
            typeof(DateTime),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                DateTime.Now,
                CurrentDateTimePropertyChange
            )
        );

        /// <summary>
        /// 当前日期 - 绑定回调
        /// </summary>
        private static void CurrentDateTimePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Clamping writes the property again, which re-enters this callback with the in-range
            // value. That nested call does the redraw, and the return skips a second one. Example:
            // with Minimum 08:00 and a value of 07:59, the property becomes 08:00 and the nested
            // call redraws at 08:00.
            CQEagleEyesBar control = obj as CQEagleEyesBar;


            if (control.CurrentDateTime < control.MinimumDateTime)
            {
                control.CurrentDateTime = control.MinimumDateTime;
                return;
            }

            if (control.CurrentDateTime > control.MaximumDateTime)
            {
                control.CurrentDateTime = control.MaximumDateTime;
                return;
            }

            control.UpdateCurrentDateTime();
            control.UpdateRecordDatas();
        }



        /// <summary>
        /// 时间刻度单位
        /// </summary>
        [Category("CQEagleEyesBar")]
        public TimeScaleModes TimeScaleMode
        {
            // The metadata gives no default, so the value starts as the enum's zero value, Hour.
            get { return (TimeScaleModes)GetValue(TimeScaleModeProperty); }
            set { SetValue(TimeScaleModeProperty, value); }
        }

        /// <summary>
        /// 时间刻度单位 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty TimeScaleModeProperty = DependencyProperty.Register
        (
            "TimeScaleMode",
            typeof(TimeScaleModes),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                TimeScaleModePropertyChange
            )
        );

        /// <summary>
        /// 时间刻度单位 - 绑定回调
        /// </summary>
        private static void TimeScaleModePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CQEagleEyesBar control = obj as CQEagleEyesBar;
            // Before the control is loaded, OnApplyTemplate applies the templates for the current
            // mode, so this callback only acts afterwards.
            if (control.IsLoaded)
            {
                control.UpdateTimeScaleMode();
            }
        }



        /// <summary>
        /// 显示范围时间
        /// </summary>
        [Category("CQEagleEyesBar")]
        public TimeSpan ShowDuration
        {
            // The default window is ten hours. Every pixel-per-time ratio in the drawing and drag
            // code divides by this span's milliseconds.
            get { return (TimeSpan)GetValue(ShowDurationProperty); }
            set { SetValue(ShowDurationProperty, value); }
        }

        /// <summary>
        /// 显示范围时间 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty ShowDurationProperty = DependencyProperty.Register
        (
            "ShowDuration",
            typeof(TimeSpan),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                new TimeSpan(10, 0, 0), 
                ShowDurationPropertyChange
            )
        );

        /// <summary>
        /// 显示范围时间 - 绑定回调
        /// </summary>
        private static void ShowDurationPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CQEagleEyesBar control = obj as CQEagleEyesBar;
            // Before load, the redraw in ArrangeOverride picks up the new span instead.
            if (control.IsLoaded)
            {
                control.UpdateShowDuration();
            }
        }



        /// <summary>
        /// 当前最大时间
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DateTime CurrentDateTimeMax
        {
            // This is an output: both update methods overwrite it on every redraw with
            // CurrentDateTime plus half of ShowDuration, so a value set from outside lasts only
            // until the next redraw.
            get { return (DateTime)GetValue(CurrentDateTimeMaxProperty); }
            set { SetValue(CurrentDateTimeMaxProperty, value); }
        }

        /// <summary>
        /// 当前最大时间 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeMaxProperty = DependencyProperty.Register
        (
            "CurrentDateTimeMax",
            typeof(DateTime),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                DateTime.MaxValue 
            )
        );



        /// <summary>
        /// 当前最小时间
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DateTime CurrentDateTimeMin
        {
            // This is an output: both update methods overwrite it on every redraw with
            // CurrentDateTime minus half of ShowDuration.
            get { return (DateTime)GetValue(CurrentDateTimeMinProperty); }
            set { SetValue(CurrentDateTimeMinProperty, value); }
        }

        /// <summary>
        /// 当前最小时间 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty CurrentDateTimeMinProperty = DependencyProperty.Register
        (
            "CurrentDateTimeMin",
            typeof(DateTime),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                DateTime.MinValue
            )
        );



        /// <summary>
        /// 是否正在拖拽
        /// </summary>
        [Category("CQEagleEyesBar")]
        public bool IsDrag
        {
            // OnMouseDown sets this and OnMouseUp clears it; OnMouseMove scrolls only while it is
            // true.
            get { return (bool)GetValue(IsDragProperty); }
            set { SetValue(IsDragProperty, value); }
        }

        /// <summary>
        /// 是否正在拖拽 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty IsDragProperty = DependencyProperty.Register
        (
            "IsDrag",
            typeof(bool),
            typeof(CQEagleEyesBar)
        );



        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate TimeBarHourDataTempate
        {
            // UpdateTimeScaleMode gives this to the time-bar ItemsControl in Hour mode; its items
            // are TimeBarData.
            get { return (DataTemplate)GetValue(TimeBarHourDataTempateProperty); }
            set { SetValue(TimeBarHourDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty TimeBarHourDataTempateProperty = DependencyProperty.Register
        (
            "TimeBarHourDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );



        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate TimeBarMinDataTempate
        {
            // UpdateTimeScaleMode gives this to the time-bar ItemsControl in Min mode.
            get { return (DataTemplate)GetValue(TimeBarMinDataTempateProperty); }
            set { SetValue(TimeBarMinDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty TimeBarMinDataTempateProperty = DependencyProperty.Register
        (
            "TimeBarMinDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );



        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate TimeBarSecDataTempate
        {
            // UpdateTimeScaleMode gives this to the time-bar ItemsControl in Sec mode.
            get { return (DataTemplate)GetValue(TimeBarSecDataTempateProperty); }
            set { SetValue(TimeBarSecDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty TimeBarSecDataTempateProperty = DependencyProperty.Register
        (
            "TimeBarSecDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );




        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate RecordBarHourDataTempate
        {
            // UpdateTimeScaleMode gives this to the record-bar ItemsControl in Hour mode; its
            // items are CQRecordBarData.
            get { return (DataTemplate)GetValue(RecordBarHourDataTempateProperty); }
            set { SetValue(RecordBarHourDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty RecordBarHourDataTempateProperty = DependencyProperty.Register
        (
            "RecordBarHourDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );




        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate RecordBarMinDataTempate
        {
            // UpdateTimeScaleMode gives this to the record-bar ItemsControl in Min mode.
            get { return (DataTemplate)GetValue(RecordBarMinDataTempateProperty); }
            set { SetValue(RecordBarMinDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty RecordBarMinDataTempateProperty = DependencyProperty.Register
        (
            "RecordBarMinDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );



        /// <summary>
        /// 时间模板
        /// </summary>
        [Category("CQEagleEyesBar")]
        public DataTemplate RecordBarSecDataTempate
        {
            // UpdateTimeScaleMode gives this to the record-bar ItemsControl in Sec mode.
            get { return (DataTemplate)GetValue(RecordBarSecDataTempateProperty); }
            set { SetValue(RecordBarSecDataTempateProperty, value); }
        }

        /// <summary>
        /// 时间模板 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty RecordBarSecDataTempateProperty = DependencyProperty.Register
        (
            "RecordBarSecDataTempate",
            typeof(DataTemplate),
            typeof(CQEagleEyesBar)
        );



        /// <summary>
        /// 录像数据
        /// </summary>
        [Category("CQEagleEyesBar")]
        public ObservableCollection<ObservableCollection<CQTimeRangeData>> RecordDatas
        {
            // UpdateRecordDatas draws only the first inner collection. A change to the outer list
            // or to any inner list still triggers a redraw.
            get { return (ObservableCollection<ObservableCollection<CQTimeRangeData>>)GetValue(RecordDatasProperty); }
            set { SetValue(RecordDatasProperty, value); }
        }

        /// <summary>
        /// 录像数据 - 依赖属性
        /// </summary>
        public static readonly DependencyProperty RecordDatasProperty = DependencyProperty.Register
        (
            "RecordDatas",
            typeof(ObservableCollection<ObservableCollection<CQTimeRangeData>>),
            typeof(CQEagleEyesBar),
            new PropertyMetadata
            (
                RecordDatasPropertyChange
            )
        );

        /// <summary>
        /// 录像数据 - 绑定回调
        /// </summary>
        private static void RecordDatasPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            CQEagleEyesBar control = obj as CQEagleEyesBar;
            // Handlers are attached at once; drawing waits until the template parts exist.
            control.UpdateRecordDatas1();
        }

        /// <summary>
        /// Subscribes to the outer collection and to each inner collection present now, then
        /// redraws. Inner collections added later get their handler in
        /// RecordDatas_CollectionChanged. A null value only redraws, which clears the record bar.
        /// </summary>
        private void UpdateRecordDatas1()
        {
            if (RecordDatas != null)
            {
                RecordDatas.CollectionChanged += new NotifyCollectionChangedEventHandler(RecordDatas_CollectionChanged);
                foreach (ObservableCollection<CQTimeRangeData> ele in RecordDatas)
                {
                    ele.CollectionChanged += new NotifyCollectionChangedEventHandler(oo_CollectionChanged);
                }
            }
            UpdateRecordDatas();
        }

        /// <summary>
        /// Only e.NewItems is inspected, so inner collections that arrive by Add or Replace get a
        /// handler. Every change, Reset included, ends in a redraw.
        /// </summary>
        private void RecordDatas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ObservableCollection<CQTimeRangeData> ele in e.NewItems)
                {
                    ele.CollectionChanged += new NotifyCollectionChangedEventHandler(oo_CollectionChanged);
                }
            }

            UpdateRecordDatas();
        }

        /// <summary>
        /// Any change inside an inner collection redraws, including collections after the first,
        /// which is the only one drawn.
        /// </summary>
        void oo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRecordDatas();
        }
        

        #endregion

        #region 内部属性
        #endregion


        #region 构造函数

        /// <summary>
        /// Nothing is set up here; the visual parts are found in OnApplyTemplate and the lists are
        /// filled by the update methods.
        /// </summary>
        public CQEagleEyesBar()
        {
        }

        #endregion

        #region 内部变量
        /// <summary>
        /// 显示时间条的ItemsControl
        /// </summary>
        private ItemsControl m_ItemsControlTimeBar = null;

        /// <summary>
        /// Record-bar part. It stays null until OnApplyTemplate finds PART_ItemsControlRecordBar,
        /// and UpdateRecordDatas returns early while it is null.
        /// </summary>
        private ItemsControl m_ItemsControlRecordBar = null;

        /// <summary>
        /// 上一次鼠标位置
        /// </summary>
        private Point m_LastPoint = new Point();
        #endregion


        #region 公开方法

        /// <summary>
        /// Runs whenever the template is applied. The templates and ticks are set here, and
        /// ArrangeOverride fills the record bar.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


            // Both parts must exist in the template as ItemsControl. The update methods
            // draw nothing while these fields are null.
            m_ItemsControlTimeBar = GetTemplateChild("PART_ItemsControlTimeBar") as ItemsControl;
            m_ItemsControlRecordBar = GetTemplateChild("PART_ItemsControlRecordBar") as ItemsControl;


            // This call must follow the part lookups, because UpdateTimeScaleMode uses both fields
            // without checking them.
            UpdateTimeScaleMode();
            UpdateCurrentDateTime();
        }

        /// <summary>
        /// Cell and segment widths come from ActualWidth, so both rows are rebuilt on every arrange
        /// pass and resizing the control rescales them.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Size ret = base.ArrangeOverride(arrangeBounds);
            UpdateCurrentDateTime();
            UpdateRecordDatas();
            return ret;
        }


        #endregion

        #region 内部方法
        /// <summary>
        /// Turns the first inner record list into an ordered row of segments across the visible
        /// window. Gap segments get no Color and recorded segments get the fixed brush, and each
        /// segment carries a pixel Width. If RecordDatas is null or empty, result stays null.
        /// </summary>
        private void UpdateRecordDatas()
        {
            List<CQRecordBarData> result = null;

            if (m_ItemsControlRecordBar == null)
            {
                return;
            }

            // Drawing is skipped when CurrentDateTime sits at either DateTime extreme, where
            // adding or subtracting half the window would leave DateTime's range. The single |
            // evaluates both tests.
            if ((CurrentDateTime == DateTime.MinValue) | (CurrentDateTime == DateTime.MaxValue))
            {
                return;
            }

            if (RecordDatas != null)
            {
                if (RecordDatas.Count > 0)
                {
                    //记录条宽
                    double recordBarWidth = m_ItemsControlRecordBar.ActualWidth / ShowDuration.TotalMilliseconds;
                    // recordBarWidth, computed just above, is pixels per millisecond. A 1000 px
                    // bar over 10 h gives 1000 / 36,000,000, so one hour is 100 px.
                    result = new List<CQRecordBarData>();

                    //过期录像时间条范围
                    CurrentDateTimeMax = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);
                    CurrentDateTimeMin = CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);


                    // Only this first inner collection feeds the row; its items are filtered to
                    // those overlapping the window and ordered by Begin.
                    ObservableCollection<CQTimeRangeData> orignalDatas = RecordDatas[0];

                    //只取有时间交集的录像数据
                    //有交集的要么包含最左端、最右端或者包含最左端和最右端。
                    var range = orignalDatas.Where(x => x.Begin < CurrentDateTimeMax && x.End > CurrentDateTimeMin).OrderBy(x=>x.Begin);

                    // This fixed colour goes only on recorded segments; gap segments never set
                    // Color.
                    Color CLR = new Color();
                    CLR.R = 96;
                    CLR.G = 173;
                    CLR.B = 212;
                    CLR.A = 255;

                    // Because range is ordered by Begin, each step appends after the previous
                    // segment's End. Example: with window 07:00–17:00, records 08:00–09:00 and
                    // 10:00–11:00, and a bar 1000 px wide, the first pass adds gap 07:00–08:00 and
                    // record 08:00–09:00. The second pass adds gap 09:00–10:00 and record
                    // 10:00–11:00, each 100 px.
                    for (int i = 0; i < range.Count(); i++)
                    {
                        CQRecordBarData data = null;

                        if (result.Count > 0)
                        {
                            //如果前面有数据
                            if (range.ElementAt(i).Begin != result.Last().End)
                            {
                                // The gap runs from the previous segment's End to this record's
                                // Begin; records that touch exactly add no gap.
                                data = new CQRecordBarData();
                                data.Begin = result.Last().End;
                                data.End = range.ElementAt(i).Begin;
                                data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                result.Add(data);
                            }

                            // Records after the first keep their own Begin and End, with no
                            // clipping to CurrentDateTimeMax.
                            data = new CQRecordBarData();
                            data.Color = new SolidColorBrush(CLR);
                            data.Begin = range.ElementAt(i).Begin;
                            data.End = range.ElementAt(i).End;
                            data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                            result.Add(data);
                        }
                        else
                        {
                            // First record starting inside the window: a leading gap runs from the
                            // window's left edge to the record, then the record follows.
                            if (range.ElementAt(i).Begin >= CurrentDateTimeMin)
                            {
                                data = new CQRecordBarData();
                                data.Begin = CurrentDateTimeMin;
                                data.End = range.ElementAt(i).Begin;
                                data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                result.Add(data);

                                // A record ending exactly at CurrentDateTimeMax takes the else
                                // branch, which gives the same End.
                                if (range.ElementAt(i).End < CurrentDateTimeMax)
                                {
                                    data = new CQRecordBarData();
                                    data.Color = new SolidColorBrush(CLR);
                                    data.Begin = range.ElementAt(i).Begin;
                                    data.End = range.ElementAt(i).End;
                                    data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                    result.Add(data);
                                }
                                else
                                {
                                    data = new CQRecordBarData();
                                    data.Color = new SolidColorBrush(CLR);
                                    data.Begin = range.ElementAt(i).Begin;
                                    data.End = CurrentDateTimeMax;
                                    data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                    result.Add(data);
                                }
                            }
                            else
                            {
                                // First record already running at the left edge: there is no
                                // leading gap, its Begin becomes CurrentDateTimeMin, and its End
                                // becomes CurrentDateTimeMax if it runs past.
                                if (range.ElementAt(i).End > CurrentDateTimeMax)
                                {
                                    // A record covering the whole window becomes one segment whose
                                    // Width equals ShowDuration times pixels per millisecond, the
                                    // full ActualWidth.
                                    data = new CQRecordBarData();
                                    data.Color = new SolidColorBrush(CLR);
                                    data.Begin = CurrentDateTimeMin;
                                    data.End = CurrentDateTimeMax;
                                    data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                    result.Add(data);
                                }
                                else
                                {
                                    //包含两边的
                                    data = new CQRecordBarData();
                                    data.Color = new SolidColorBrush(CLR);
                                    data.Begin = CurrentDateTimeMin;
                                    data.End = range.ElementAt(i).End;
                                    data.Width = recordBarWidth * (data.End - data.Begin).TotalMilliseconds;
                                    result.Add(data);
                                }
                            }
                        }

                    }

                }
            }


            // A null result clears the record bar; otherwise the new list replaces the old items.
            m_ItemsControlRecordBar.ItemsSource = result;
        }


        /// <summary>
        /// Builds the tick cells for the visible window plus one shared Offset that slides the row
        /// under a fixed point. The cell length depends on TimeScaleMode. Nothing is touched while
        /// the time-bar part is missing or CurrentDateTime is at a DateTime extreme.
        /// </summary>
        private void UpdateCurrentDateTime()
        {
            if (m_ItemsControlTimeBar == null)
            {
                return;
            }

            if ((CurrentDateTime == DateTime.MinValue) | (CurrentDateTime == DateTime.MaxValue))
            {
                return;
            }



            List<TimeBarData> result = new List<TimeBarData>();
            // This is the same window UpdateRecordDatas uses, so both rows describe one time span.
            CurrentDateTimeMax = CurrentDateTime.AddTicks(ShowDuration.Ticks / 2);
            CurrentDateTimeMin = CurrentDateTime.AddTicks(-ShowDuration.Ticks / 2);

            switch (TimeScaleMode)
            {
                case TimeScaleModes.Hour:
                    {
                        // Hour mode uses cells two hours long.
                        TimeSpan timeBarWidth = TimeSpan.FromHours(2);
                        // currentIndex counts the cells in the window: 10 h / 2 h = 5.
                        int currentIndex = (int)(ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds); //当前时间条在数组 result 中的index
                        // w is one cell's pixel width: 1000 px / 5 = 200 px.
                        Double w = m_ItemsControlTimeBar.ActualWidth / (ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds);

                        // The row starts at the even hour at or before the left edge, so cells
                        // line up on 00, 02, 04 and so on; a left edge of 07:30 starts at 06:00.
                        Int32 hour = CurrentDateTimeMin.Hour;
                        if (hour % 2 > 0)
                            hour--;

                        var m = new DateTime(CurrentDateTimeMin.Year, CurrentDateTimeMin.Month, CurrentDateTimeMin.Day, hour, 0, 0);


                        // Cells are added until a start passes CurrentDateTimeMax. Each cell's
                        // Time and label are the hour in its middle. Example: window 07:30–17:30
                        // gives starts 06, 08, …, 16 and labels 07, 09, 11, 13, 15, 17.
                        for (var d = m; d <= CurrentDateTimeMax; d = d.AddHours(2))
                        {
                            TimeBarData data = new TimeBarData();
                            data.Width = w;
                            result.Add(data);
                            data.Time = d.AddHours(1);
                            data.Time_Str = data.Time.ToString("HH", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                        }

                        // The displacement is how far CurrentDateTime lies past the Time of cell
                        // currentIndex/2, converted to pixels. At 12:30 with 10 h over 1000 px,
                        // cell 2 has Time 11:00, and 1.5 h becomes 150 px.
                        TimeSpan displacement = CurrentDateTime - result[currentIndex / 2].Time;
                        Double displacement2 = displacement.TotalMilliseconds * (m_ItemsControlTimeBar.ActualWidth / ShowDuration.TotalMilliseconds);

                        // Every cell gets the same Offset, so the whole row shifts together. An
                        // even currentIndex shifts half a cell more; with currentIndex 5, each
                        // Offset is −150.
                        foreach (TimeBarData data in result)
                        {
                            if (currentIndex % 2 == 0)
                                data.Offset = -(displacement2 + w / 2);
                            else
                                data.Offset = -displacement2;
                        }
                    }
                    break;
                case TimeScaleModes.Min:
                    {
                        // Min mode uses cells fifteen minutes long; a 10 h window gives
                        // currentIndex 40 and, at 1000 px, w = 25 px.
                        TimeSpan timeBarWidth = TimeSpan.FromMinutes(15);
                        int currentIndex = (int)(ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds);

                        Double w = m_ItemsControlTimeBar.ActualWidth / (ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds);

                        // The left edge is floored to its quarter hour, so 07:38 starts at 07:30.
                        Int32 sec = CurrentDateTimeMin.Minute / 15;
                        sec *= 15;
                        DateTime minStart = new DateTime(CurrentDateTimeMin.Year, CurrentDateTimeMin.Month, CurrentDateTimeMin.Day, CurrentDateTimeMin.Hour, sec, 0);

                        // Cells run until one hour past CurrentDateTimeMax. Whole hours are
                        // labelled HH:mm with GridHeight 25; other quarters are labelled mm
                        // followed by m, with GridHeight 17.
                        for (var d = minStart; d <= CurrentDateTimeMax.AddHours(1); d = d.AddMinutes(15))
                        {
                            TimeBarData data = new TimeBarData();
                            data.Width = w;
                            result.Add(data);
                            data.Time = d;
                            if (data.Time.Minute == 0)
                            {
                                data.Time_Str = data.Time.ToString("HH:mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                data.GridHeight = 25;
                            }
                            else
                            {
                                data.Time_Str = data.Time.ToString("mm", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "m";
                                data.GridHeight = 17;
                            }
                        }

                        // The same offset rule as Hour mode applies, measured from the Time of
                        // cell currentIndex/2 plus 4 minutes.
                        TimeSpan displacement = CurrentDateTime - result[currentIndex / 2].Time.AddMinutes(4);
                        Double displacement2 = displacement.TotalMilliseconds * (m_ItemsControlTimeBar.ActualWidth / ShowDuration.TotalMilliseconds);

                        foreach (TimeBarData data in result)
                        {
                            if (currentIndex % 2 == 0)
                                data.Offset = -(displacement2 + w / 2);
                            else
                                data.Offset = -displacement2;
                        }
                    }
                    break;
                case TimeScaleModes.Sec:
                    {
                        // Sec mode uses cells ten seconds long. currentIndex is ShowDuration / 10
                        // s, so a one-minute window gives 6 and w = ActualWidth / 6.
                        TimeSpan timeBarWidth = TimeSpan.FromSeconds(10);
                        int currentIndex = (int)(ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds);

                        Double w = m_ItemsControlTimeBar.ActualWidth / (ShowDuration.TotalMilliseconds / timeBarWidth.TotalMilliseconds);

                        // The left edge is floored to its ten-second mark, so 12:00:27 starts at
                        // 12:00:20.
                        Int32 sec = CurrentDateTimeMin.Second / 10;
                        sec *= 10;
                        DateTime secStart = new DateTime(CurrentDateTimeMin.Year, CurrentDateTimeMin.Month, CurrentDateTimeMin.Day, CurrentDateTimeMin.Hour, CurrentDateTimeMin.Minute, sec);

                        // Cells run until one cell past CurrentDateTimeMax. At second 0 the label
                        // is the minute (mm) with GridHeight 30 and black text. Other cells show
                        // the second (ss) with GridHeight 25, and TextColor is not set.
                        for (var d = secStart; d <= CurrentDateTimeMax.AddSeconds(10); d = d.AddSeconds(10))
                        {
                            TimeBarData data = new TimeBarData();
                            data.Width = w;
                            result.Add(data);
                            data.Time = d;
                            if (data.Time.Second == 0)
                            {
                                data.Time_Str = data.Time.ToString("mm", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                data.GridHeight = 30;

                                data.TextColor = Brushes.Black;
                            }
                            else
                            {
                                data.Time_Str = data.Time.ToString("ss", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                                data.GridHeight = 25;
                            }
                        }

                        // The offset is measured from the Time of cell currentIndex/2 plus one
                        // second, using the same even and odd rule.
                        TimeSpan displacement = CurrentDateTime - result[currentIndex / 2].Time.AddSeconds(1);
                        Double displacement2 = displacement.TotalMilliseconds * (m_ItemsControlTimeBar.ActualWidth / ShowDuration.TotalMilliseconds);

                        foreach (TimeBarData data in result)
                        {
                            if (currentIndex % 2 == 0)
                                data.Offset = -(displacement2 + w / 2);
                            else
                                data.Offset = -displacement2;
                        }
                    }
                    break;
            }

            // A new list is assigned each time, so the ItemsControl regenerates all its cells.
            m_ItemsControlTimeBar.ItemsSource = result;
        }


        /// <summary>
        /// 鼠标滚轮
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel notch steps CurrentDateTime by one unit of the current scale. Positive
            // Delta steps forward, whatever its size. The property callback then clamps the value
            // and redraws. Hours and List share values with Hour and Sec, so they match these
            // cases.
            switch (TimeScaleMode)
            {
                case TimeScaleModes.Hour:
                    CurrentDateTime = CurrentDateTime.AddHours(e.Delta > 0 ? 1 : -1);
                    break;
                case TimeScaleModes.Min:
                    CurrentDateTime = CurrentDateTime.AddMinutes(e.Delta > 0 ? 1 : -1);
                    break;
                case TimeScaleModes.Sec:
                    // In Sec mode, holding Ctrl narrows the step to one millisecond.
                    bool a = ((Keyboard.Modifiers & ModifierKeys.Control) > 0);
                    if (a)
                    {
                        CurrentDateTime = CurrentDateTime.AddMilliseconds(e.Delta > 0 ? 1 : -1);
                    }
                    else
                    {
                        CurrentDateTime = CurrentDateTime.AddSeconds(e.Delta > 0 ? 1 : -1);
                    }
                   
                    break;
            }
        }

        /// <summary>
        /// Switches both rows to the templates of the current mode, then rebuilds the ticks. It
        /// uses both template parts without checking them, so it runs only after OnApplyTemplate. A
        /// null template property is assigned as it is.
        /// </summary>
        private void UpdateTimeScaleMode()
        {
            switch (TimeScaleMode)
            {
                case TimeScaleModes.Hour:
                    m_ItemsControlTimeBar.ItemTemplate = TimeBarHourDataTempate;
                    m_ItemsControlRecordBar.ItemTemplate = RecordBarHourDataTempate;
                   
                    break;
                case TimeScaleModes.Min:
                    m_ItemsControlTimeBar.ItemTemplate = TimeBarMinDataTempate;
                    m_ItemsControlRecordBar.ItemTemplate = RecordBarMinDataTempate;
                    break;
                case TimeScaleModes.Sec:
                    m_ItemsControlTimeBar.ItemTemplate = TimeBarSecDataTempate;
                    m_ItemsControlRecordBar.ItemTemplate = RecordBarSecDataTempate;
                    break;
            }
            // Only the ticks are rebuilt here; the record row keeps its items under the new
            // ItemTemplate.
            UpdateCurrentDateTime();
        }

        /// <summary>
        /// Both rows depend on the window length, so both are rebuilt.
        /// </summary>
        private void UpdateShowDuration()
        {
          
            UpdateCurrentDateTime();
            UpdateRecordDatas();
        }

        /// <summary>
        /// Only a left press starts a drag. Capturing the mouse keeps move and up events arriving
        /// while the pointer is outside the bar.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ButtonState == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
            {
                CaptureMouse();
                m_LastPoint = e.GetPosition(this);
                IsDrag = true;
                RaiseEvent(new RoutedEventArgs(DragBeginEvent));
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsDrag)
            {
                // x is the last point minus the current point, so dragging left moves time forward
                // and dragging right moves it back.
                Point point = e.GetPosition(this);

                // 计算偏移值
                double x = m_LastPoint.X - point.X;
                //不用Y值


                if (Math.Abs(x) > 0)
                {
                    //计算时间偏移值
                    Double msPerPixel = ShowDuration.TotalMilliseconds / this.ActualWidth;
                    // Example: 10 h over 1000 px is 36,000 ms per pixel, so a 5 px drag to the
                    // left adds 180,000 ms, three minutes.
                    Double msOffert = x * msPerPixel;
                    DateTime newDt = CurrentDateTime.AddMilliseconds(msOffert);
                    // A step that would leave the bounds is dropped rather than clamped, and
                    // m_LastPoint still moves, so that stretch of the drag has no effect.
                    if (newDt >= MinimumDateTime && newDt <= MaximumDateTime)
                    {
                        CurrentDateTime = newDt;
                    }

                    m_LastPoint = point;
                }
            }
        }

        /// <summary>
        /// Ends a drag only if one is running: the capture is released and DragEnd is raised before
        /// IsDrag becomes false.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (IsDrag)
            {
                ReleaseMouseCapture();
                RaiseEvent(new RoutedEventArgs(DragEndEvent));
                IsDrag = false;
            }
        }


        #endregion

        /// <summary>
        /// 时间刻度单位
        /// </summary>
        public enum TimeScaleModes
        {
            /// <summary>
            /// Two-hour cells labelled with the hour in their middle; a wheel notch moves one hour.
            /// </summary>
            Hour,
            /// <summary>
            /// Fifteen-minute cells with larger labels on whole hours; a wheel notch moves one
            /// minute.
            /// </summary>
            Min,
            /// <summary>
            /// Ten-second cells with the minute shown at second 0; a wheel notch moves one second,
            /// or one millisecond with Ctrl.
            /// </summary>
            Sec,
            /// <summary>
            /// 047's name for Hour.
            /// </summary>
            Hours = Hour,
            /// <summary>
            /// 047's list view shows one minute around the time, on the ten-second cells of Sec.
            /// </summary>
            List = Sec,
        }
    }
}
