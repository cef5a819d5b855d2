/*
 * Pops up a date-and-time picker that the caller seeds through CurrentDateTime before showing it.
 * On load, that value is copied into the calendar and the time selector. The Set button joins the
 * calendar's date with the selector's time, sets IsChange when the result differs, and closes the
 * window. Losing focus also closes it, with no change, and m_IsClosing stops a second Close call
 * while the window is already closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiPlayBack.UI
{
    /// <summary>
    /// Window_GotoDateTime.xaml 的互動邏輯
    /// </summary>
    public partial class Window_GotoDateTime : Window
    {

        #region Property

        public DateTime CurrentDateTime { get; set; }
        public bool IsChange { get; set; }

        /// <summary>
        /// Set before every Close so that a Deactivated event raised while the window closes
        /// returns early instead of calling Close again.
        /// </summary>
        private bool m_IsClosing;

        #endregion

        #region Constructor
        public Window_GotoDateTime()
        {
            InitializeComponent();
        } 
        #endregion

        #region Event
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (m_IsClosing)
                return;
            m_IsClosing = true;
            Close();
        }

        private void button_setdatetime_Click(object sender, RoutedEventArgs e)
        {
            // Only whole seconds are carried over, so a CurrentDateTime with nonzero milliseconds
            // always compares unequal here and counts as a change.
            DateTime selectDateTime = new DateTime(
                calendar_date.CurrentDate.Year,
                calendar_date.CurrentDate.Month,
                calendar_date.CurrentDate.Day,
                timeselect_time.CurrentTime.Hour,
                timeselect_time.CurrentTime.Minute,
                timeselect_time.CurrentTime.Second);

            if(selectDateTime != this.CurrentDateTime)
            {
                // IsChange is only ever set to true in this window, never reset, so the caller
                // sees whether any Set press changed the value.
                IsChange= true;
                this.CurrentDateTime = selectDateTime;
            }
            m_IsClosing = true;
            this.Close();
        }
        private void calendar_date_OnHeaderMouseDown(object sender, RoutedEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            calendar_date.CurrentDate = this.CurrentDateTime;
            timeselect_time.CurrentTime = this.CurrentDateTime;
        }
        #endregion

    }
}
