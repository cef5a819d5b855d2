/*
 * Date picker made of three text boxes for year, month and day, kept in step with a CurrentDate
 * dependency property bounded by MinDate and MaxDate. Key presses are filtered so only digits that
 * keep a field valid get through; Return parses the three fields, clamps and commits the date and
 * raises OnEnter. The mouse wheel steps the field under the pointer by one unit, and each
 * CurrentDate change refreshes the boxes and raises OnDateChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;

namespace PlaybackSkin
{
    /// <summary>
    /// QDatePicker1.xaml 的交互逻辑
    /// </summary>
    public partial class QDatePicker1 : UserControl
    {
        public static readonly DependencyProperty MaxDateProperty;
        public static readonly DependencyProperty MinDateProperty;
        public static readonly DependencyProperty CurrentDateProperty;
        public static readonly DependencyProperty SplitMarkProperty;

        /// <summary>
        /// Both events bubble, so a parent element can handle them; OnDateChanged follows every
        /// CurrentDate change and OnEnter follows Return.
        /// </summary>
        public static readonly RoutedEvent DateChangedEvent = EventManager.RegisterRoutedEvent("OnDateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QDatePicker1));
        public static readonly RoutedEvent EnterEvent = EventManager.RegisterRoutedEvent("OnEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QDatePicker1));
        /// <summary>
        /// Set by Return so the CurrentDate change it causes also raises EnterEvent once. If the
        /// date does not change, no callback runs, so the Return handler clears the flag and raises it.
        /// </summary>
        private bool m_IsEnter = false;

        #region EVENT

        public event RoutedEventHandler OnDateChanged
        {
            add { this.AddHandler(DateChangedEvent, value); }
            remove { this.RemoveHandler(DateChangedEvent, value); }
        }

        public event RoutedEventHandler OnEnter
        {
            add { this.AddHandler(EnterEvent, value); }
            remove { this.RemoveHandler(EnterEvent, value); }
        }

        #endregion

        #region PropertyDescriptor

        static QDatePicker1()
        {
            // DateTime.Now is read once, when the type is first used, so every instance defaults
            // to that same moment, time of day included.
            CurrentDateProperty = DependencyProperty.Register("CurrentDate", typeof(DateTime), typeof(QDatePicker1),
                                                                       new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CurrentDatePropertyChange));
            SplitMarkProperty = DependencyProperty.Register("SplitMark", typeof(string), typeof(QDatePicker1),
                                                               new FrameworkPropertyMetadata("-", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SplitMarkPropertyChange));
            MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(QDatePicker1),
                                                                    new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MaxDatePropertyChange));
            MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(QDatePicker1),
                                                                   new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MinDatePropertyChange));
        }

        [System.ComponentModel.Category("QDatePicker1")]
        public DateTime CurrentDate
        {
            get { return (DateTime)GetValue(CurrentDateProperty); }
            set { SetValue(CurrentDateProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes. The boxes are refreshed before OnDateChanged
        /// is raised, so handlers see the new text.
        /// </summary>
        private static void CurrentDatePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QDatePicker1 tp = (QDatePicker1)org;
            tp.UpdateCurrentDate();
            tp.RaiseEvent(new RoutedEventArgs(DateChangedEvent));
            if (tp.m_IsEnter)
            {
                tp.m_IsEnter = false;
                tp.RaiseEvent(new RoutedEventArgs(EnterEvent));
            }
        }

        [System.ComponentModel.Category("QDatePicker1")]
        public string SplitMark
        {
            get { return (string)GetValue(SplitMarkProperty); }
            set { SetValue(SplitMarkProperty, value); }
        }

        private static void SplitMarkPropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QDatePicker1 tp = (QDatePicker1)org;
            tp.UpdateSplitMark();
        }

        [System.ComponentModel.Category("QDatePicker1")]
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        /// The bounds are enforced here, on Return and on the wheel; setting CurrentDate directly
        /// is not clamped.
        /// </summary>
        private static void MaxDatePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QDatePicker1 tp = (QDatePicker1)org;
            if (tp.CurrentDate > tp.MaxDate)
            {
                tp.CurrentDate = tp.MaxDate;
            }
        }

        [System.ComponentModel.Category("QDatePicker1")]
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        private static void MinDatePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QDatePicker1 tp = (QDatePicker1)org;
            if (tp.CurrentDate < tp.MinDate)
            {
                tp.CurrentDate = tp.MinDate;
            }
        }

        #endregion


        public QDatePicker1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The invariant format keeps the year on the Gregorian calendar whatever the current
        /// culture; 5 March 2024 shows 2024, 03 and 05.
        /// </summary>
        private void UpdateCurrentDate()
        {
            this.textbox_year.Text = this.CurrentDate.ToString("yyyy", DateTimeFormatInfo.InvariantInfo);
            this.textbox_mon.Text = this.CurrentDate.ToString("MM", DateTimeFormatInfo.InvariantInfo);
            this.textbox_day.Text = this.CurrentDate.ToString("dd", DateTimeFormatInfo.InvariantInfo);
        }
        private void UpdateSplitMark()
        {
            // Both separators show the same mark; it affects display only, since Return always
            // joins the fields with hyphens.
            this.textblock_splitmark1.Text = this.textblock_splitmark2.Text = this.SplitMark;
        }

        private void textbox_hour_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Predicts the text a typed digit would produce, replacing any selection and inserting at
        /// the caret, then validates it for the field named by the box's Tag. It returns false if
        /// the value is out of range or longer than the field width.
        /// </summary>
        private bool Check(int data, TextBox textbox)
        {
            bool bRet = true;
            string tmpStr = textbox.Text;
            if (textbox.SelectionLength > 0)
            {
                tmpStr = tmpStr.Remove(textbox.SelectionStart, textbox.SelectionLength);
            }
            // E.g. text "1" with the caret at the end and digit 3 gives "13", which the month
            // field refuses.
            tmpStr = tmpStr.Insert(textbox.CaretIndex, (data).ToString());

            // Width four for the year and for any other Tag; month and day set it to two.
            int i = 4;
            int j = int.Parse(tmpStr);
            // 进行简单的输入数据值检测.
            switch (textbox.Tag.ToString().ToUpperInvariant())
            {
                case "YEAR":

                    if (1 <= j && j <= 9999)
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                    break;
                case "MON":

                    // Only the upper bound is checked, so 0 or 00 pass here; a month of 0 fails to
                    // parse on Return, which then reverts to CurrentDate.
                    if (int.Parse(tmpStr) > 12)
                    {
                        bRet = false;
                    }
                    i = 2;
                    break;
                case "DAY":

                    i = 2;
                    // The limit comes from CurrentDate's year and month, not from the month box;
                    // with CurrentDate in February 2023 the limit is 28.
                    int nDayInMonth = DateTime.DaysInMonth(this.CurrentDate.Year, this.CurrentDate.Month);
                    if (int.Parse(tmpStr) > nDayInMonth)
                    {
                        bRet = false;
                    }
                    break;
            }
            if (tmpStr.Length > i)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Shared by the three boxes. Back, Delete and the left and right arrows pass, digits pass
        /// only if Check accepts them, Return commits, and every other key, Tab and Up included, is
        /// swallowed.
        /// </summary>
        private void textbox_hour_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Back:
                case Key.Left:
                case Key.Right:
                case Key.Delete:

                    break;

                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    TextBox tmpUI = sender as TextBox;
                    // Shift with a top-row digit is refused, while the keypad path has no such
                    // test; Key.D0 to Key.D9 are consecutive, so the subtraction gives the digit.
                    if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && Check(e.Key - Key.D0, tmpUI))
                    {
                        break;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    TextBox tmpUI1 = sender as TextBox;
                    if (Check(e.Key - Key.NumPad0, tmpUI1))
                    {
                        break;
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                case Key.Return:
                    // The current time of day goes into the parsed string, so Return changes only
                    // the date part.
                    string time = this.CurrentDate.ToString("HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    m_IsEnter = true;
                    DateTime dt;
                    // If parsing fails, the boxes are rewritten from CurrentDate, undoing the
                    // edit; year 2023, month 02, day 30 reverts this way.
                    if (DateTime.TryParse(string.Format("{0}-{1}-{2} {3}", textbox_year.Text, textbox_mon.Text, textbox_day.Text, time), out dt))
                    {
                        // Out-of-range dates are clamped, not refused: 2030-01-01 with MaxDate
                        // 2025-06-30 commits MaxDate, its time of day included.
                        if (dt > this.MaxDate)
                        {
                            dt = this.MaxDate;
                        }
                        else if (dt < this.MinDate)
                        {
                            dt = this.MinDate;
                        }

                    }
                    else
                    {
                        this.UpdateCurrentDate();
                        dt = this.CurrentDate;
                    }
                    // If dt equals CurrentDate no callback runs, so the boxes keep what was typed,
                    // such as 3 rather than 03.
                    this.CurrentDate = dt;
                    if (m_IsEnter)
                    {
                        m_IsEnter = false;
                        this.RaiseEvent(new RoutedEventArgs(EnterEvent));
                    }
                    e.Handled = true;
                    return;
                default:
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Wheel up subtracts one unit and wheel down adds one; on the month box, 31 January 2024
        /// wheel down gives 29 February, as AddMonths clamps the day.
        /// </summary>
        private void textbox_hour_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Focus();
            int ms = -1;


            if (e.Delta < 0)
            {
                ms = 1;
            }
            // An unknown Tag leaves dt at MinValue, which is committed only while MinDate is still
            // MinValue. Stepping past year 1 or 9999 throws inside the Add call, before the range
            // check.
            DateTime dt = DateTime.MinValue;
            switch (textBox.Tag.ToString().ToUpperInvariant())
            {
                case "YEAR":
                    dt = this.CurrentDate.AddYears(ms);

                    break;
                case "MON":
                    dt = this.CurrentDate.AddMonths(ms);

                    break;
                case "DAY":
                    dt = this.CurrentDate.AddDays(ms);
                    break;
            }
            // A step outside MinDate to MaxDate is dropped, not clamped as on Return.
            if (MinDate <= dt && dt <= MaxDate)
            {
                this.CurrentDate = dt;
            }
        }

        /// <summary>
        /// Fills the boxes on load, because property callbacks do not run for default values that
        /// were never changed.
        /// </summary>
        private void uu_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateCurrentDate();
            this.UpdateSplitMark();
        }
    }

}
