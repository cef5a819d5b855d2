using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace EventMonitorCommon.Convert
{
    /// <summary>
    /// 文字列が空の時のVisibility値変換
    /// </summary>
    public class StringEmpty2Visibility : IValueConverter
    {
        /// <summary>
        /// Returned when the text is null or empty. It can be set in XAML to change the result.
        /// </summary>
        public Visibility True { get; set; }

        /// <summary>
        /// Returned for any non-empty text.
        /// </summary>
        public Visibility False { get; set; }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public StringEmpty2Visibility()
        {
            // The defaults hide the element when the text is empty and show it otherwise.
            True = Visibility.Collapsed;
            False = Visibility.Visible;
        }

        /// <summary>
        /// 変換処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value casts fine and counts as empty. A non-string value throws
            // InvalidCastException.
            string text = (string)value;
            return string.IsNullOrEmpty(text) ? True : False;
        }

        /// <summary>
        /// 逆変換処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
