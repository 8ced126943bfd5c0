/*
 * Binds the pulse frequency and pulse count inputs to an ICustomerLaser and sends validated user
 * values to it. The constructor builds both inputs with their rules, wraps LoadSetValues in a
 * start-up callback and resets the inputs on disconnect. OnConnectAsync prepares the laser and
 * hands it that callback, which replaces both inputs with the laser's current values. Each command
 * sends its request with the one shared cancellation token. Any exception is passed to
 * HandleException with the command name.
 */
using FlareNX.Objects.Base.Contracts;
using FlareNXCustomer.Validation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Solrovio.Software.Utils.WpfHelpers.Commands;
using FlareNX.Customer.Objects.Laser;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// The  <see cref="ViewModelBaseExtension"/> for the laser and all laser related actions
    /// </summary>
    public class LaserViewModel : ViewModelBaseExtension
    {
        #region members

        /// <summary>
        /// The laser
        /// </summary>
        public ICustomerLaser Laser
        {
            get => GetPropertyValue<ICustomerLaser>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Startup Values
        /// </summary>
        public GetStartUpValues StartUp;

        /// <summary>
        /// The value validator
        /// </summary>
        private readonly LaserValueValidator _validator;

        /// <summary>
        /// Pulse frequency as user input
        /// </summary>
        public UserSetValue UserSetPulseFrequency
        {
            get => GetPropertyValue<UserSetValue>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Pulse counter as user input
        /// </summary>
        public UserSetValue UserSetPulseCount
        {
            get => GetPropertyValue<UserSetValue>();
            set => SetPropertyValue(value);
        }


        #endregion members
        #region Constructor

        /// <summary>
        /// The <see cref="LaserViewModel"/>
        /// </summary>
        /// <param name="laser"></param>
        public LaserViewModel(ICustomerLaser laser)
        {
            // One validator serves both numeric commands. It checks a raw string against the rules
            // held by the given UserSetValue.
            _validator = new LaserValueValidator();
            Laser = laser;
            // Every laser call in this class uses this single source's token.
            Token = new System.Threading.CancellationTokenSource();
            // The inputs carry their rules from the start, so nothing passes unchecked before the
            // start-up values load.
            UserSetPulseFrequency = new UserSetValue
                { Rules = { RuleLibrary.NoEmptyString, RuleLibrary.IntContainsOnlyNumbers, RuleLibrary.NotBelow0, new MaxNumberRule(2010) } };
            // Count uses the same rule set as frequency, with the upper limit 255 in place of
            // 2010.
            UserSetPulseCount = new UserSetValue
                { Rules = { RuleLibrary.NoEmptyString, RuleLibrary.IntContainsOnlyNumbers, RuleLibrary.NotBelow0, new MaxNumberRule(255) } };

            // The laser gets this callback in OnConnectAsync, so the inputs can be filled once
            // start-up values have been read.
            StartUp = new GetStartUpValues(LoadSetValues);
            // The handler reads the properties when it runs, so it resets whichever inputs
            // LoadSetValues last put in place, not the ones built above.
            laser.OnDisconnect += (_, _) => { UserSetPulseCount.Reset(); UserSetPulseFrequency.Reset(); };
        }
        #endregion Constructor
        #region methods
        /// <inheritdoc />
        public override async Task OnConnectAsync()
        {
            // The three steps are awaited in turn: setup, then start-up values (which hold the
            // callback), then dynamic values. There is no catch here, so a failing step skips the
            // later ones and the exception goes to the caller.
            await Laser.SetUp(Token.Token);
            await Laser.GetStartUpValues(StartUp, Token.Token);
            await Laser.GetDynamicValues(Token.Token);

        }

        #endregion methods
        #region Commands

        /// <summary>
        /// Change the pulse frequency
        /// </summary>
        public ICommand SetPulseFrequency
        {
            get
            {
                // Each read of the property builds a new command instance around the same logic.
                return new AwaitableDelegateCommand<string>(async (input) =>
                {
                    try
                    {
                        // A false result ends the command without contacting the laser.
                        if (!_validator.Validate(UserSetPulseFrequency, input))
                            return;

                        // Conversion runs only after validation. For example, "1500" becomes 1500
                        // and is sent. Any exception from conversion or sending is caught below.
                        var freq = Convert.ToInt32(input);
                        await Laser.SetPulseFrequency(freq, Token.Token);

                    }
                    catch (Exception e)
                    {
                        // The exception is reported and not rethrown, so the command always
                        // completes.
                        HandleException(e, nameof(SetPulseFrequency));
                    }


                });
            }
        }


        /// <summary>
        /// Change pulse mode
        /// </summary>
        public ICommand ChangePulseMode
        {
            get
            {
                return new AwaitableDelegateCommand<PulseMode>(async (mode) =>
                {

                    try
                    {
                        // The mode goes to the laser as is, with no validation step.
                        await Laser.SetPulseMode(mode, Token.Token);
                    }
                    catch (Exception e)
                    {
                        HandleException(e, nameof(ChangePulseMode));
                    }

                });
            }
        }

        /// <summary>
        /// Reset the Counter
        /// </summary>
        public ICommand UpdatePulseCounter
        {
            get
            {
                return new AwaitableDelegateCommand(async () =>
                {

                    try
                    {
                        // This command takes no input and only forwards the token.
                        await Laser.UpdatePulseCounter(Token.Token);

                    }
                    catch (Exception e)
                    {
                        HandleException(e, nameof(UpdatePulseCounter));
                    }

                });
            }
        }

        /// <summary>
        /// Sets a new value for the pulse counter
        /// </summary>
        public ICommand SetNewPulseCountValue
        {
            get
            {
                return new AwaitableDelegateCommand<string>(async (input) =>
                {

                    try
                    {
                        // Same flow as the frequency command, but checked against the count rules.
                        if (!_validator.Validate(UserSetPulseCount, input))
                            return;

                        var count = Convert.ToInt32(input);
                        await Laser.SetPulseCount(count, Token.Token);

                    }
                    catch (Exception e)
                    {
                        HandleException(e, nameof(SetNewPulseCountValue));
                    }


                });
            }
        }



        #endregion Commands
        #region callbacks

        /// <summary>
        /// get values from the laser that are Set by the user
        /// </summary>
        private void LoadSetValues()
        {
            try
            {

                // The property gets a new object rather than changes to the old one, so bindings
                // to the property see the change. Value comes from the laser and is not run
                // through the rules.
                UserSetPulseFrequency = new UserSetValue()
                {
                    Value = Laser.PulseFrequency,
                    Rules = new List<ValidationRule>()
                    {
                        RuleLibrary.NoEmptyString,
                        RuleLibrary.IntContainsOnlyNumbers,
                        RuleLibrary.NotBelow0,
                    }
                };
                // After this Add, the rules match the constructor's set: three library rules plus
                // a maximum of 2010.
                UserSetPulseFrequency.Rules.Add(new MaxNumberRule(2010));

                UserSetPulseCount = new UserSetValue
                {
                    Rules = new List<ValidationRule>()
                        {
                            RuleLibrary.NoEmptyString,
                            RuleLibrary.IntContainsOnlyNumbers,
                            RuleLibrary.NotBelow0,
                        },
                };
                UserSetPulseCount.Rules.Add(new MaxNumberRule(255));
                // Here Value is set after the rules, the reverse of the frequency block. Both
                // blocks end with the same kind of object.
                UserSetPulseCount.Value = Laser.PulseCount;
            }
            catch (Exception e)
            {
                // A failure here leaves the earlier inputs in place and only
                // reports the error.
                HandleException(e, nameof(LoadSetValues));
            }

        }
        #endregion callbacks
    }
}
