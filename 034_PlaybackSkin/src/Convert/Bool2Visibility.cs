/*
 * Binding converter that maps a bool to one of two Visibility values, Visible for true and
 * Collapsed for false unless changed; the reverse direction throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace PlaybackSkin.Convert
{
    public class Bool2Visibility : IValueConverter
    {
        #region IValueConverter Members

        public Visibility True
        {
            get;
            set;
        }
        public Visibility False
        {
            get;
            set;
        }
        /// <summary>
        /// These defaults let a converter declared in XAML with no properties hide content on
        /// false; Collapsed also gives up the layout space, which Hidden would keep.
        /// </summary>
        public Bool2Visibility()
        {
            True = Visibility.Visible;
            False = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool v = (bool)value;
            if (v)
            {
                return True;
            }
            return False;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
