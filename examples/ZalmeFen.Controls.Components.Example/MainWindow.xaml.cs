/*
 * The example window; its view model is MainViewModel.
 */
using System.Windows;

namespace ZalmeFen.Controls.Components.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new MainViewModel();
        }
    }
}
