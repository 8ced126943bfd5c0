using Solrovio.Software.Utils.WpfHelpers.Commands;
using FlareNX.Customer.Objects.Laser;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Laser;
using FlareNXCustomer.Objects;
using FlareNXCustomer.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using NLog;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// <see cref="ViewModelBaseExtension"/> in charge of the <see cref="TerminalView"/>
    /// </summary>
    public class TerminalViewModel : ViewModelBaseExtension
    {
        #region members

        /// <summary>
        /// Current command 
        /// </summary>
        public UserSetValue CurrentCommand
        {
            get => GetPropertyValue<UserSetValue>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Archive of old commands
        /// </summary>
        public List<string> CommandArchive { get; set; }

        /// <summary>
        /// What am I usually showing in the little box ? that's right - messages on the laser terminal
        /// </summary>
        public ObservableCollection<TerminalMessage> Messages
        {
            get => GetPropertyValue<ObservableCollection<TerminalMessage>>();
            set => SetPropertyValue(value);
        }

        #endregion members
        #region fields

        /// <summary>
        /// the Logger
        /// </summary>
        private Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// recall the commands 
        /// </summary>
        private int _commandPosition;

        /// <summary>
        /// The <see cref="ICustomerLaser"/> used by the view model will be free threaded - so be careful.
        /// </summary>
        private readonly ICustomerLaser _laser;

        /// <summary>
        /// Dispatcher wrapped to run asynchronous code and make them class (thus "dispatch" to the main UI thread)
        /// </summary>
        private readonly IDispatcherWrapper _dispatcher;

        /// <summary>
        /// Laser response 
        /// </summary>
        private readonly GetLaserResponse _laserResponse;

        /// <summary>
        /// Value Validation
        /// </summary>
        private readonly LaserValueValidator _validator;

        #endregion fields

        #region Constructor

        public TerminalViewModel(ICustomerLaser laser, IDispatcherWrapper dispatcher)
        {
            _laser = laser ?? throw new ArgumentNullException(nameof(laser));
            _validator = new LaserValueValidator();

            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            Messages = new ObservableCollection<TerminalMessage>();
            Token = new System.Threading.CancellationTokenSource();
            CommandArchive = new List<string>();
            CurrentCommand = new UserSetValue()
            {
                Rules = new List<ValidationRule>
                {
                    RuleLibrary.NoEmptyString,
                }
            };

            _laserResponse = new GetLaserResponse(AddResponse);

            // On disconnect archive, messages and input are cleared on the UI thread.
            _laser.OnDisconnect += (_, _) => _dispatcher.Invoke(Reset);
        }

        #endregion Constructor

        #region Commands

        /// <summary>
        /// Sends a command to the terminal
        /// </summary>
        public ICommand SendCommand
        {
            get
            {
                return new DelegateCommand<string>((input) =>
                {
                    try
                    {
                        if (CurrentCommand is not null)
                        {
                            if (!_validator.Validate(CurrentCommand, input))
                            {
                                // On invalid input the input field shows the error text instead of
                                // the command, and nothing is archived or sent.
                                CurrentCommand.Value = CurrentCommand.ErrorMessage;
                                return;
                            }

                            CurrentCommand.Value = input;


                            // Only commands that pass validation go into the recall archive.
                            CommandArchive.Add(CurrentCommand.Value.ToString());

                            SendMessage(input);

                        }

                        // The input is replaced with a fresh empty value after each send, or if
                        // CurrentCommand was null.
                        CurrentCommand = new UserSetValue()
                        {
                            Rules = new List<ValidationRule>
                            {
                                RuleLibrary.NoEmptyString,
                            }
                        };
                        // The recall position is set one past the last entry, so direction -1
                        // fetches the latest command.
                        _commandPosition =
                            CommandArchive.Count; // reset the commands archive  - after processing stuff

                    }
                    catch (Exception e)
                    {
                        HandleException(e, nameof(SendCommand));
                    }
                   

                });
            }
        }

        /// <summary>
        /// Recall 
        /// </summary>
        public ICommand FetchCommand
        {
            get
            {
                return new DelegateCommand<int>((direction) =>
                {
                    try
                    {
                        // Direction is added as given, e.g. position 3 with -1 gives entry 2;
                        // out-of-range positions give null and change nothing.
                        var position = _commandPosition + direction;
                        var command = CommandArchive?.ElementAtOrDefault(position);

                        if (command is null)
                            return;
                        CurrentCommand = new UserSetValue()
                        {
                            Value = command,
                            Rules = new List<ValidationRule> { RuleLibrary.NoEmptyString, }
                        };
                        _commandPosition = position;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }

                });
            }
        }

        #endregion Commands

        /// <summary>
        /// Sends a command Message to the laser
        /// </summary>
        /// <param name="msg">The command</param>
        private void SendMessage(string msg)
        {
            try
            {
                // laser interface call doesn't handle errors
                _laser?.SendSingleCommandWithResponse(msg, Token.Token, _laserResponse);

                _dispatcher.Invoke(() => { Messages?.Add(new TerminalMessage(msg)); });

            }
            catch (Exception e)
            {
                HandleException(e, nameof(SendMessage));
            }
        }

        /// <summary>
        /// Add the result to the <see cref="Messages"/>
        /// </summary>
        /// <param name="resp"></param>
        private void AddResponse(FlareNXResponse resp)
        {
            try
            {
                _dispatcher.Invoke(() => { Messages?.Add(new TerminalMessage(resp)); });
            }
            catch (Exception e)
            {
                HandleException(e, nameof(AddResponse));
            }
        }


        /// <summary>
        /// Reset the Model 
        /// </summary>
        protected override void Reset()
        {
            // Everything is replaced on the UI thread because the collections are bound to the
            // view.
            _dispatcher.Invoke(() =>
            {
                CommandArchive = new List<string>();
                Messages = new ObservableCollection<TerminalMessage>();
                // The new value has the same rule as the one built in the constructor and after
                // each send.
                CurrentCommand = new UserSetValue { Rules = { RuleLibrary.NoEmptyString } };
            });
        }
    }
}
