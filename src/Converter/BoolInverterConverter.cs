/*
 * Binding converter that negates booleans in both directions. Any non-boolean value becomes true
 * when it is not null and false when it is null, without negation.
 */
using System;
using System.Windows.Data;

namespace ZalmeFen.Controls.Components.Converter
{
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
                return !(bool)value;
            else
                return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack applies the same rule, so for booleans the converter is its own inverse.
            if (value is bool)
                return !(bool)value;
            else
                return value != null;
        }
    }
}
