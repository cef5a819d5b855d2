/*
 * Maps an integer bound value to a display string for a WPF binding by looking it up in the
 * Strings list of key/value pairs. The list starts empty and is filled by whoever creates the
 * converter. Each Convert call searches the list, and a value that has no entry shows as an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Data;
using System.Globalization;

namespace EventMonitorCommon.Convert
{
    public class Int2StringData
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Int2String
    /// </summary>
    public class Int2String : IValueConverter
    {
        public List<Int2StringData> Strings { get; set; }

        public Int2String()
        {
            this.Strings = new List<Int2StringData>();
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
            string ret = "";
            // The value must be a boxed int; a null or any other type makes this cast throw.
            int key = (int)value;
            // If keys repeat, the first matching entry in list order wins. For example, with
            // entries {1,"A"} and {3,"C"}, key 3 yields "C" and key 5 yields "".
            var findString = Strings.FirstOrDefault(x => x.Key == key);
            if (findString != null)
            {
                ret = findString.Value;
            }
            return ret;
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
            // Only one-way conversion is handled; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
