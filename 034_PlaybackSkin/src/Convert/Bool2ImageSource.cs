/*
 * Binding converter that returns one of two images set in XAML: True for a true value, False
 * otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
namespace PlaybackSkin.Convert
{
    public class Bool2ImageSource : IValueConverter
    {
        public ImageSource True
        {
            get;
            set;
        }
        public ImageSource False
        {
            get;
            set;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws on this cast, and an unset property yields a null
            // image.
            bool v = (bool)value;
            if (v)
            {
                return True;
            }
            return False;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; binding back to the source throws.
            throw new NotImplementedException();
        }
    }
}
