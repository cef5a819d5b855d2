using System.Windows;
using System.Windows.Controls;

#if QEAGLEEYESPLAYBACKCOMMON
namespace QEagleEyesPlaybackCommon.UI
#elif MULTIPLAYBACKCOMMON
namespace MultiPlayBackCommon.UI
#else
namespace RemoteBackupCommon.UI
#endif
{
    public class QCalendarItem : ContentControl
    {
        #region DependencyProperties
        public static DependencyProperty IsSelectedProperty;
        public static DependencyProperty IsTodayProeprty;
        public static DependencyProperty IsHasSomethingProperty;
        #endregion

        static QCalendarItem()
        {
            // Makes WPF look up the default style keyed by QCalendarItem instead of
            // ContentControl's, so the cell's template can react to IsSelected and IsToday.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(QCalendarItem),
                new FrameworkPropertyMetadata(typeof(QCalendarItem)));

            // Registered names must match the wrapper properties so XAML, bindings and triggers
            // resolve them; both default to false.
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(QCalendarItem),
                new PropertyMetadata(false));
            IsTodayProeprty = DependencyProperty.Register("IsToday", typeof(bool), typeof(QCalendarItem),
                new PropertyMetadata(false));
            // Marks a day that has entries in QCalendar's BlockoutMode Normal_1.
            IsHasSomethingProperty = DependencyProperty.Register("IsHasSomething", typeof(bool), typeof(QCalendarItem),
                new PropertyMetadata(false));
        }

        #region DependencyPropertyFunction
        [System.ComponentModel.Category("QCalendarItem")]
        public bool IsSelected
        {
            // WPF can bypass these wrappers and call GetValue/SetValue directly, so keep extra
            // logic out of them.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        [System.ComponentModel.Category("QCalendarItem")]
        public bool IsToday
        {
            get { return (bool)GetValue(IsTodayProeprty); }
            set { SetValue(IsTodayProeprty, value); }
        }
        [System.ComponentModel.Category("QCalendarItem")]
        public bool IsHasSomething
        {
            get { return (bool)GetValue(IsHasSomethingProperty); }
            set { SetValue(IsHasSomethingProperty, value); }
        }
        #endregion

    }
}
