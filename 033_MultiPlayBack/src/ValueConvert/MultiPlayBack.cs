/*
 * WPF converters and selectors used by the playback views: they pick a template or style from a
 * device entry's state, turn selection kinds into brushes and speed steps into labels, and let
 * elements outside the visual tree reach a DataContext through BindingProxy.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using MultiPlayBack.Define;
using MultiPlayBack.UIData;
using MultiPlayBackCommon.Define;
using WelbeVan;

namespace MultiPlayBack.ValueConvert
{
    /// <summary>
    /// A null item goes to the base selector; any other item must be an IPDeviceItem, or the cast
    /// throws.
    /// </summary>
    public class DeviceListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Record { get; set; }
        public DataTemplate Camera { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IPDeviceItem tmp = (IPDeviceItem)item;
            if (tmp != null)
            {
                // An entry with no children is drawn as a camera, and one with children as a
                // recorder.
                if (tmp.SubList.Count == 0)
                {
                    return this.Camera;
                }
                else
                {
                    return this.Record;
                }
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }

    }

    /// <summary>
    /// The brushes default to green and red and can be replaced in XAML; None and any other value
    /// give Transparent.
    /// </summary>
    public class SelectTypes2Brush : IValueConverter
    {
        public Brush ListViewSelect { get; set; }
        public Brush OCXSelect { get; set; }


        public SelectTypes2Brush()
        {
            ListViewSelect = Brushes.Green;
            OCXSelect = Brushes.Red;
        }
        #region IValueConverter 成員

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IPDeviceItem.SelectTypes selecttype = (IPDeviceItem.SelectTypes)value;
            switch (selecttype)
            {
                case IPDeviceItem.SelectTypes.ListViewSelect:
                    return ListViewSelect;

                case IPDeviceItem.SelectTypes.OCXSelect:
                    return OCXSelect;

                default:
                    return Brushes.Transparent;
            }
        }

        /// <summary>
        /// One-way only: a binding that writes back throws NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class Speed2String : IValueConverter
    {
        #region IValueConverter 成員

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed double; it is cut to an int, so 2.7 becomes 2 and shows
            // "1x".
            double step = (double)value;
            string rstr = "1x";
            // Steps 0 to 6 run from 1/4x to 16x, each step double the last; any step outside that
            // range keeps the "1x" default.
            switch ((int)step)
            {
                case 0:
                    rstr = "1/4x";
                    break;

                case 1:
                    rstr = "1/2x";
                    break;

                case 2:
                    rstr = "1x";
                    break;

                case 3:
                    rstr = "2x";
                    break;

                case 4:
                    rstr = "4x";
                    break;

                case 5:
                    rstr = "8x";
                    break;

                case 6:
                    rstr = "16x";
                    break;
            }

            return rstr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// As a Freezable placed in Resources it inherits the DataContext, so elements outside the
    /// visual tree can bind to Data through a StaticResource.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable needs this factory to create copies of the proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }

    public class SelectDeviceContainSelect : StyleSelector
    {
        private System.Windows.Style style;

        public System.Windows.Style NoPermessionBuckup { get; set; }
        public System.Windows.Style NoRecordData { get; set; }
        public System.Windows.Style OK { get; set; }

        /// <summary>
        /// Picks the row style for an IPDeviceItemExport from its StateType.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            IPDeviceItemExport tmp = item as IPDeviceItemExport;
            if (tmp != null)
            {
                switch (tmp.StateType)
                {
                    case IPDeviceItemExport.StateTypes.NoPermessionBuckup:
                        style = this.NoPermessionBuckup;
                        break;

                    case IPDeviceItemExport.StateTypes.NoRecordData:
                        style = this.NoRecordData;
                        break;

                    case IPDeviceItemExport.StateTypes.OK:
                        style = this.OK;
                        break;

                    default:
                        style = base.SelectStyle(item, container);
                        break;
                }

            }
            return style;
        }

    }

}
