/*
 * Shows an element only when a bound double is at or above the Value threshold, and collapses it
 * otherwise or when the input can't be read as a double.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace PlaybackSkin.Convert
{
    public class Double2Visible : IValueConverter
    {
        public double Value { get; set; }

        public Double2Visible()
        {
            Value = 99.0;
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            try
            {
                // Only a boxed double unboxes here; a boxed int or null throws, is traced and
                // gives Collapsed. With Value 99.0, 99.5 gives Visible and 98 gives Collapsed.
                double d = (double)value;
                if (d >= Value)
                    return Visibility.Visible;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
