/*
 * Implements a WPF value converter that negates a boolean in one direction; converting back is
 * unsupported.
 */
using System;
using System.Windows.Data;

namespace PlaybackSkin.Convert
{
    public class Boo1Inverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The cast throws for a null or non-boolean value.
            return !(((bool)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
