/*
 * Code-behind of the ErrorPageView control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FlareNXCustomer.Views
{
    public partial class ErrorPageView : UserControl
    {
        public ErrorPageView()
        {
            InitializeComponent();
        }
    }
}
