/*
 * Code-behind of the main window; it only loads its XAML.
 */
using System.Windows;

namespace FlareNXCustomer.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
