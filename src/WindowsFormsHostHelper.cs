/*
 * Attached properties for a WindowsFormsHost. Child lets the hosted Windows Forms control be set
 * through a binding or a style. IsMoveFocusToChildEnabled forwards focus that the host receives to
 * that control. Both change callbacks treat their target as a WindowsFormsHost.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ZalmeFen.Controls.Components
{
    public static class WindowsFormsHostHelper
    {
        public static readonly DependencyProperty ChildProperty =
                DependencyProperty.RegisterAttached("Child", typeof(Control),
                typeof(WindowsFormsHostHelper), new UIPropertyMetadata(new PropertyChangedCallback(ChildChangedCallback)));

        public static readonly DependencyProperty IsMoveFocusToChildEnabledProperty =
                DependencyProperty.RegisterAttached("IsMoveFocusToChildEnabled", typeof(bool),
                typeof(WindowsFormsHostHelper), new UIPropertyMetadata(false, new PropertyChangedCallback(IsMoveFocusToChildEnabledChangedCallback)));

        public static Control GetChild(DependencyObject obj)
        {
            return (Control)obj.GetValue(ChildProperty);
        }

        public static void SetChild(DependencyObject obj, Control value)
        {
            obj.SetValue(ChildProperty, value);
        }

        private static void ChildChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsFormsHost windowsFormsHost = d as WindowsFormsHost;
            // A value that is not a Windows Forms Control becomes null, which clears the host's
            // child.
            windowsFormsHost.Child = e.NewValue as Control;
        }

        public static bool GetIsMoveFocusToChildEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMoveFocusToChildEnabledProperty);
        }

        public static void SetIsMoveFocusToChildEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMoveFocusToChildEnabledProperty, value);
        }

        private static void IsMoveFocusToChildEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsFormsHost windowsFormsHost = d as WindowsFormsHost;
            // Detaching before the conditional attach keeps at most one subscription per host:
            // setting true twice still attaches once, and setting false leaves none. Removing a
            // handler that was never added has no effect.
            windowsFormsHost.GotFocus -= new RoutedEventHandler(windowsFormsHost_GotFocus);
            if ((bool)e.NewValue)
                windowsFormsHost.GotFocus += new RoutedEventHandler(windowsFormsHost_GotFocus);
        }

        private static void windowsFormsHost_GotFocus(object sender, RoutedEventArgs e)
        {
            WindowsFormsHost windowsFormsHost = sender as WindowsFormsHost;
            // The child is read when focus arrives, so a control swapped in later through Child
            // still receives focus.
            if (windowsFormsHost != null && windowsFormsHost.Child != null)
            {
                windowsFormsHost.Child.Focus();
            }
        }
    }
}
