/*
 * A WPF content control for one calendar cell, carrying IsSelected and IsToday flags as dependency
 * properties that a theme style can bind or trigger on.
 */
namespace MultiPlayBackCommon.UI
{
    public class QCalendarItem : System.Windows.Controls.ContentControl
    {
        static QCalendarItem()
        {
            // With this override, WPF looks for a style keyed by this type rather than
            // ContentControl's, so the cell gets its own template.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(QCalendarItem),
                new System.Windows.FrameworkPropertyMetadata(typeof(QCalendarItem))
            );
            // Both properties are registered once, in the static constructor, before any instance
            // uses the fields, and both default to false.
            IsSelectedProperty = System.Windows.DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(QCalendarItem),
                new System.Windows.PropertyMetadata(false)
            );
            IsTodayProeprty = System.Windows.DependencyProperty.Register(
                "IsToday",
                typeof(bool),
                typeof(QCalendarItem),
                new System.Windows.PropertyMetadata(false)
            );
        }

        public static System.Windows.DependencyProperty IsSelectedProperty;
        [System.ComponentModel.Category("QCalendarItem")]
        public bool IsSelected
        {
            // XAML and bindings set the value through the dependency property directly, so extra
            // logic here would be skipped.
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static System.Windows.DependencyProperty IsTodayProeprty;
        public bool IsToday
        {
            get { return (bool)GetValue(IsTodayProeprty); }
            set { SetValue(IsTodayProeprty, value); }
        }

    }
}
