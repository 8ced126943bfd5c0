// STAND-IN: the MaterialDesignThemes package is not served here. This stands in for its dialog
// host with the members the program calls. Show puts the content in a dialog window over the main
// window, whose content is disabled meanwhile as under the package's overlay, and completes with
// the parameter passed to CloseDialogCommand. Only that command closes the dialog; closing the
// main window closes it too, with null.
using System.ComponentModel;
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
            var result = new TaskCompletionSource<object>();
            var owner = Application.Current?.MainWindow;
            if (owner is { IsVisible: false }) owner = null;
            var covered = owner?.Content as UIElement;

            var window = new Window
            {
                Content = content,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            window.CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, e) =>
            {
                result.TrySetResult(e.Parameter);
                window.Close();
            }));
            CancelEventHandler ownerClosing = (_, _) =>
            {
                result.TrySetResult(null);
                window.Close();
            };
            window.Closing += (_, e) => e.Cancel = !result.Task.IsCompleted;
            window.Closed += (_, _) =>
            {
                if (owner != null) owner.Closing -= ownerClosing;
                if (covered != null) covered.IsEnabled = true;
            };
            if (owner != null) owner.Closing += ownerClosing;

            if (covered != null) covered.IsEnabled = false;
            window.Show();
            return result.Task;
        }
    }
}
