/*
 * Code-behind of the LogView control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FlareNXCustomer.Views
{
    public partial class LogView : UserControl
    {
        public LogView()
        {
            InitializeComponent();
        }
    }
}
