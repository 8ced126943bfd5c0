/*
 * Code-behind of the Notification control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FlareNXCustomer.Views
{
    public partial class Notification : UserControl
    {
        public Notification()
        {
            InitializeComponent();
        }
    }
}
