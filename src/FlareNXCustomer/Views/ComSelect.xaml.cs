/*
 * Code-behind of the ComSelect control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FlareNXCustomer.Views
{
    public partial class ComSelect : UserControl
    {
        public ComSelect()
        {
            InitializeComponent();
        }
    }
}
