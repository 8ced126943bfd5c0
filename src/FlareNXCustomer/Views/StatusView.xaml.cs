/*
 * Code-behind of the StatusView control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FlareNXCustomer.Views
{
    public partial class StatusView : UserControl
    {
        public StatusView()
        {
            InitializeComponent();
        }
    }
}
