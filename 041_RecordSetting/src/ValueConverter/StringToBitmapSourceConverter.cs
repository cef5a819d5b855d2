/*
 * Maps a Partition's DriveTypeInfo key to a drive icon loaded from the assembly's packed
 * resources. "windows" and "removable" get their own images; any other value, including null,
 * falls back to the plain disk icon.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace RecordSetting.ValueConverter
{
    public class StringToBitmapSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BrushConverter bc = new BrushConverter();
            // A non-string value makes this cast throw. A null string matches neither key and gets
            // the default icon.
            string strDriveType = (string)value;
            if(strDriveType == "windows") return new BitmapImage( new Uri("pack://application:,,,/RecordSetting;component/Resources/hddwin.png") );
            else if(strDriveType == "removable") return new BitmapImage( new Uri("pack://application:,,,/RecordSetting;component/Resources/usb.png") );
            else return new BitmapImage( new Uri("pack://application:,,,/RecordSetting;component/Resources/hdd.png") );
        }

        /// <summary>
        /// Conversion is one-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
