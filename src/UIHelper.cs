/*
 * Hit-testing helpers: finding the TreeViewItem under a point, and telling whether a point lies in
 * the upper half of an element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ZalmeFen.Controls.Components
{
    public static class UIHelper
    {
        public static UIElement GetUIElement(ItemsControl container, Point position)
        {
            // Walks up the visual tree from the element that was hit and returns the nearest
            // TreeViewItem ancestor, or null if there is none.
            UIElement obj = container.InputHitTest(position) as UIElement;
            if (obj != null)
            {
                for (; obj != null; obj = VisualTreeHelper.GetParent(obj) as UIElement)
                {
                    if (obj is TreeViewItem)
                        return obj;
                }
            }

            return null;
        }

        public static bool IsPositionAboveElement(UIElement element, Point relativePosition)
        {
            // element must be a FrameworkElement, and the point must be relative to it.
            if (relativePosition.Y < ((FrameworkElement)element).ActualHeight / 2)
                return true;
            else
                return false;
        }
    }
}
