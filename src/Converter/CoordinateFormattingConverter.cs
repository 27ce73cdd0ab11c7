/*
 * Formats only the first of two or three float coordinates, using fewer decimals as the smallest
 * magnitude among them grows; if any value is not a float, the result is null. Formatting uses
 * CultureInfo.CurrentCulture, and the culture argument is not read.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ZalmeFen.Controls.Components.Converter
{
    public class CoordinateFormattingConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            float x = 0.0f;
            float y = 0.0f;
            float z = 0.0f;

            string result = null;

            if (values.All(v => v is float))
            {
                x = (float)values[0];
                y = (float)values[1];

                double absValue = Math.Min(Math.Abs(x), Math.Abs(y));
                if (values.Length > 2)
                {
                    z = (float)values[2];
                    absValue = Math.Min(absValue, Math.Abs(z));
                }
                // The digit count comes from the smallest absolute value and is clamped to 1..5,
                // which gives 5 down to 1 decimals. For x=123.4 and y=56.7, ceil(log10 56.7)=2, so
                // the format is "f4" and the result is "123.4000". A minimum of 0.05 clamps to 1
                // and gives "f5".
                int decCnt = (int)Math.Ceiling(Math.Log10(absValue));
                if (decCnt > 5)
                    decCnt = 5;
                else if (decCnt < 1)
                    decCnt = 1;

                string format = "f" + (6 - decCnt).ToString(CultureInfo.InvariantCulture);

                result = x.ToString(format, CultureInfo.CurrentCulture);
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
