/*
 * Reads a long as a tick count and shows only its time of day as HH:mm:ss; the reverse direction
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace PlaybackSkin.Convert
{
    public class Long2DateTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            long v = (long)value;
            // E.g. 36,000,000,000 ticks, one hour, gives "01:00:00"; the date part is dropped.
            DateTime dt = new DateTime(v);
            return dt.ToString("HH:mm:ss");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
