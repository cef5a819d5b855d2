/*
 * Lets the user edit the time of day of CurrentTime in hour, minute and optional second text
 * boxes, keeping the date part and staying within MinDateTime and MaxDateTime. The key handler
 * filters keystrokes so a box only accepts digits forming at most two characters within 23 or 59;
 * Return calls Enter, which parses the boxes with the current date, clamps and writes CurrentTime.
 * The mouse wheel steps the field named by each box's Tag. Every CurrentTime change rewrites the
 * boxes and raises OnTimeChanged, and m_IsEnter makes OnEnter follow each commit once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
namespace PlaybackSkin
{
    /// <summary>
    /// QTimerPicker1.xaml 的交互逻辑
    /// </summary>
    public partial class QTimerPicker1 : UserControl
    {
        public static readonly DependencyProperty MaxDateTimeProperty;
        public static readonly DependencyProperty MinDateTimeProperty;
        public static DependencyProperty CurrentTimeProperty;
        public static DependencyProperty IsShowSecondProperty;
        public static DependencyProperty IsEnableEnterProperty;

        public static readonly RoutedEvent TimeChangedEvent;
        public static readonly RoutedEvent EnterEvent;

        /// <summary>
        /// Set by Enter so that OnEnter is raised once per commit; the property callback clears it
        /// if the value changed, otherwise Enter clears it.
        /// </summary>
        private bool m_IsEnter = false;

        public event RoutedEventHandler OnTimeChanged
        {
            add { AddHandler(QTimerPicker1.TimeChangedEvent, value); }
            remove { RemoveHandler(QTimerPicker1.TimeChangedEvent, value); }
        }
        public event RoutedEventHandler OnEnter
        {
            add { AddHandler(QTimerPicker1.EnterEvent, value); }
            remove { RemoveHandler(QTimerPicker1.EnterEvent, value); }
        }
        static QTimerPicker1()
        {
            // Both events bubble, so a parent element can handle them without a reference to this
            // control.
            TimeChangedEvent = EventManager.RegisterRoutedEvent("OnTimeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QTimerPicker1));
            EnterEvent = EventManager.RegisterRoutedEvent("OnEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(QTimerPicker1));

            // The default DateTime.Now is taken once, when the type is first used, and shared by
            // every instance that never sets CurrentTime.
            CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof(DateTime), typeof(QTimerPicker1),
                new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(CurrentTimePropertyChange)));

            MaxDateTimeProperty = DependencyProperty.Register("MaxDateTime", typeof(DateTime), typeof(QTimerPicker1),
                new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(MaxDateTimePropertyChange)));

            MinDateTimeProperty = DependencyProperty.Register("MinDateTime", typeof(DateTime), typeof(QTimerPicker1),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(MinDateTimePropertyChange)));

            IsShowSecondProperty = DependencyProperty.Register("IsShowSecond", typeof(bool), typeof(QTimerPicker1),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(IsShowSecondPropertyChange)));

            IsEnableEnterProperty = DependencyProperty.Register("IsEnableEnter", typeof(bool), typeof(QTimerPicker1),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(IsShowSecondPropertyChange)));
        }

        [Category("QTimerPicker1")]
        public DateTime CurrentTime
        {
            get { return (DateTime)GetValue(CurrentTimeProperty); }
            set { SetValue(CurrentTimeProperty, value); }
        }
        private static void CurrentTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 control = (QTimerPicker1)org;
            control.UpdateCurrentTime();
            // OnTimeChanged is raised before OnEnter, so OnEnter handlers see the new time already
            // shown in the boxes.
            control.RaiseEvent(new RoutedEventArgs(TimeChangedEvent));
            // If Enter() leaves the value unchanged, Enter() itself clears m_IsEnter and raises Enter.
            if (control.m_IsEnter)
            {
                control.RaiseEvent(new RoutedEventArgs(EnterEvent));
                control.m_IsEnter = false;
            }
        }

        [Category("QTimerPicker1")]
        public DateTime MaxDateTime
        {
            get { return (DateTime)GetValue(MaxDateTimeProperty); }
            set { SetValue(MaxDateTimeProperty, value); }
        }
        private static void MaxDateTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 control = (QTimerPicker1)org;
            // Clamping writes CurrentTime, which reruns its callback, so lowering the maximum
            // below the current time also raises OnTimeChanged.
            if (control.CurrentTime > control.MaxDateTime)
                control.CurrentTime = control.MaxDateTime;
        }

        [Category("QTimerPicker1")]
        public DateTime MinDateTime
        {
            get { return (DateTime)GetValue(MinDateTimeProperty); }
            set { SetValue(MinDateTimeProperty, value); }
        }
        private static void MinDateTimePropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 control = (QTimerPicker1)org;
            // Same as the maximum case: raising the minimum above the current time pulls the time
            // up and raises OnTimeChanged.
            if (control.CurrentTime < control.MinDateTime)
                control.CurrentTime = control.MinDateTime;
        }

        [Category("QTimerPicker1")]
        public bool IsShowSecond
        {
            get { return (bool)GetValue(IsShowSecondProperty); }
            set { SetValue(IsShowSecondProperty, value); }
        }
        private static void IsShowSecondPropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 control = (QTimerPicker1)org;
            control.UpdateIsShowSecond();
        }

        [Category("QTimerPicker1")]
        public bool IsEnableEnter
        {
            get { return (bool)GetValue(IsEnableEnterProperty); }
            set { SetValue(IsEnableEnterProperty, value); }
        }

        private static void IsEnableEnterPropertyChange(DependencyObject org, DependencyPropertyChangedEventArgs args)
        {
            QTimerPicker1 control = (QTimerPicker1)org;
            control.UpdateIsEnableEnter();
        }
        public QTimerPicker1()
        {
            InitializeComponent();
        }
        private void UpdateIsEnableEnter()
        {
 
        }
        private void UpdateIsShowSecond()
        {
            // Only visibility changes; the second box still receives the formatted seconds, and
            // Enter still parses its text when it is hidden.
            if (IsShowSecond)
            {
                this.textblock_split2.Visibility = Visibility.Visible;
                this.textbox_sec.Visibility = Visibility.Visible;
            }
            else
            {
                this.textblock_split2.Visibility = Visibility.Collapsed;
                this.textbox_sec.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateCurrentTime()
        {
            // HH with invariant info gives a 24-hour, zero-padded hour such as 07 or 23, matching
            // the 0 to 23 range that Check allows.
            textbox_hour.Text = CurrentTime.ToString("HH", DateTimeFormatInfo.InvariantInfo);
            textbox_min.Text = CurrentTime.ToString("mm", DateTimeFormatInfo.InvariantInfo);
            textbox_sec.Text = CurrentTime.ToString("ss", DateTimeFormatInfo.InvariantInfo);
        }

        private void textbox_hour_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        /// <summary>
        /// Predicts the box text after a keystroke by removing any selection and inserting the
        /// digit at the caret, then tests it against the range named by the box's Tag and a
        /// two-character limit. Example: text 2 with the caret at the end and digit 5 gives 25,
        /// which fails for HOUR but passes for MIN. Tags other than HOUR, MIN or SEC only get the
        /// length check.
        /// </summary>
        private bool Check(int data, TextBox textbox)
        {
            bool ret = true;

            string str = textbox.Text;
            if (textbox.SelectionLength > 0)
            {
                str = str.Remove(textbox.SelectionStart, textbox.SelectionLength);
            }
            str = str.Insert(textbox.CaretIndex, data.ToString());

            switch (textbox.Tag.ToString().ToUpperInvariant())
            {
                case "HOUR":
                    {
                        if (int.Parse(str) > 23)
                        {
                            ret = false;
                        }
                        break;
                    }
                case "MIN":
                    {
                        if (int.Parse(str) > 59)
                        {
                            ret = false;
                        }
                        break;
                    }
                case "SEC":
                    {
                        if (int.Parse(str) > 59)
                        {
                            ret = false;
                        }
                        break;
                    }
            }


            // Checked after the range, so 005 is rejected for length even though it parses to 5.
            if (str.Length > 2)
            {
                ret = false;
            }
            return ret;
        }
        private void textbox_hour_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return is always swallowed, digits pass only if Check allows them, and Back, Left,
            // Right and Delete pass through; every other key, Tab included, is blocked.
            switch (e.Key)
            {
                case Key.Return:
                    {
                        if (IsEnableEnter)
                        {
                            Enter();
                        }
                        e.Handled = true;
                        break;
                    }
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
                    {
                        TextBox tb = sender as TextBox;
                        // Key.D0 to Key.D9 are consecutive enum values, so the subtraction gives
                        // the digit; Shift with a top-row digit is rejected, while numpad digits
                        // skip that test.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 || !Check(e.Key - Key.D0, tb))
                        {
                            e.Handled = true;
                        }
                        break;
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
                    {
                        TextBox tb = sender as TextBox;
                        if (!Check(e.Key - Key.NumPad0, tb))
                        {
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.Back:
                case Key.Left:
                case Key.Right:
                case Key.Delete:
                    {
                        break;
                    }
                default:
                    {
                        e.Handled = true;
                        break;
                    }
            }
        }
        public void Enter()
        {
            DateTime time = CurrentTime;
            string str = time.ToString("yyyy-MM-dd", DateTimeFormatInfo.InvariantInfo);
            // Set before CurrentTime is written, so the property callback raises OnEnter if the
            // value changes.
            m_IsEnter = true;
            DateTime dt;
            // The date comes from CurrentTime in invariant yyyy-MM-dd form and the time from the
            // box texts; boxes 7, 5 and 9 parse to 07:05:09 on that date, while an empty box makes
            // the parse fail.
            if (DateTime.TryParse(string.Format("{0} {1}:{2}:{3}",str, 
                textbox_hour.Text , textbox_min.Text,textbox_sec.Text), out dt))
            {
                if (dt > MaxDateTime)
                {
                    dt = MaxDateTime;
                }
                else if (dt < MinDateTime)
                {
                    dt = MinDateTime;
                }
            }
            else
            {
                // On a failed parse the boxes are restored from CurrentTime and the value is kept,
                // so only OnEnter fires.
                UpdateCurrentTime();
                dt = CurrentTime;
            }
            
            CurrentTime = dt;
            // Still true only when the assignment above left the value unchanged; otherwise the
            // callback has already raised OnEnter and cleared the flag.
            if (m_IsEnter)
            {
                m_IsEnter = false;
                this.RaiseEvent(new RoutedEventArgs(EnterEvent));
            }

        }

        private void textbox_hour_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TextBox t = sender as TextBox;
            t.Focus();
            int step = -1;
            // A negative delta (wheel down) adds one unit and wheel up subtracts one; a step
            // carries across fields and days, so 23:59 plus one minute gives 00:00 on the next
            // day.
            if (e.Delta < 0)
                step = 1;
            DateTime dt = CurrentTime;
            switch (t.Tag.ToString().ToUpperInvariant())
            {
                case "HOUR":
                    {
                        dt = CurrentTime.AddHours(step);
                        break;
                    }
                case "MIN":
                    {
                        dt = CurrentTime.AddMinutes(step);
                        break;
                    }
                case "SEC":
                    {
                        dt = CurrentTime.AddSeconds(step);
                        break;
                    }
            }

            // A step that would leave the range is dropped rather than clamped, so the time stays
            // where it was.
            if (MinDateTime <= dt && dt <= MaxDateTime)
                CurrentTime = dt;

        }

        /// <summary>
        /// Fills the boxes and applies IsShowSecond on load, because property callbacks do not run
        /// for values never changed from their defaults.
        /// </summary>
        private void uu_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateCurrentTime();
            this.UpdateIsShowSecond();
        }


    }
}
