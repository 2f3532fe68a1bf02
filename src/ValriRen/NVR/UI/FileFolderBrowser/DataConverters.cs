/*
 * WPF value converters that turn file-browser item values into display forms: a byte count into
 * size text, a date into text, and an icon name into an image. Each Convert casts its input
 * directly, so the bound value must be a long, a DateTime or a string. ConvertBack in all three
 * returns an empty string and parses nothing back.
 */
using System;

using System.Globalization;
using System.Windows.Data;


using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.UI.FileFolderBrowser
{
    /// <summary>
    /// file size to string
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A size of -1 renders as a single space; any other value is formatted by
            // FileSizeToString.
            if((long)value == -1)
            {
                return " ";
            }
            return value = SizeMeasurementToStringConversions.FileSizeToString((long)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value = string.Empty;
        }
    }

    /// <summary>
    /// date-time to string
    /// </summary>
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dt = (DateTime)value;
            // Year 1900 is the marker date that LocalFileBrowserUIHelper gives drive and parent
            // entries, so those rows show no date.
            if (dt.Year == 1900)
            {
                return value = string.Empty;
            }
            else
            {
                return value = dt.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value = string.Empty;
        }
    }

    /// <summary>
    /// item-type to image
    /// </summary>
    public class ItemImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new helper is made for each conversion; the result is null when no embedded
            // resource name ends with the given string.
            LocalFileBrowserUIHelper l = new LocalFileBrowserUIHelper();
            return l.GetIconImage((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value = string.Empty;
        }
    }
}
