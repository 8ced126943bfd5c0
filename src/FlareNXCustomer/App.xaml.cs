/*
 * Builds a single laser object over the real serial factory and the update manager. It shares that
 * object and one dispatcher wrapper among the four view models, then shows the window. The first
 * close request is held back so the programme can shut down through the main view model.
 */
using System.ComponentModel;
using System.Windows;
using FlareNX.Customer.Objects.Laser;
using FlareNX.Objects.Base.Laser;
using FlareNXCustomer.Objects;
using FlareNXCustomer.ViewModels;
using FlareNXCustomer.Views;
using Solrovio.Communication.Serial;

namespace FlareNXCustomer
{
    /// <summary>
    /// The start: creates the laser stack, the dialog helpers and the view models, joins them and
    /// shows the main window. Closing the window exits through ExitProgramme.
    /// </summary>
    public partial class App : Application
    {
        private bool _exiting;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var laser = new FlareNX.Customer.Objects.Laser.FlareNXCustomer(
                new FlareNXLaserCom(new Rs232Factory()), new FlareNXUpdateManager());
            var dispatcher = new DispatcherWrapper(Dispatcher);
            var notifier = new Notifier(new AsyncLockManager());
            var viewModel = new MainWindowViewModel(laser, notifier, dispatcher,
                new LaserViewModel(laser), new StatusViewModel(laser, dispatcher), new TerminalViewModel(laser, dispatcher));

            var window = new MainWindow { DataContext = viewModel };
            // The handler is an async lambda, so WPF regains control at its first await; anything
            // that affects the close must be set before that point.
            window.Closing += async (_, args) => await OnClosing(viewModel, args);
            MainWindow = window;
            window.Show();
        }

        private async System.Threading.Tasks.Task OnClosing(MainWindowViewModel viewModel, CancelEventArgs args)
        {
            // Any Closing after the first one is let through unchanged, so the window can really
            // close once shutdown is under way.
            if (_exiting) return;
            // Cancel is set before the await, because WPF reads it as soon as the handler returns
            // at its first await.
            args.Cancel = true;
            _exiting = true;
            await viewModel.ExitProgramme();
        }
    }
}
