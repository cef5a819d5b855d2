/*
 * Produces header text for a device group in a grouped list. It reads the first Device in the
 * group and picks a label from its flags.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using CMSDataModel;


namespace RecordSetting.ValueConverter
{
    public class DeviceGroupToTypeConverter : IValueConverter
    {

        /// <summary>
        /// Expects a GroupItem whose content is a non-empty CollectionViewGroup of Device; other
        /// input throws. The CMS check comes first, then NVR before DVR. A non-CMS device that is
        /// neither yields an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            GroupItem item = value as GroupItem;
            CollectionViewGroup group = item.Content as CollectionViewGroup;
            Device game = group.Items[0] as Device;
            string strTitle = "";

            if (!game.IsCMS)
            {
                if (game.IsNVR) { strTitle +="NVR   "; }
                else if (game.IsDVR) strTitle += "DVR   ";
                else strTitle += "";
            }
            else
            {
                if (game.IsCMS_NVR) strTitle += "CMS NVR   ";
                else strTitle += "CMS   ";
            }

            return strTitle;
        }

        /// <summary>
        /// Conversion is one-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException(); ;
        }
    }
}
