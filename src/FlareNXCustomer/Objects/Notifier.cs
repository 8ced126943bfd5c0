/*
 * Shows modal dialogs to the user: a serial port picker, parameter entry, error messages, simple
 * notifications and an error log. Each dialog is opened inside IAsyncLockManager.AwaitAndInvoke,
 * so only one dialog runs at a time, and a call that waits longer than the lock timeout gets a
 * null result. Failures are passed to HandleException, which logs them and then shows an error
 * dialog through InformUserOfError. That dialog queues for the same lock once the failed call has
 * released it.
 */
using FlareNX.Objects.Base.Errors;
using FlareNXCustomer.Properties;
using FlareNXCustomer.ViewModels;
using MaterialDesignThemes.Wpf;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using FlareNXCustomer.Views;

namespace FlareNXCustomer.Objects
{
    public class Notifier : INotifier
    {
        private readonly IAsyncLockManager _lockManager;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();



        public Notifier(IAsyncLockManager lockManager)
        {
            _lockManager = lockManager ?? throw new ArgumentNullException(nameof(lockManager));
        }

        public async Task<string> SelectPort()
        {
            try
            {
                // Port names are de-duplicated before use, and an empty list returns without
                // opening a dialog.
                var data = CustomerUIHelpers.RemoveDuplicateStringsFromCollection(SerialPort.GetPortNames().ToList());

                if (!data.Any())
                {
                    return string.Empty;
                }

                var vm = new ComSelectViewModel(data);

                var result = await _lockManager.AwaitAndInvoke(async () =>
                {
                    return await DialogHost.Show(new ComSelect()
                    {
                        DataContext = vm,
                    });

                });

                // The dialog result is used only if it is a string; a timeout (null) or any other
                // result type gives an empty string.
                return result as string ?? string.Empty;
            }
            catch (Exception ex)
            {
                await HandleException(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the raw dialog result. It is null on a lock timeout or an error, so callers must
        /// check it.
        /// </summary>
        public async Task<object> GetTypParameters(TypParameterViewModel vm)
        {
            try
            {
                return await _lockManager.AwaitAndInvoke(async () =>
                {
                    return await DialogHost.Show(new TypSet()
                    {
                        DataContext = vm,
                    });
                });
            }
            catch (Exception ex)
            {
                await HandleException(ex);
                return null;
            }
        }

        public async Task<bool> InformUserOfError(Error error)
        {
            try
            {
                // The message shown is the error's timestamp and message joined by " : ".
                var vm = new ErrorPageViewModel(error.TimeStamp + " : " + error.Message);

                var result = await _lockManager.AwaitAndInvoke(async () =>
                {
                    await DialogHost.Show(new ErrorPageView
                    {
                        DataContext = vm,
                    });

                    return Task.CompletedTask;
                });

                // The lambda returns a non-null completed task once the dialog closes. A null
                // result therefore means the lock timed out or AwaitAndInvoke caught an exception,
                // and either case yields false.
                return result != null;
            }
            catch (Exception ex)
            {
                // Errors are only logged here, not routed through HandleException, because
                // HandleException calls this method to report them.
                _logger.Error(ex);
                return false;
            }
        }

        public async Task NotifyUserSimpleNotification(string message)
        {
            try
            {

                await _lockManager.AwaitAndInvoke(async () =>
                {
                    await DialogHost.Show(new Notification
                    {
                        DataContext = new NotificationViewModel { Message = message, CanClose = true },
                    });
                    return Task.CompletedTask;
                });


            }
            catch (Exception ex)
            {
                await HandleException(ex);
            }
        }

        public void ShowBlockingNotification(NotificationViewModel nvm)
        {
            try
            {
                var notification = new Notification
                {
                    DataContext = nvm
                };

                // Fire-and-forget: the method returns immediately, while the dialog waits for the
                // lock on a thread-pool task.
                Task.Run(async () =>
                {
                    await _lockManager.AwaitAndInvoke(async () =>
                    {
                        await DialogHost.Show(notification);
                        return Task.CompletedTask;
                    });
                });
            }
            catch (Exception e)
            {
                _logger.Info(e);
                //Nothing to do here
            }

        }

        public async Task DisplayWaitingMessages(ObservableCollection<Error> errors)
        {
            try
            {
                var vm = new LogViewModel(errors);

                await _lockManager.AwaitAndInvoke(async () =>
                {
                    await DialogHost.Show(new LogView()
                    {
                        DataContext = vm,
                    });

                    return Task.CompletedTask;
                });

            }
            catch (Exception ex)
            {
                await HandleException(ex);
            }
        }

        private async Task HandleException(Exception ex)
        {
            try
            {
                _logger.Error(ex);
                // The message is built from the localized unexpected-error text, a line break and
                // the exception's message.
                var error = new Error(Resources.UnexpectedErrorOrException + ". \r\n " + ex.Message);
                await InformUserOfError(error);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
