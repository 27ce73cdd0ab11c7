/*
 * The example application; App.xaml names its start window.
 */
using System.Windows;

namespace ZalmeFen.Controls.Components.Example
{
    public partial class App : Application
    {
    }
}
