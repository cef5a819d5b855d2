using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media;

#if REMOTEBACKUPCOMMON
namespace RemoteBackupCommon.UI
#elif MULTIPLAYBACKCOMMON
namespace MultiPlayBackCommon.UI
#else
namespace QEagleEyesPlaybackCommon.UI
#endif
{
    public class QCalendar : Control
    {
        #region wpf properties define

        public static DependencyProperty CurrentDateProperty; //dependency   property define

        public static DependencyProperty ShowTypeProperty;    //dependency   property define

        public static DependencyProperty ItemTemplaye_DayProperty;    //dependency   property define
        public static DependencyProperty ItemTemplaye_MonthProperty; //dependency   property define
        public static DependencyProperty ItemContainStyleProperty;//dependency   property define

        public static DependencyProperty SelectModeProperty;    //dependency   property define
        public static readonly RoutedEvent CurrentDateChangeEvent; //dependency   property define
        public static DependencyProperty DatePreviousVisibleProperty; //dependency   property define
        public static DependencyProperty DateNextVisibleProperty; //dependency   property define
        public static DependencyProperty ItemTemplate_ShowDateProperty; //dependency   property define
        public static DependencyProperty IsShowTodayProperty; //dependency   property define
        public static DependencyProperty BlockoutModeProperty;    //dependency   property define
        public static readonly RoutedEvent HeaderMouseDownEvent; //dependency   property define

        #endregion

        #region wpf properties

        [System.ComponentModel.Category("QCalendar")]
        public DataTemplate ItemTemplate_ShowDate
        {
            get { return (DataTemplate)GetValue(ItemTemplate_ShowDateProperty); }
            set { SetValue(ItemTemplate_ShowDateProperty, value); }
        }

        [System.ComponentModel.Category("QCalendar")]
        public Visibility DatePreviousVisible
        {
            set { SetValue(DatePreviousVisibleProperty, value); }
            get { return (Visibility)GetValue(DatePreviousVisibleProperty); }
        }

        [System.ComponentModel.Category("QCalendar")]
        public Visibility DateNextVisible
        {
            set { SetValue(DateNextVisibleProperty, value); }
            get { return (Visibility)GetValue(DateNextVisibleProperty); }
        }

        public event RoutedEventHandler OnCurrentDateChange
        {
            add { this.AddHandler(CurrentDateChangeEvent, value); }
            remove { this.RemoveHandler(CurrentDateChangeEvent, value); }
        }

        [System.ComponentModel.Category("QCalendar")]
        public SelectionMode SelectMode
        {
            get { return (SelectionMode)GetValue(SelectModeProperty); }
            set { this.SetValue(SelectModeProperty, value); }
        }

        public DataTemplate ItemTemplaye_Day
        {
            get { return (DataTemplate)GetValue(ItemTemplaye_DayProperty); }
            set { this.SetValue(ItemTemplaye_DayProperty, value); }
        }
        public DataTemplate ItemTemplaye_Month
        {
            get { return (DataTemplate)GetValue(ItemTemplaye_MonthProperty); }
            set { this.SetValue(ItemTemplaye_MonthProperty, value); }
        }
        public Style ItemContainStyle
        {
            get { return (Style)GetValue(ItemContainStyleProperty); }
            set { this.SetValue(ItemContainStyleProperty, value); }
        }

        [System.ComponentModel.Category("QCalendar")]
        public DateTime CurrentDate
        {
            get { return (DateTime)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

        private static void CurrentDatePropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = (QCalendar)obj;

            // Template parts are null until OnApplyTemplate runs. Changes made before then are
            // skipped, and OnApplyTemplate builds the grid itself through UpdateShowType.
            if (d != null &&
                null != d.m_RootCellName &&
                null != d.m_RootPanel)
            {
                DateTime oldDate = (DateTime)args.OldValue;
                DateTime newDate = (DateTime)args.NewValue;

                switch (d.ShowType)
                {
                    case ShowTypes.Day:
                        {
                            d.UpdateCurrentDate();
                        } break;
                    // Year view builds no cells, so a date change has nothing to redraw.
                    case ShowTypes.Year:
                        {

                        } break;
                    // The month grid shows a whole year, so it is rebuilt only when the year
                    // changes. A month change within the same year leaves the cells as they are.
                    case ShowTypes.Month:
                        {
                            if (newDate.Year != oldDate.Year)
                            {
                                d.UpdateCurrentDate();
                            }
                        } break;
                }
            }
        }

        [System.ComponentModel.Category("QCalendar")]
        public ShowTypes ShowType
        {
            get { return (ShowTypes)GetValue(ShowTypeProperty); }
            set { SetValue(ShowTypeProperty, value); }
        }

        private static void ShowTypePropertyChange(DependencyObject obj,
                                                   DependencyPropertyChangedEventArgs args)
        {
            var d = (QCalendar)obj;
            if (d != null &&
                null != d.m_RootCellName &&
                null != d.m_RootPanel)
            {
                // This clears and rebuilds the header row and the cell grid for the new view.
                d.UpdateShowType();
            }
        }

        [System.ComponentModel.Category("QCalendar")]
        public bool IsShowToday
        {
            get { return (bool)GetValue(IsShowTodayProperty); }
            set { SetValue(IsShowTodayProperty, value); }
        }
        private static void IsShowTodayPropertyChange(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = (QCalendar)obj;
            // UpdateIsShowToday walks m_RootPanel without a null check, so it only runs once the
            // control is loaded. Cells created later get IsToday in AddCell_Day.
            if (d != null && d.IsLoaded)
            {
                d.UpdateIsShowToday();
            }
        }

        [System.ComponentModel.Category("QCalendar")]
        public BlockoutModes BlockoutMode
        {
            get { return (BlockoutModes)GetValue(BlockoutModeProperty); }
            set { SetValue(BlockoutModeProperty, value); }
        }

        private static void BlockoutModePropertyChange(DependencyObject obj,
                                                       DependencyPropertyChangedEventArgs args)
        {
            var d = (QCalendar)obj;

            if (d != null)
            {
                d.UpdateBlockoutMode();
            }
        }

        #endregion

        [System.ComponentModel.Category("QCalendar")]
        public event RoutedEventHandler OnHeaderMouseDown
        {
            add { this.AddHandler(HeaderMouseDownEvent, value); }
            remove { this.RemoveHandler(HeaderMouseDownEvent, value); }
        }
        public QCalendar_BlockoutList Blockouts
        {
            get
            {
                return m_Blockouts;
            }
        }

        static QCalendar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(QCalendar),
                                                                      new FrameworkPropertyMetadata(typeof(QCalendar)));
            CurrentDateProperty = DependencyProperty.Register("CurrentDate", typeof(DateTime), typeof(QCalendar),
                                                              new PropertyMetadata(DateTime.Now,
                                                                                   CurrentDatePropertyChange));
            ShowTypeProperty = DependencyProperty.Register("ShowType", typeof(ShowTypes), typeof(QCalendar),
                                                            new PropertyMetadata(ShowTypes.Day, ShowTypePropertyChange));
            ItemTemplaye_DayProperty = DependencyProperty.Register("ItemTemplaye_Day", typeof(DataTemplate), typeof(QCalendar));
            ItemTemplaye_MonthProperty = DependencyProperty.Register("ItemTemplaye_Month", typeof(DataTemplate), typeof(QCalendar));
            ItemContainStyleProperty = DependencyProperty.Register("ItemContainStyle", typeof(Style), typeof(QCalendar));

            SelectModeProperty = DependencyProperty.Register("SelectMode", typeof(SelectionMode), typeof(QCalendar));
            CurrentDateChangeEvent = EventManager.RegisterRoutedEvent("OnCurrentDateChange",
                                                                      RoutingStrategy.Bubble,
                                                                      typeof(RoutedEventHandler), typeof(QCalendar));
            DatePreviousVisibleProperty = DependencyProperty.Register("DatePreviousVisible", typeof(Visibility), typeof(QCalendar),
                                                            new PropertyMetadata(Visibility.Visible));
            DateNextVisibleProperty = DependencyProperty.Register("DateNextVisible", typeof(Visibility), typeof(QCalendar),
                                                            new PropertyMetadata(Visibility.Visible));
            ItemTemplate_ShowDateProperty = DependencyProperty.Register("ItemTemplate_ShowDate", typeof(DataTemplate), typeof(QCalendar));
            IsShowTodayProperty = DependencyProperty.Register("IsShowToday", typeof(bool), typeof(QCalendar),
                                                              new PropertyMetadata(true, IsShowTodayPropertyChange));
            BlockoutModeProperty = DependencyProperty.Register("BlockoutMode", typeof(BlockoutModes), typeof(QCalendar),
                                                               new PropertyMetadata(BlockoutModes.None,
                                                                                    BlockoutModePropertyChange));
            HeaderMouseDownEvent = EventManager.RegisterRoutedEvent("OnHeaderMouseDown",
                                                                    RoutingStrategy.Bubble,
                                                                    typeof(RoutedEventHandler), typeof(QCalendar));
        }

        public QCalendar()
        {
            m_Blockouts = new QCalendar_BlockoutList(this);
            m_SelectedList = new List<QCalendarItem>();
        }

        /// <summary>
        /// Applies m_Blockouts to the cells now in the grid. It runs again after every rebuild in
        /// UpdateCurrentDate, because rebuilt cells start out enabled.
        /// </summary>
        public void UpdateBlockoutMode()
        {
            if (null == m_RootPanel)
            {
                return;
            }

            switch (BlockoutMode)
            {
                case BlockoutModes.None:
                    {
                        // With no blockout mode, every cell is enabled again, undoing an earlier
                        // mode.
                        foreach (FrameworkElement e in m_RootPanel.Children)
                        {
                            e.IsEnabled = true;
                        }
                    } break;
                case BlockoutModes.Normal:
                case BlockoutModes.Invert:
                case BlockoutModes.Normal_1:
                    {
                        foreach (FrameworkElement e in m_RootPanel.Children)
                        {
                            // Only cells whose DataContext is a date are matched; other children
                            // are left as they are.
                            if (e.DataContext is DateTime)
                            {
                                DateTime date = (DateTime)e.DataContext;
                                switch (this.ShowType)
                                {
                                    case ShowTypes.Day:
                                        {
                                            // Dates are compared without the time part, so a
                                            // blockout at any time of a day marks that whole day.
                                            int count= m_Blockouts.Count(x => x.Date == date.Date);
                                            // Normal_1 does not enable or disable anything. It
                                            // only marks days that have entries (IsHasSomething,
                                            // white text). Days without entries get black text,
                                            // unless they are selected.
                                            if (this.BlockoutMode == BlockoutModes.Normal_1)
                                            {
                                               
                                                if (count > 0 && e is QCalendarItem)
                                                {
                                                    QCalendarItem element = (QCalendarItem)e;
                                                    element.IsHasSomething = true;
                                                    element.Foreground = Brushes.White;
                                                }
                                                else
                                                {
                                                    QCalendarItem item = (QCalendarItem)e;
                                                    item.IsHasSomething = false;
                                                    if (item.IsSelected)
                                                    {
                                                    }
                                                    else
                                                    {
                                                        item.Foreground = Brushes.Black;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Normal disables days that have entries and enables
                                                // the rest. Invert does the opposite, so only days
                                                // with entries can be clicked.
                                                if (count > 0)
                                                {
                                                    e.IsEnabled = (BlockoutMode == BlockoutModes.Invert);
                                                }
                                                else
                                                {
                                                    e.IsEnabled = (BlockoutMode == BlockoutModes.Normal);
                                                }
                                            }
                                        } break;
                                    case ShowTypes.Month:
                                        {
                                            // In the month grid, one entry anywhere in a month
                                            // counts for the whole month cell.
                                            int count = m_Blockouts.Count(
                                                x=>x.Date.Year == date.Date.Year &&
                                                   x.Date.Month == date.Date.Month);
                                            if (count > 0)
                                            {
                                                e.IsEnabled = (BlockoutMode != BlockoutModes.Normal);
                                            }
                                            else
                                            {
                                                e.IsEnabled = (BlockoutMode != BlockoutModes.Invert);
                                            }
                                        } break;
                                }

                            }
                        }
                    } break;
                // Unknown modes leave the cells as they are.
                default:
                    return;
            }
        }
        private void UpdateIsShowToday()
        {
            // Every flag is cleared first, so a change of day or of IsShowToday leaves no stale
            // mark.
            foreach (QCalendarItem item in m_RootPanel.Children)
            {
                item.IsToday = false;
            }
            if (this.IsShowToday)
            {
                foreach (QCalendarItem item in m_RootPanel.Children)
                {
                    DateTime date = (DateTime)item.DataContext;
                    // DateTime.Now.Date drops the time, so this matches the midnight dates stored
                    // in the cells. Only the first match is marked.
                    if (date == DateTime.Now.Date)
                    {
                        item.IsToday = true;
                        break;
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            m_Layout = this.GetTemplateChild("PART_Layout") as Grid;

            // These parts are read before UpdateShowType, which needs both grids.
            m_RootPanel = this.GetTemplateChild("PART_Root") as UniformGrid;
            m_RootCellName = this.GetTemplateChild("PART_RootCellName") as UniformGrid;
            UpdateShowType();

            m_DatePrevious = this.GetTemplateChild("PART_DatePrevious") as FrameworkElement;
            // These parts are used without a null check, so the template must supply
            // PART_DatePrevious, PART_DateNext, PART_ShowDate and PART_Header.
            m_DatePrevious.PreviewMouseLeftButtonUp += m_DatePrevious_PreviewMouseLeftButtonUp;
            m_DateNext = this.GetTemplateChild("PART_DateNext") as FrameworkElement;
            m_DateNext.PreviewMouseLeftButtonUp += m_DateNext_PreviewMouseLeftButtonUp;

            m_ShowDate = this.GetTemplateChild("PART_ShowDate") as FrameworkElement;
            // This DataContext holds the date at the time the template is applied.
            m_ShowDate.DataContext = CurrentDate;
            m_ShowDate.PreviewMouseLeftButtonUp += m_ShowDate_PreviewMouseLeftButtonUp;

            m_Header = this.GetTemplateChild("PART_Header") as Border;
            m_Header.MouseDown += m_Header_MouseDown;

            base.OnApplyTemplate();
            // Blockouts are applied after the first build so the new cells reflect m_Blockouts.
            this.UpdateBlockoutMode();
        }

        private void m_Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses directly on the Border count; presses on elements inside the header are
            // ignored.
            if (e.OriginalSource == m_Header)
            {
                RoutedEventArgs args = new RoutedEventArgs(HeaderMouseDownEvent);
                this.RaiseEvent(args);
                // A handler can set Handled to stop the switch to the month view.
                if (!args.Handled)
                {
                    this.ShowType = ShowTypes.Month;
                }
            }
        }

        private void m_DateNext_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only the first click of a sequence moves the date, so a double click steps once.
            if (e.ClickCount == 1)
            {
                UpdateDateNext();
                // The event is raised after CurrentDate is changed, so handlers see the new date.
                this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
            }
        }

        private void m_DatePrevious_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                UpdateDatePrevious();
                this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
            }
        }

        private void m_ShowDate_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.ShowType = ShowTypes.Month;
            }

        }

        private void UpdateDatePrevious()
        {
            switch (this.ShowType)
            {
                case ShowTypes.Day:
                    {
                        // AddMonths clamps the day: Mar 31 goes to Feb 28 or 29.
                        CurrentDate = CurrentDate.AddMonths(-1);
                    } break;
                case ShowTypes.Year:
                    {

                    } break;
                case ShowTypes.Month:
                    {
                        // In the month grid, previous and next step by a whole year.
                        CurrentDate = CurrentDate.AddYears(-1);
                    } break;
            }
        }
        private void UpdateDateNext()
        {
            switch (this.ShowType)
            {
                case ShowTypes.Day:
                    {
                        CurrentDate = CurrentDate.AddMonths(1);
                    } break;
                case ShowTypes.Year:
                    {

                    } break;
                case ShowTypes.Month:
                    {
                        CurrentDate = CurrentDate.AddYears(1);
                    } break;
            }
        }

        /// <summary>
        /// Builds one day cell from ItemTemplaye_Day. Any exception, for example a missing
        /// template, is traced and the cell is skipped, so the grid can have fewer than 42 cells.
        /// </summary>
        private void AddCell_Day(DateTime date)
        {
            try
            {
                DependencyObject obj = ItemTemplaye_Day.LoadContent();

                QCalendarItem element = new QCalendarItem();
                element.Style = this.ItemContainStyle;
                element.DataContext = date;
                element.Content = obj;
                element.PreviewMouseLeftButtonDown += element_PreviewMouseLeftButtonDown;

                m_RootPanel.Children.Add(element);

                // The cell for CurrentDate starts selected and is recorded in m_SelectedList, so
                // later single selection can clear it.
                if (date == this.CurrentDate.Date)
                {
                    element.IsSelected = true;
                    m_SelectedList.Add(element);
                }
                if (false == element.IsSelected && false == element.IsHasSomething)
                {
                    // Days outside the shown month are greyed out. Selected or marked cells keep
                    // the colour their style gives them.
                    element.Foreground = date.Month == CurrentDate.Month ? Brushes.Black : Brushes.Gray;
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(date.ToString());
                }

                if (this.IsShowToday)
                {
                    if (date == DateTime.Now.Date)
                    {
                        element.IsToday = true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Same as AddCell_Day, but it places the cell at an index, used for the leading days.
        /// Exceptions here are not caught.
        /// </summary>
        private void InsertCell_Day(int index, DateTime date)
        {
            DependencyObject obj = ItemTemplaye_Day.LoadContent();

            QCalendarItem element = new QCalendarItem();
            element.Style = ItemContainStyle;
            element.DataContext = date;
            element.Content = obj;
            element.PreviewMouseLeftButtonDown += element_PreviewMouseLeftButtonDown;

            m_RootPanel.Children.Insert(index, element);

            if (date == this.CurrentDate.Date)
            {
                element.IsSelected = true;
                m_SelectedList.Add(element);
            }

            if (false == element.IsSelected && false == element.IsHasSomething)
            {
                element.Foreground = (date.Month == CurrentDate.Month) ? Brushes.Black : Brushes.Gray;
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(date.ToString());
            }
        }

        #region cell select changed
        private void SelectChange_Day(QCalendarItem item)
        {
            switch (this.SelectMode)
            {
                case SelectionMode.Single:
                    {
                        foreach (QCalendarItem i in m_SelectedList)
                        {
                            i.IsSelected = false;
                        }
                        m_SelectedList.Clear();

                        item.IsSelected = true;
                        m_SelectedList.Add(item);

                        DateTime selectedDate = (DateTime)item.DataContext;
                        // The change event fires only when the date actually differs, so clicking
                        // the selected day again raises nothing.
                        if (this.CurrentDate != selectedDate)
                        {
                            this.CurrentDate = selectedDate;
                            this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
                        }
                    } break;
                case SelectionMode.Multiple:
                    {
                        // Multiple mode only sets the flag and does not add the item to
                        // m_SelectedList, so a later single or extended click will not clear it.
                        item.IsSelected = true;
                        this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
                    } break;
                case SelectionMode.Extended:
                    {
                        // Here the event is raised before the selection changes.
                        this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
                        // Only the left Ctrl and left Shift keys are checked.
                        if (Keyboard.IsKeyDown(Key.LeftCtrl))
                        {
                            item.IsSelected = true;
                            m_SelectedList.Add(item);
                        }
                        else if (Keyboard.IsKeyDown(Key.LeftShift))
                        {
                            int selectIndex = m_RootPanel.Children.IndexOf(item);
                            int firstIndex = 0, lastIndex = 0;
                            if (m_SelectedList.Count > 0)
                            {
                                // The last item added is the anchor for ranges going forward. The
                                // first item added bounds ranges going backward.
                                firstIndex = m_RootPanel.Children.IndexOf(m_SelectedList.Last());
                                lastIndex = m_RootPanel.Children.IndexOf(m_SelectedList.First());

                                // The range runs from the anchor to the clicked cell, both
                                // included. Cells already in the list are added again, so an item
                                // can appear more than once.
                                if (selectIndex >= firstIndex)
                                {
                                    for (int i = firstIndex; i < selectIndex + 1; i++)
                                    {
                                        ((QCalendarItem)m_RootPanel.Children[i]).IsSelected = true;
                                        m_SelectedList.Add((QCalendarItem)m_RootPanel.Children[i]);
                                    }
                                }
                                else if (lastIndex > selectIndex)
                                {
                                    for (int i = selectIndex; i < lastIndex + 1; i++)
                                    {
                                        ((QCalendarItem)m_RootPanel.Children[i]).IsSelected = true;
                                        m_SelectedList.Add((QCalendarItem)m_RootPanel.Children[i]);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (QCalendarItem elmentItem in m_SelectedList)
                            {
                                elmentItem.IsSelected = false;
                            }
                            m_SelectedList.Clear();
                            item.IsSelected = true;
                            m_SelectedList.Add(item);
                        }
                    } break;
            }
        }

        /// <summary>
        /// Picking a month sets CurrentDate to that cell's date and returns to the day view, which
        /// rebuilds the grid for that month.
        /// </summary>
        private void SelectChange_Month(QCalendarItem item)
        {
            item.IsSelected = true;
            CurrentDate = (DateTime)item.DataContext;
            this.ShowType = ShowTypes.Day;
        }
        #endregion

        private void element_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            QCalendarItem item = sender as QCalendarItem;
            switch (ShowType)
            {
                case ShowTypes.Day:
                    {
                        SelectChange_Day(item);
                    } break;
                case ShowTypes.Year:
                    {

                    } break;
                case ShowTypes.Month:
                    {
                        SelectChange_Month(item);
                        // Month picks raise the change event here, after the switch back to the
                        // day view.
                        this.RaiseEvent(new RoutedEventArgs(CurrentDateChangeEvent));
                    } break;
            }
        }

        private void UpdateCurrentDate_Day()
        {
            // Six rows of seven columns, so 42 cells: (6 + 1) * 6. This always fills the grid,
            // whatever weekday the month starts on and however long it is.
            int totalCellCount = ((int)DayOfWeek.Saturday + 1) * 6;
            int currentMonth = CurrentDate.Month;
            DateTime date = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
            // DayOfWeek counts from Sunday = 0, so this is how many cells of the previous month
            // come before day 1 when the week starts on Sunday. For a month starting on a
            // Wednesday it is 3.
            int frontBlank = (int)date.DayOfWeek;

            m_RootPanel.Children.Clear();

            // The month's own days are added first, so the child count below is the month length.
            // The leading cells are not there yet.
            while (date.Month == currentMonth)
            {
                AddCell_Day(date);
                date = date.AddDays(1);
            }

            // The leading cells are not yet in the panel, so they are subtracted here. For a
            // 30-day month starting on a Wednesday: 42 - 30 - 3 = 9 trailing days from the next
            // month.
            int lastBlank = totalCellCount - m_RootPanel.Children.Count - frontBlank;
            for (int i = 0; i < lastBlank; i++)
            {
                AddCell_Day(date);
                date = date.AddDays(1);
            }

            // The leading days are inserted last, at indexes 0 and up, so they land in front of
            // day 1. Step back frontBlank days from the 1st to reach the first visible date.
            date = new DateTime(CurrentDate.Year, CurrentDate.Month, 1);
            date = date.AddDays(-frontBlank);
            for (int i = 0; i < frontBlank; i++)
            {
                InsertCell_Day(i, date);
                date = date.AddDays(1);
            }
        }

        private void UpdateCurrentDate_Month()
        {
            // Starts in January of the shown year on the current day of the month. Day 31 is valid
            // in January. AddMonths then clamps to shorter months (Jan 31 -> Feb 28 or 29 -> Mar
            // 28 ...), so the loop stays inside the year and makes exactly 12 cells.
            DateTime date = new DateTime(CurrentDate.Year, 1, CurrentDate.Day);
            int Year = date.Year + 1;
            while (date.Year < Year)
            {
                DependencyObject obj = ItemTemplaye_Month.LoadContent();

                QCalendarItem element = new QCalendarItem();
                element.Style = ItemContainStyle;
                element.DataContext = date;
                element.Content = obj;
                element.PreviewMouseLeftButtonDown += element_PreviewMouseLeftButtonDown;

                m_RootPanel.Children.Add(element);
                // Only the month of CurrentDate is marked selected, so the year grid shows where
                // the day view will return.
                if (date.Month == CurrentDate.Month)
                {
                    element.IsSelected = true;
                    m_SelectedList.Add(element);
                }
                date = date.AddMonths(1);
            }
        }

        private void UpdateCurrentDate()
        {
            m_RootPanel.Children.Clear();
            switch (ShowType)
            {
                case ShowTypes.Day:
                    {
                        UpdateCurrentDate_Day();
                    } break;
                case ShowTypes.Month:
                    {
                        UpdateCurrentDate_Month();
                    } break;
            }
            this.UpdateBlockoutMode();
        }
        private void UpdateShowType()
        {
            switch (ShowType)
            {
                case ShowTypes.Day:
                    {
                        m_RootCellName.Children.Clear();
                        DateTimeFormatInfo dtFormat = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat;
                        // AbbreviatedDayNames starts with Sunday, the same order as DayOfWeek and
                        // as the columns filled by UpdateCurrentDate_Day. The header is rebuilt
                        // from the current UI culture every time Day view is entered.
                        foreach (string strName in dtFormat.AbbreviatedDayNames)
                        {
                            TextBlock item = new TextBlock();
                            item.Text = strName;
                            item.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                            m_RootCellName.Children.Add(item);
                        }
                        m_RootCellName.Visibility = Visibility.Visible;
                        // Seven columns, to match the seven header names and the 42-cell day grid.
                        m_RootPanel.Columns = (int)DayOfWeek.Saturday + 1;
                    } break;
                case ShowTypes.Year:
                case ShowTypes.Month:
                    {
                        m_RootCellName.Visibility = Visibility.Collapsed;
                        m_RootCellName.Children.Clear();
                        // The month view lays out 12 months as 3 rows of 4.
                        m_RootPanel.Columns = 4;
                    } break;
            }
            // The grid is rebuilt after the column count changes, so the new cells take the new
            // layout.
            UpdateCurrentDate();

            var item1 = new QCalendarItem();

        }

        #region public enum

        /// <summary>
        /// How m_Blockouts affects the cells; see UpdateBlockoutMode.
        /// </summary>
        public enum BlockoutModes
        {
            /// <summary>
            /// All appointments are selectable
            /// </summary>
            None,
            /// <summary>
            /// Days or months with entries are disabled; all others are enabled.
            /// </summary>
            Normal,
            /// <summary>
            /// Only days with appointments are selectable.
            /// </summary>
            Invert,
            /// <summary>
            /// Nothing is disabled; days with entries are only marked. This has effect in the day
            /// view only.
            /// </summary>
            Normal_1,
        }

        public enum ShowTypes
        {
            Day,
            Month,
            Year,
        }

        #endregion

        #region private varialbles

        /// <summary>
        /// The cell grid: 7 columns of day cells, or 4 columns of month cells.
        /// </summary>
        private UniformGrid m_RootPanel;
        private UniformGrid m_RootCellName;
        /// <summary>
        /// Cells shown as selected, in the order they were added; range selection relies on that
        /// order.
        /// </summary>
        private List<QCalendarItem> m_SelectedList;
        private FrameworkElement m_DatePrevious;
        private FrameworkElement m_DateNext;
        private FrameworkElement m_ShowDate;
        private Grid m_Layout;
        private Border m_Header;
        private QCalendar_BlockoutList m_Blockouts;

        #endregion
    }
}
