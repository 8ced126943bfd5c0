using Solrovio.Software.Utils.WpfHelpers.Commands;
using FlareNX.Customer.Objects.Laser;
using FlareNX.Objects.Base.Errors;
using FlareNXCustomer.Objects;
using FlareNXCustomer.Properties;
using FlareNXCustomer.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using NLog;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// The <see cref="ViewModelBaseExtension"/> for the <see cref="Properties.Resources.MainViewName"/>
    /// </summary>
    public class MainWindowViewModel : ViewModelBaseExtension
    {
        #region members

        /// <summary>
        /// the Logger
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Value validator
        /// </summary>
        private readonly LaserValueValidator _validator;

        /// <summary>
        /// The dispatcher
        /// </summary>
        private readonly IDispatcherWrapper _dispatcher;

        /// <summary>
        /// Indicates if there messages waiting for user inspection
        /// </summary>
        public bool MessagesWaiting
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// The Laser <see cref="LaserViewModel"/>
        /// </summary>
        public LaserViewModel LaserViewModel
        {
            get => GetPropertyValue<LaserViewModel>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// The Status View <see cref="StatusViewModel"/>
        /// </summary>
        public StatusViewModel StatusViewModel
        {
            get => GetPropertyValue<StatusViewModel>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// the Terminal <see cref="TerminalViewModel"/>
        /// </summary>
        public TerminalViewModel TerminalViewModel
        {
            get => GetPropertyValue<TerminalViewModel>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// the currently visible <see cref="ViewModelBaseExtension"/>
        /// </summary>
        public ViewModelBaseExtension CurrentViewModel
        {
            get => GetPropertyValue<ViewModelBaseExtension>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// An Observable Collection of errors
        /// </summary>
        public ObservableCollection<Error> ErrorMessageQueue { get; }

         /// <summary>
        /// The software Version
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string SoftwareVersion => Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();

        /// <summary>
        /// The software name
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string SoftwareName => "Flare NX Customer Software";

        /// <summary>
        /// the laser
        /// </summary>
        public ICustomerLaser Laser
        {
            get => GetPropertyValue<ICustomerLaser>();
            set => SetPropertyValue(value);
        }

        #endregion members
        #region Constructors

        /// <summary>
        /// A <see cref="MainWindowViewModel"/> for the main window 
        /// </summary>
        /// <param name="laser">the <see cref="ICustomerLaser"/> Laser</param>
        /// <param name="notifier">the <see cref="INotifier"/> for Messagebox actions</param>
        /// <param name="dispatcher">The wrapper to dispatch commands to the main UI thread</param>
        /// <param name="laserVm"><see cref="LaserViewModel"/> to use</param>
        /// <param name="statusVm"><see cref="StatusViewModel"/> to use</param>
        /// <param name="terminal"><see cref="TerminalViewModel"/> to use</param>
        /// <exception cref="ArgumentNullException">Throws an ArgumentNullException</exception>
        public MainWindowViewModel(
            ICustomerLaser laser, INotifier notifier, IDispatcherWrapper dispatcher,
            LaserViewModel laserVm, StatusViewModel statusVm, TerminalViewModel terminal) : base(notifier)
        {
            Laser = laser ?? throw new ArgumentNullException(nameof(laser));
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            LaserViewModel = laserVm ?? throw new ArgumentNullException(nameof(laserVm));
            StatusViewModel = statusVm ?? throw new ArgumentNullException(nameof(statusVm));
            // Unlike the other view models, terminal is not null-checked, yet Register subscribes
            // to its events and would throw on null.
            TerminalViewModel = terminal;

            // The status view is shown first; the terminal replaces it only through OpenTerminal.
            CurrentViewModel = StatusViewModel;

            _validator = new LaserValueValidator();
            ErrorMessageQueue = new ObservableCollection<Error>();
            Token = new CancellationTokenSource();
            // Register must run after every view model and the laser are assigned, since it
            // subscribes to their events.
            Register();
        }

        #endregion Constructors
        #region methods

        /// <summary>
        /// register Delegates amd callbacks for events.
        /// </summary>
        private void Register()
        {
            LaserViewModel.OnError += async (_, args) =>
            {
                await HandleError(args.Error);
            };
            StatusViewModel.OnError += async (_, args) =>
            {
                await HandleError(args.Error);
            };

            // A laser error that reports a disconnect starts the port selection loop again after
            // the error is shown.
            Laser.OnErrorOccurred += async (_, args) =>
            {
                await HandleError(args.Error);
                if (args.Disconnect)
                {
                    await Connect();
                }
            };

            // The interlock event drives the stop logic in HandleInterlockValueChange.
            Laser.InterlockValueUpdated += async (_, args) =>
            {
                await HandleInterlockValueChange(args);
            };

            TerminalViewModel.OnClose += (_, _) =>
            {
                CurrentViewModel = StatusViewModel;
            };

            TerminalViewModel.OnError += async (_, args) =>
            {
                await Notifier.InformUserOfError(args.Error);
            };
        }

        /// <inheritdoc />
        public override async Task OnConnectAsync()
        {

            // Laser values are loaded before status polling starts, matching the set-up order in
            // LaserViewModel.
            await LaserViewModel.OnConnectAsync();
            StatusViewModel.OnConnectSync();



        }

        /// <summary>
        /// Puts up a notification and stops the laser if interlock triggered. disables interlock feed back.
        /// Upon reset restart.
        /// </summary>
        /// <param name="status"><see cref="bool"/> indicates if interlock is on or off</param>
        /// <returns></returns>
        public async Task HandleInterlockValueChange(bool status)
        {
            try
            {
                // True means the interlock opened: stop first, before anything that waits on the
                // user.
                if (status) // interlock off/tripped
                {
                    Laser.Stop();
                    // Observation is turned off so further interlock updates do not pile up while
                    // the notification is open.
                    Laser.ObserveInterlock(false);
                    // This waits until the user dismisses the notification.
                    await Notifier.NotifyUserSimpleNotification(Properties.Resources.InterLockOpen);
                    // Status updates are restarted after the user acknowledges the open interlock.
                    StatusViewModel.OnConnectSync();
                    return;
                }
                // A false value resets the interlock on the laser and only then resumes observing
                // it.
                await Laser.ResetInterlock(Token.Token); // reset
                Laser.ObserveInterlock(true);
            }
            catch (Exception ex)
            {
                await HandleException(ex);
            }
        }

        #endregion methods
        #region commands

        /// <summary>
        /// Shows the Port dialog
        /// </summary>
        public ICommand ConnectToPort
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {

                    try
                    {
                        await Connect();
                    }
                    catch (Exception e)
                    {
                        await HandleException(e);
                    }


                });
            }
        }

        /// <summary>
        /// (Re)Connect to the Laser
        /// </summary>
        /// <returns></returns>
        private async Task Connect()
        {
            try
            {
                var connected = false;

                // The loop only ends on a successful connect; an empty port choice or a failed
                // connect asks for a port again.
                while (!connected)
                {
                    var port = await Notifier.SelectPort();
                    // With no port on the machine SelectPort returns at once, so the next ask waits
                    // a second instead of spinning the thread.
                    if (string.IsNullOrEmpty(port))
                    {
                        await Task.Delay(1000);
                        continue;
                    }

                    if (!Laser.Connect(port))
                    {
                        var e = new Error(Properties.Resources.CouldNotConnect);
                        // A failed connect is queued and shown as an error before asking again.
                        await HandleError(e);
                        continue;
                    }

                    // The flag is set before OnConnectAsync, so an exception there does not
                    // restart the loop but goes to the catch.
                    connected = true;
                    await OnConnectAsync();
                }
            }
            catch (Exception ex)
            {
                await HandleException(ex);
            }

        }

        /// <summary>
        /// Disconnects from the port
        /// </summary>
        public ICommand Disconnect
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {
                    try
                    {
                        Laser?.Disconnect();
                        // Disconnecting always reopens port selection instead of leaving the
                        // window without a laser.
                        await Connect();
                    }
                    catch (Exception e)
                    {

                        await HandleException(e);
                    }
                });
            }
        }

        /// <summary>
        /// Switch the light state. -> State is stored inside <see cref="ICustomerLaser"/>
        /// </summary>
        public ICommand LightSwitch
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {
                    try
                    {
                        await Laser.SwitchLightState(Token.Token);
                    }
                    catch (Exception e)
                    {
                        await HandleException(e);
                    }
                });
            }
        }

        /// <summary>
        /// Sets parameter_1, and parameter_2 in <see cref="NonVolatileMemory"/>
        /// </summary>
        public ICommand SetTYP
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {
                    try
                    {
                        // get the parameters 
                        var action = new TypParametersAsyncCallBack(async (parameters) =>
                        {
                            var userValues = TypParametersAsUserValues(parameters); // translate them into value objects
                            var param1 = userValues.Key;
                            var param2 = userValues.Value;

                            var res = await GetUserTypParamsInput(param1, param2); // ask user to Change/confirm them

                            // Both values are null when the user cancelled the dialog; then
                            // nothing is written.
                            if (res.Key is not null && res.Value is not null)
                                await SetTyp(res.Key, res.Value); // set new values if user confirms
                        });

                        // The laser reads the current parameters and calls the callback with them;
                        // the dialog opens from inside that callback.
                        await Laser.GetTypParameters(Token.Token, action);
                    }
                    catch (Exception e)
                    {

                        await HandleException(e);
                    }
                });
            }
        }

        /// <summary>
        /// Set TYP parameters
        /// </summary>
        /// <param name="para1"><see cref="UserSetValue"/> for TYP parameter 1</param>
        /// <param name="para2"><see cref="UserSetValue"/> for TYP parameter 2</param>
        /// <returns></returns>
        private async Task SetTyp(UserSetValue para1, UserSetValue para2)
        {
            // The success notification is shown only if the laser invokes this callback.
            var success = new ConfirmSuccessAsync(async () => await Notifier.NotifyUserSimpleNotification(Properties.Resources.ParametersSetSuccess));

            // The values are sent to the laser as strings built with ToString.
            await Laser.SetTYP(para1.Value.ToString(), para2.Value.ToString(), Token.Token, success);
        }

        /// <summary>
        /// Generate TYP Parameters
        /// </summary>
        /// <param name="parameters">Typ parameters from tag <see cref="Validation.Constants.DevOptionTagsGet.GetTyp"/></param>
        /// <returns><see cref="KeyValuePair{TKey, TValue}"/> where Key <see cref="UserSetValue"/> for TYP parameter 1, Value <see cref="UserSetValue"/> for TYP parameter 2</returns>
        /// <seealso cref="Validation.Constants.DevOptionTagsGet.GetTyp"/>
        private static KeyValuePair<UserSetValue, UserSetValue> TypParametersAsUserValues(
            KeyValuePair<double, int> parameters)
        {
            // create the user inputs
            var paraUserValue1 = new UserSetValue
            {
                Rules = new List<ValidationRule> // set some rules 
                {
                    RuleLibrary.NoEmptyString,
                    RuleLibrary.DoubleOrInt,
                },
                Value = parameters.Key
            };

            var paraUserValue2 = new UserSetValue
            {
                Rules = new List<ValidationRule> // set some rules 
                {
                    RuleLibrary.NoEmptyString,
                    RuleLibrary.DoubleOrInt,
                },
                Value = parameters.Value
            };

            return new KeyValuePair<UserSetValue, UserSetValue>(paraUserValue1, paraUserValue2);
        }

        /// <summary>
        /// Show a display for the user to input new Parameter one/ two for Typ command
        /// </summary>
        /// <param name="para1">Parameter one of command</param>
        /// <param name="para2">Parameter two of command</param>
        /// <returns></returns>
        private async Task<KeyValuePair<UserSetValue?, UserSetValue?>> GetUserTypParamsInput(UserSetValue para1,
            UserSetValue para2)
        {
            var resp = new KeyValuePair<UserSetValue?, UserSetValue?>();

            var viewModel = new TypParameterViewModel() { Para1 = para1, Para2 = para2 };

            var hasError = true;
            while (hasError)
            {
                // A null result means the dialog was closed; the default pair with null members is
                // returned.
                var changedParameters = await Notifier.GetTypParameters(viewModel);

                if (changedParameters is null)
                    return resp;

                // The dialog result is treated as a two-element object array: index 0 for
                // parameter 1, index 1 for parameter 2.
                var para1Valid = _validator.Validate(para1, ((object[])changedParameters)[0]);
                var para2Valid = _validator.Validate(para2, ((object[])changedParameters)[1]);
                // A non-short-circuit & runs both validations so each parameter gets its own error
                // message.
                if (para1Valid & para2Valid)
                {
                    hasError = false;
                    resp = new KeyValuePair<UserSetValue, UserSetValue>(para1, para2); // return values the user chooses
                }
                else
                {
                    // Both messages are joined and the dialog is shown again until both values
                    // pass or the user cancels.
                    viewModel.ErrorMessage = para1.ErrorMessage + " \r\n " + para2.ErrorMessage;
                }
            }

            return resp;
        }

        /// <summary>
        /// Resets the laser
        /// </summary>
        public ICommand ResetLaser
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {

                    try
                    {
                        var notificationVM = new NotificationViewModel { Message = Resources.Resetting };

                        // The laser calls this when the reset ends; only then may the blocking
                        // notification be closed.
                        var writeBack = new InvokeWhenComplete((success) =>
                        {
                            notificationVM.CanClose = true;

                            if (success)
                                notificationVM.Message = Resources.ResetComplete;
                            else
                                notificationVM.Message = Resources.UnexpectedErrorOrException;
                        });

                        // The notification opens before the reset starts so the user cannot act
                        // during it.
                        Notifier.ShowBlockingNotification(notificationVM);


                        try
                        {
                            await Laser.ResetLaser(writeBack, Token.Token);
                        }
                        catch
                        {
                            // A reset that throws has ended too, so the notification can be closed.
                            writeBack(false);
                            throw;
                        }
                    }
                    catch (Exception e)
                    {
                        await HandleException(e);
                    }

                });
            }
        }

        /// <summary>
        /// Opens the terminal
        /// </summary>
        public ICommand OpenTerminal
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CurrentViewModel = TerminalViewModel;
                });
            }
        }

        /// <summary>
        /// handle unexpected exceptions
        /// log and display it in a messagebox.
        /// </summary>
        /// <param name="ex"><see cref="Exception"/> to handle</param>
        private async Task HandleException(Exception ex)
        {
            try
            {
                _logger.Error(ex);
                // The user sees a generic prefix followed by the exception message; the full
                // exception goes to the log.
                var error = new Error(Properties.Resources.UnexpectedErrorOrException + ". \r\n " + ex.Message);

                await HandleError(error);
            }
            catch (Exception e)
            {
                // Errors while reporting are only logged, so error handling can never throw back
                // into a command.
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Handle Known errors
        /// Puts all errors inside a collection and displays message box next time it gets invoked
        /// </summary>
        /// <param name="error"><see cref="Error"/></param>
        private async Task HandleError(Error error)
        {
            try
            {
                // The collection is bound to the view, so it is changed on the UI thread through
                // the dispatcher.
                await _dispatcher.Invoke(() =>
                {
                    ErrorMessageQueue.Add(error);
                });

                var closed = await Notifier.InformUserOfError(error);
                // Messages count as waiting when the user did not close the error dialog.
                MessagesWaiting = !closed;
            }
            catch (Exception e)
            {
                _logger.Info(e);
            }
        }


        /// <summary>
        /// Show error messages in ErrorMessageQueue if any to user
        /// </summary>
        public ICommand DisplayWaitingMessages
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {
                    try
                    {
                        // The queue is not cleared here; only the waiting flag is reset
                        // afterwards.
                        await Notifier.DisplayWaitingMessages(ErrorMessageQueue);
                        // when done reset
                        MessagesWaiting = false;

                    }
                    catch (Exception e)
                    {
                        await HandleException(e);
                    }
                }, () => ErrorMessageQueue.Count > 0);
            }
        }
        /// <summary>
        /// Exit the programme
        /// </summary>
        /// <returns></returns>
        public async Task ExitProgramme()
        {
            try
            {
                // Laser shutdown failures are only logged, so the finally block always shuts down
                // the application.
                await Laser.ShutDown();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                Application.Current.Shutdown();
            }

        }

        #endregion commands
    }
}
