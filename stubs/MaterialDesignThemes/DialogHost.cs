// STAND-IN: the MaterialDesignThemes package is not served here. This stands in for its dialog
// host with the members the program calls: Show puts the content in a modal window and returns
// the parameter passed to CloseDialogCommand; only that command closes the dialog.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public static class DialogHost
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand(nameof(CloseDialogCommand), typeof(DialogHost));

        public static Task<object> Show(object content)
        {
            object result = null;
            var closing = false;
            var owner = Application.Current?.MainWindow;
            var window = new Window
            {
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner is { IsVisible: true } ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
                Owner = owner is { IsVisible: true } ? owner : null,
            };
            window.CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, e) =>
            {
                result = e.Parameter;
                closing = true;
                window.Close();
            }));
            window.Closing += (_, e) => e.Cancel = !closing;
            window.ShowDialog();
            return Task.FromResult(result);
        }
    }
}
