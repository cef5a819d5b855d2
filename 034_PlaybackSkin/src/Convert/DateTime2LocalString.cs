/*
 * Formats a DateTime as year, month and day joined by a settable separator, and returns an empty
 * string for DateTime.MinValue so an unset date shows blank.
 */
using System;
using System.Windows.Data;
namespace PlaybackSkin.Convert
{
    public class DateTime2LocalString : IValueConverter
    {
        public string Indent
        {
            get;
            set;
        }
        public DateTime2LocalString()
        {
            Indent = "-";
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime v = (DateTime)value;
            if (v == DateTime.MinValue)
            {
                return "";
            }
            // With the default "-" the format is yyyy-MM-dd, so 5 March 2024 becomes "2024-03-05".
            return v.ToString(string.Format("yyyy{0}MM{1}dd", Indent, Indent));

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
