/*
 * Maps booleans to Visibility for bindings, optionally inverted. Because ProvideValue returns the
 * converter itself, it can be used inline in markup.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ZalmeFen.Controls.Components.Converter
{
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        public bool Invert { get; set; }
        public Visibility FalseState { get; set; }

        public BoolToVisibilityConverter()
        {
            this.FalseState = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Evaluates as (!b ^ Invert) ? FalseState : Visible. True shows the element, and false
            // gives FalseState (Collapsed unless changed); Invert swaps the two. Convert.ToBoolean
            // turns null into false.
            return !System.Convert.ToBoolean(value, CultureInfo.InvariantCulture) ^ Invert ? FalseState : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false, or to true when Invert is set.
            return (Visibility)value == Visibility.Visible ^ Invert;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
