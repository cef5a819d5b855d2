/*
 * Maps a bound bool to one of two settable vertical alignments for one-way bindings; by default
 * true gives Stretch and false gives Top.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace PlaybackSkin.Convert
{
    public class Bool2VerticalAlignment : IValueConverter
    {
        public VerticalAlignment True { get; set; }
        public VerticalAlignment False { get; set; }

        public Bool2VerticalAlignment()
        {
            False = VerticalAlignment.Top;
            True = VerticalAlignment.Stretch;
        }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture) 
        {
            // Unboxing needs a boxed bool, so a null or any other type throws here.
            bool val = (bool)value;
            return val ? True : False;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture) 
        {
            throw new NotSupportedException();
        }
    }
}
