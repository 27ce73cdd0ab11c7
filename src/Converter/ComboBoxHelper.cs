/*
 * Attached properties that only store values on an element for templates or styles to read.
 * ItemsPopupBottomContent holds any object and defaults to null. Watermark holds a string and
 * defaults to empty. No change callbacks are registered, so setting them does nothing beyond what
 * bindings to them do.
 */
using System.Windows;

namespace ZalmeFen.Controls.Components.Converter
{
    public static class ComboBoxHelper
    {
        public static readonly DependencyProperty ItemsPopupBottomContentProperty =
                DependencyProperty.RegisterAttached("ItemsPopupBottomContent", typeof(object),
                typeof(ComboBoxHelper), new UIPropertyMetadata(null));

        /// <summary>
        /// Because of the empty string default, GetWatermark returns "" rather than null on
        /// elements where it was never set.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
                DependencyProperty.RegisterAttached("Watermark", typeof(string),
                typeof(ComboBoxHelper), new UIPropertyMetadata(string.Empty));

        public static object GetItemsPopupBottomContent(DependencyObject obj)
        {
            return obj.GetValue(ItemsPopupBottomContentProperty);
        }

        public static void SetItemsPopupBottomContent(DependencyObject obj, object value)
        {
            obj.SetValue(ItemsPopupBottomContentProperty, value);
        }

        public static string GetWatermark(DependencyObject obj)
        {
            return (string)obj.GetValue(WatermarkProperty);
        }

        public static void SetWatermark(DependencyObject obj, string value)
        {
            obj.SetValue(WatermarkProperty, value);
        }
    }
}
