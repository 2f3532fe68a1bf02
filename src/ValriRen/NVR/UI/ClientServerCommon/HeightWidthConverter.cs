using System;
using System.Windows.Data;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Used to convert a parameter value into either a width or height
    /// that will be used on a scrollviewer children.
    /// </summary>
    public class HeightWidthConverter : IValueConverter
    {
        /// <summary>
        /// Subtracts the parameter from the bound value, and a negative result becomes 50. Example:
        /// 400 and 120 give 280, 100 and 120 give 50, and exactly zero stays 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double new_value = System.Convert.ToDouble(value) - System.Convert.ToDouble(parameter);

            if (new_value < 0) {
                new_value = 50;
            }

            object o = new_value;

            return o;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }



}
