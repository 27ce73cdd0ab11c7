/*
 * Sets or clears bits of a flags enum value through int arithmetic.
 */
using System;
using System.Globalization;

namespace ZalmeFen.Controls.Components
{
    public static class EnumHelper
    {
        public static T SetFlag<T>(this T value, T bit, bool flag) where T : struct, IComparable, IFormattable, IConvertible
        {
            // Example: 1 with bit 2 set gives 1|2=3, and clearing bit 2 from 3 gives 3&~2=1; T
            // must unbox from a boxed int, so it must be int or an int-based enum.
            if (flag)
                return (T)(object)(Convert.ToInt32(value, CultureInfo.InvariantCulture) | Convert.ToInt32(bit, CultureInfo.InvariantCulture));
            else
                return (T)(object)(Convert.ToInt32(value, CultureInfo.InvariantCulture) & ~Convert.ToInt32(bit, CultureInfo.InvariantCulture));
        }
    }
}
