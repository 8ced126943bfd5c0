/*
 * Code-behind of the TypSet control, together with a multi-value converter that bundles its bound
 * inputs into one array.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace FlareNXCustomer.Views
{
    public partial class TypSet : UserControl
    {
        public TypSet()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Hands both entered values on as one object[].
    /// </summary>
    public class ValuesToArrayConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Clone returns a new array, so the result is not the array instance WPF passed in.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Binding back is not supported; a two-way multibinding using this converter throws.
            throw new NotSupportedException();
        }
    }
}
