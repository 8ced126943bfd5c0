/*
 * Models a laser device that it drives with text commands over an ILaserCom, caching each parsed
 * reply in a change-notifying property. Every query and set goes through TrySendWithResponse. That
 * method turns device error replies, missing replies, timeouts and lost connections into
 * OnErrorOccurred events and returns null, so the Update and Set methods write a property only
 * after a usable reply. A timeout is retried up to twice more and then disconnects. A lost
 * connection gets one reconnect on the remembered port. Property writes happen under _lock, and
 * the startup and dynamic reads do nothing until Connect has set Connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solrovio.Communication.Serial.Exceptions;
using Solrovio.Software.Utils.WpfHelpers.ViewModel;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Errors;
using FlareNX.Objects.Base.Properties;
using NLog;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// Abstract base whose virtual members (ResetValues, GetStartUpValues, GetDynamicValues, SetUp,
    /// UpdateLightStatus, UpdatePulseCounter, the Set methods and SwitchLightState) a derived laser
    /// may override; the error, retry and reconnect handling stays here.
    /// </summary>
    public abstract class AbstractLaser : ViewModelBase, ILaser
    {
        protected Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards _comPort and the cached property writes made from async continuations; taken by
        /// Connect, ResetValues, HandleDisconnect, HandleLostConnection and every Update and Set
        /// method.
        /// </summary>
        protected object _lock = new object();
        
        /// <summary>
        /// Port name of the last successful Connect, reused by AttemptReconnect; empty means there
        /// is nothing to reconnect to, and HandleLostConnection then returns null without raising
        /// any event.
        /// </summary>
        private string _comPort;
        protected ILaserUpdateManager LaserUpdateManager;
        /// <summary>
        /// Every command string this class sends is read from this object at send time, so a
        /// derived class that assigns another instance changes all of them.
        /// </summary>
        protected FlareNXBaseCommandSet Commands { get; set; }
        
        
        public event EventHandler OnDisconnect;
        public event EventHandler OnConnect;
        public event EventHandler<ErrorOccuredEventArgs> OnErrorOccurred;
        
        protected AbstractLaser(ILaserCom com, ILaserUpdateManager manager)
        {
            // Null arguments raise NullReferenceException here, not ArgumentNullException.
            LaserCom = com ?? throw new NullReferenceException("Laser Com is null");
            // RequestStatusUpdates and ResetValues walk this list in its order.
            Statuses = StatusRequests.AllStatuses;
            CurrentLightState = SwitchState.Undetermined;
            LaserUpdateManager = manager ?? throw new NullReferenceException("Update Manager is null");
            Commands = new FlareNXBaseCommandSet();
            _comPort = string.Empty;
        }
        
        #region ILaser
        
        /// <summary>
        /// Returns every device-read value to its empty, zero or Undetermined default and resets
        /// each status entry, all under one lock so readers holding _lock never see a half-reset
        /// set; HandleDisconnect calls it.
        /// </summary>
        public virtual void ResetValues()
        {
            lock ( _lock )
            {
                _comPort = string.Empty;
                FirmwareHead = string.Empty;
                FirmwareController = string.Empty;
                SerialController = string.Empty;
                PulseCount = 0;
                PulseCounter = 0;
                PulseFrequency = 0;
                PulseMode = PulseMode.Undetermined;
                CurrentLightState = SwitchState.Undetermined;
                Handshake = false;
                SerialHead = string.Empty;
                foreach ( var status in Statuses)
                {
                    status.ResetAllValues();
                }
            }
        }
        
        public ILaserCom LaserCom { get; }
        
        public List<LaserStatus> Statuses { get; protected set; }
        
        /// <summary>
        /// Written by SetHandshakeOn from the handshake result and cleared by ResetValues.
        /// </summary>
        public bool Handshake
        {
            get => GetPropertyValue<bool>();
            protected set => SetPropertyValue( value );
        }
        
        /// <summary>
        /// Within this class it becomes true only in Connect and false only in HandleDisconnect;
        /// AttemptReconnect leaves it unchanged.
        /// </summary>
        public bool Connected
        {
            get => GetPropertyValue<bool>();
            protected set => SetPropertyValue( value );
        }

        /// <summary>
        /// Returns false without raising OnConnect when LaserCom.Connect reports failure; an
        /// exception is reported through HandleException and also yields false.
        /// </summary>
        public bool Connect(string comName)
        {
            try
            {
                lock ( _lock )
                {
                    if ( LaserCom.Connect(comName) )
                    {
                        _comPort = comName;
                        Connected = true;
                    }
                    else
                    {
                        return false;
                    }

                }
                // Raised after the lock is released, so OnConnect handlers do not run while _lock
                // is held.
                OnConnect?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch ( Exception e )
            {
                HandleException(e);
                return false;
            }
        }

        /// <summary>
        /// Stops the update queue, closes the port, then clears state. If Stop or
        /// LaserCom.Disconnect throws, HandleDisconnect is skipped, so Connected and _comPort keep
        /// their values and only an exception event is raised.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                Stop();
                LaserCom.Disconnect();
                HandleDisconnect();
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Clears cached state and raises OnDisconnect without closing the port;
        /// HandleLostConnection uses it directly when the link is already gone.
        /// </summary>
        private void HandleDisconnect()
        {
            lock ( _lock )
            {
                // ResetValues locks _lock again; Monitor locks are reentrant on the same thread,
                // so this nesting does not deadlock.
                ResetValues();
                _comPort = string.Empty;
                Connected = false;
                // Raised while _lock is still held, so OnDisconnect handlers run inside the lock.
                OnDisconnect?.Invoke(this, new EventArgs());
            }
        }
        
        public SwitchState CurrentLightState
        {
            get => GetPropertyValue<SwitchState>();
            protected set => SetPropertyValue( value );
        }
        
        public PulseMode PulseMode
        {
            get => GetPropertyValue<PulseMode>();
            protected set => SetPropertyValue( value );
        }
        
        public double PulseCounter
        {
            get => GetPropertyValue<double>();
            protected set => SetPropertyValue( value );
        }
        
        public int PulseCount
        {
            get => GetPropertyValue<int>();
            protected set => SetPropertyValue( value );
        }

        public int PulseFrequency
        {
            get => GetPropertyValue<int>();
            protected set => SetPropertyValue( value );
        }
        
        public string SerialHead
        {
            get => GetPropertyValue<string>();
            protected set => SetPropertyValue( value );
        }
        
        public string SerialController
        {
            get => GetPropertyValue<string>();
            protected set => SetPropertyValue( value );
        }
        
        public string FirmwareHead
        {
            get => GetPropertyValue<string>();
            protected set => SetPropertyValue( value );
        }
        
        public string FirmwareController
        {
            get => GetPropertyValue<string>();
            protected set => SetPropertyValue( value );
        }
        
        /// <summary>
        /// Affects only the update manager's queue; the connection stays open.
        /// </summary>
        public void Stop()
        {
            LaserUpdateManager.StopQueue();
        }
        
        /// <summary>
        /// Returns null when no status of that type is in Statuses; otherwise the lookup by
        /// position is left to that status entry.
        /// </summary>
        protected StatusValue GetStatusValue(StatusType type, int pos)
        {
            return Statuses.FirstOrDefault(t => t.StatusType == type)
                ?.GetStatusFromPosition(pos);
        }

        /// <summary>
        /// Does nothing, and skips the callback, when not connected. Each read is awaited before
        /// the next, so this method never has two commands in flight.
        /// </summary>
        public virtual async Task GetStartUpValues(GetStartUpValues getStartUp,
            CancellationToken token)
        {
            try
            {
                if ( !Connected )
                {
                    return;
                }

                await UpdatePulseFrequency(token);
                await UpdateSerialHead(token);
                await UpdateSerialController(token);
                await UpdateFirmwareController(token);
                await UpdateLightStatus(token);
                await UpdateFirmwareHead(token);
                await UpdatePulseMode(token);
                await UpdatePulseCount(token);

          

                // Runs even if some reads failed, because each Update method reports its own
                // errors and returns normally.
                getStartUp?.Invoke();
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// Refreshes only the pulse counter, which is the one value this class treats as changing
        /// while connected.
        /// </summary>
        public virtual async Task GetDynamicValues(CancellationToken token)
        {
            if ( !Connected ) return;
            await UpdatePulseCounter(token);
        }

        /// <summary>
        /// If neither the serial nor the USB handshake command is accepted, raises a handshake
        /// error and then disconnects.
        /// </summary>
        public virtual async Task SetUp(CancellationToken token)
        {
            try
            {
                var result = await SetHandshakeOn(token);
                if ( !result )
                {
                    OnErrorOccurred?.Invoke(this, new SetHandshakeErrorEventArgs());
                    Disconnect();
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// Always ends in Disconnect. Failures here are only logged and raise no OnErrorOccurred
        /// event.
        /// </summary>
        public async Task ShutDown()
        {
            try
            {
                // A default token can never be cancelled, so the shutdown reads cannot be cut
                // short by a caller.
                var token = new CancellationToken();
                Stop();

                if ( Connected )
                {
                    await UpdateLightStatus(token);
                    // Switches off only a light read as On; Off and Undetermined are left alone.
                    if ( CurrentLightState == SwitchState.On ) await SwitchLightState(token);
                }

                Disconnect();
            }
            catch ( Exception e )
            {
                Logger.Error(e);
            }
        }
        #endregion ILaser
        
        
        #region Responses

        /// <summary>
        /// Shared pattern of all Update methods: a null reply means an error was already reported,
        /// so nothing happens; an unparseable reply raises a parse error carrying the raw message;
        /// a parsed value is written under _lock.
        /// </summary>
        public async Task UpdatePulseCount(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSetPulseCount, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiIntResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            PulseCount = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }

        protected async Task UpdatePulseMode(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSetPulseMode, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiPulseResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            PulseMode = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        protected async Task UpdatePulseFrequency(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSetPulseFrequency, token);
                if ( response != null )
                {
                    // The parsed reply arrives as an int. SetPulseFrequency turns an int back into
                    // the device's text form with ConvertIntToDividedFloatString.
                    if ( Helpers.TryParseScpiFloatResponseWithMultiply(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            PulseFrequency = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        public virtual async Task UpdatePulseCounter(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSetPulseCounter, token);
                if ( response != null )
                {
                    // Unlike PulseCount, the counter is stored as a double.
                    if ( Helpers.TryParsePulseCounterResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            PulseCounter = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        protected async Task UpdateSerialHead(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSerialHead, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiStringResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            SerialHead = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        protected async Task UpdateSerialController(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetSerialController, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiStringResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            SerialController = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        protected async Task UpdateFirmwareHead(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetFirmwareHead, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiStringResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            FirmwareHead = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        protected async Task UpdateFirmwareController(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetFirmwareController, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiStringResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            FirmwareController = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// SwitchLightState and ShutDown call this and then decide from CurrentLightState, so an
        /// override must keep that property current.
        /// </summary>
        protected virtual async Task UpdateLightStatus(CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetLightState, token);
                if ( response != null )
                {
                    if ( Helpers.TryParseScpiSwitchResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            CurrentLightState = val;
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// Queries each status in list order. The first null reply or hex parse failure ends the
        /// pass without calling updates, so the callback only ever sees a pass in which every
        /// status was refreshed. Entries refreshed before the failure keep their new values.
        /// </summary>
        public virtual async Task RequestStatusUpdates(CancellationToken token,
            GetStatusUpdates updates)
        {
            try
            {
                foreach ( var status in Statuses )
                {
                    var response = await TrySendWithResponse(status.GetStatusCmd, token);
                    if ( response == null ) return;

                    if ( Helpers.TryParseScpiHexResponse(response, out var val) )
                    {
                        lock ( _lock )
                        {
                            status.UpdateStatusValues(val);
                        }
                    }
                    else
                    {
                        HandleParseError(response.ResponseMessage);
                        return;
                    }
                }

                updates?.Invoke(Statuses);
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        #endregion Responses
        
        #region Set Operations

        public virtual async Task SetPulseCount(int newValue, CancellationToken token)
        {
            // Compared with the cached value outside the try and the lock; an equal value sends
            // nothing.
            if ( PulseCount == newValue ) return;

            try
            {
                // For example, newValue 5 sends "LD:PULS:NUMB 5".
                var formattedCmd = $"{Commands.GetSetPulseCount} {newValue}";
                var response = await TrySendWithResponse(formattedCmd, token);
                if ( response != null )
                {
                    lock ( _lock )
                    {
                        // The cache takes the requested value on any usable reply; the device is
                        // not read back.
                        PulseCount = newValue;
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }

        public virtual async Task SetPulseFrequency(int freq, CancellationToken token)
        {
            try
            {
                if (PulseFrequency == freq) return;
                
                // A failed conversion raises an error event and sends nothing.
                if (!Helpers.ConvertIntToDividedFloatString(freq, out var formatted))
                {
                    HandleError(Resources.UnableToCalculateFrequency);
                   return;
                }
                
                var formattedCmd = Commands.GetSetPulseFrequency + " " +  formatted;
                var response = await TrySendWithResponse(formattedCmd, token);
                if ( response != null )
                {
                    lock ( _lock )
                    {
                        PulseFrequency = freq;
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        
        public virtual async Task SetPulseMode(PulseMode mode, CancellationToken token)
        {
            try
            {
                if ( PulseMode == mode ) return;

                // The device receives the enum's underlying integer, not its name.
                var pulseMode = (int)mode;
                var formattedCmd = $"{Commands.GetSetPulseMode} {pulseMode}";
                var response = await TrySendWithResponse(formattedCmd, token);
                if ( response != null )
                {
                    lock ( _lock )
                    {
                        PulseMode = mode;
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }
        #endregion Set Operations
        
        #region Message Handling
        

        /// <summary>
        /// Re-reads the light state first, so the toggle follows the device rather than a stale
        /// cache: On sends the off command and Off sends the on command. After a usable reply the
        /// cache is set to the expected state without another read.
        /// </summary>
        public virtual async Task SwitchLightState(CancellationToken token)
        {
            try
            {
                await UpdateLightStatus(token);
                var cmd = string.Empty;
                var expected = SwitchState.Undetermined;
                switch ( CurrentLightState )
                {
                    case SwitchState.On:
                        cmd = Commands.SwitchLightOff;
                        expected = SwitchState.Off;
                        break;
                    case SwitchState.Off:
                        cmd = Commands.SwitchLightOn;
                        expected = SwitchState.On;
                        break;
                    // No command is chosen for Undetermined, so the empty-command check below
                    // reports NoCommand and nothing is sent.
                    case SwitchState.Undetermined:
                        expected = SwitchState.Undetermined;
                        break;
                    // Any other enum value returns silently with no event.
                    default:
                        return;
                }

                if ( string.IsNullOrEmpty( cmd ) )
                {
                    HandleError(Resources.NoCommand);
                    return;
                }
                var response = await TrySendWithResponse(cmd, token);
                if ( response != null )
                {
                    lock ( _lock )
                    {
                        CurrentLightState = expected;
                    }
                }
            }
            catch ( Exception e )
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Tries the serial handshake first and falls back to the USB form only when the first is
        /// refused, returns an error reply or times out.
        /// </summary>
        protected async Task<bool> SetHandshakeOn(CancellationToken token)
        {
            try
            {
                var set = await TrySetHandshake(Commands.SerialHandshakeOn, token);

                if (!set)
                {
                    set = await TrySetHandshake(Commands.USBHandshakeOn, token);
                }

                Handshake = set;
                return set;
            }
            catch( Exception e )
            {
                HandleException(e);
                return false;
            }
        }

        /// <summary>
        /// Uses LaserCom directly rather than TrySendWithResponse. A timeout therefore just yields
        /// false with no retry or disconnect, and an error reply raises no device-error event.
        /// Other exceptions reach the catch in SetHandshakeOn.
        /// </summary>
        private async Task<bool> TrySetHandshake(string cmd, CancellationToken token)
        {
            try
            {
                var result = await LaserCom.SendWithResponse(cmd, token);
                // True only for a non-null reply without its Error flag.
                return result != null && !result.Error;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Sends one caller-given command as a task of the update manager. The raw LaserCom call
        /// gets none of the retry, reconnect or error-reply checks of TrySendWithResponse.
        /// </summary>
        public async Task SendSingleCommandWithResponse(string cmd, CancellationToken token, GetLaserResponse response)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                try
                {
                    var r = await LaserCom.SendWithResponse(cmd, token);

                    // Error-flagged replies are passed to the callback as well; only null replies
                    // are dropped.
                    if (r is not null)
                    {
                        response?.Invoke(r);
                    }
                }
                catch (Exception e)
                {
                    HandleException(e);
                }
            }, ExecutionType.Once);
        }

        /// <summary>
        /// Single send path for queries and sets: returns the reply only when it is non-null and
        /// not flagged Error, and null in every other case, after raising the matching event.
        /// </summary>
        protected async Task<FlareNXResponse> TrySendWithResponse(string command,
            CancellationToken token)
        {
            try
            {
                var r = await LaserCom.SendWithResponse(command, token);
                if ( r != null ) return ValidResponse(r, command) ? r : null;
                HandleError(Resources.FailedNoResponse);
                return null;
            }
            catch (TimeoutException)
            {
                return await HandleTimeout(command, token);
            }
            catch (NotConnectedException)
            {
                return await HandleLostConnection(command, token);
            }
            catch (TaskCanceledException)
            {
                // Cancellation returns null with no event, so a cancelled Update leaves its
                // property unchanged without reporting anything.
                return null;
            }
            catch (Exception e)
            {
                // Passes the command as the name argument, so the exception event records which
                // command failed instead of this method's name.
                HandleException(e, command);
                return null;
            }
        }

        /// <summary>
        /// Called after one timeout and tries up to two more sends. If all three sends time out, a
        /// timeout event is raised and the laser disconnects. An exception other than a timeout
        /// escapes this catch handler to the calling Update or Set method, whose own catch reports
        /// it.
        /// </summary>
        private async Task<FlareNXResponse> HandleTimeout(string command,
            CancellationToken token)
        {
            var attempts = 0;
            while ( attempts < 2 )
            {
                try
                {
                    var r = await LaserCom.SendWithResponse(command, token);
                    if ( r != null ) return ValidResponse(r, command) ? r : null;
                    HandleError(Resources.FailedNoResponse);
                    return null;
                }
                catch (TimeoutException)
                {
                    attempts++;
                }
            }

            OnErrorOccurred?.Invoke(this, new TimeoutOccuredEventArgs());
            Disconnect();
            return null;
        }
        
        /// <summary>
        /// An error-flagged reply raises a device-error event with its code and the command that
        /// caused it.
        /// </summary>
        protected bool ValidResponse(FlareNXResponse response, string cmd)
        {
            if ( !response.Error ) return true;
            HandleScpiError(response?.Code, cmd);
            return false;
        }
        
        /// <summary>
        /// CallerMemberName fills in the calling member: a call from UpdatePulseCount reports
        /// "UpdatePulseCount", and one from the lambda in SendSingleCommandWithResponse reports
        /// that method's name.
        /// </summary>
        protected void HandleException(Exception ex, [CallerMemberName] string name = "")
        {
            OnErrorOccurred?.Invoke(this, new ExceptionOccurredEventArgs(ex, name));
            Logger.Error( ex );
        }
        
        /// <summary>
        /// The try keeps an exception thrown by an OnErrorOccurred handler from escaping; it is
        /// re-raised as an exception event. If a handler throws again there, that second exception
        /// is not caught here.
        /// </summary>
        protected void HandleScpiError(string code, string cmd)
        {
            try
            {
                OnErrorOccurred?.Invoke(this, new DeviceErrorEventArgs(code, cmd));
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// Same handler protection as HandleScpiError, carrying the unparsed reply text.
        /// </summary>
        protected void HandleParseError(string response)
        {
            try
            {
                OnErrorOccurred?.Invoke(this, new ParseErrorEventArgs(response));
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        
        /// <summary>
        /// With a remembered port, reconnects once and resends the command once. If the reconnect
        /// fails or anything throws, it stops the queue, raises a connection-lost event and resets
        /// state through HandleDisconnect without calling LaserCom.Disconnect.
        /// </summary>
        private async Task<FlareNXResponse> HandleLostConnection(string cmd, CancellationToken token)
        {
            try
            {
                lock ( _lock )
                {
                    // Checked under _lock because HandleDisconnect clears _comPort under the same
                    // lock.
                    if ( string.IsNullOrEmpty(_comPort) ) return null;
                }

                if ( AttemptReconnect() )
                {
                    var r = await LaserCom.SendWithResponse(cmd, token);
                    if ( r != null ) return ValidResponse(r, cmd) ? r : null;
                    HandleError(Resources.FailedNoResponse);
                    return null;
                }

                Stop();
                OnErrorOccurred?.Invoke(this, new ConnectionLostEventArgs());
                HandleDisconnect();
                return null;
            }
            catch (Exception)
            {
                Stop();
                OnErrorOccurred?.Invoke(this, new ConnectionLostEventArgs());
                HandleDisconnect();
                return null;
            }
        }

        /// <summary>
        /// Calls LaserCom.Connect directly, so Connected is not changed and OnConnect is not raised
        /// on a successful reconnect.
        /// </summary>
        private bool AttemptReconnect()
        {
            return LaserCom.Connect(_comPort);
        }
        
        /// <summary>
        /// Same handler protection as HandleScpiError, carrying a plain message.
        /// </summary>
        protected void HandleError (string msg)		
        {
            try
            {
                OnErrorOccurred?.Invoke(this, new ErrorOccuredEventArgs(msg));
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }
        #endregion
    }
}
