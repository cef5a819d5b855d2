/*
 * Shows an element only when the bound string names an existing file. The Visible and Collapsed
 * results can be swapped by setting True and False.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PlayBack.ValueConvert
{
  public class File2Visibility : IValueConverter
  {
    public System.Windows.Visibility True { get; set; }
    public System.Windows.Visibility False { get; set; }
    public File2Visibility()
    {
      True = System.Windows.Visibility.Visible;
      False = System.Windows.Visibility.Collapsed;
    }


    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null path makes File.Exists return false, so the result is False. A value that is not a
      // string throws on the cast.
      string s = (string)value;
      return File.Exists(s) ? True : False;
    }

    /// <summary>
    /// The conversion is one-way; a two-way binding fails here.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
