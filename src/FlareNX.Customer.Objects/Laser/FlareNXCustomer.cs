/*
 * Wraps the base laser for the customer device, keeping a Ready flag derived from two status
 * values and sending most laser operations through the update manager's ManageTask. The
 * constructor attaches ValueChanged handlers to both status values and starts observing them. Each
 * handler updates its own field under _lock and recomputes Ready as not-interlock-open and
 * laser-ready. Interlock changes also refresh the light status and raise InterlockValueUpdated.
 * Setting a frequency first reads the TYP pair, derives a module temperature from it and sends
 * that, and only on success sets the frequency.
 */
using FlareNX.Customer.Objects.Properties;
using FlareNX.Objects.Base;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Laser;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FlareNX.Customer.Objects.Laser
{
    public class FlareNXCustomer : AbstractLaser, ICustomerLaser
    {
        /// <summary>
        /// Both fields are written only under _lock and combined into Ready; _interlockOpen starts
        /// false and _laserReady true, so Ready starts true.
        /// </summary>
        private bool _interlockOpen;
        private bool _laserReady;

        /// <summary>
        /// Raised after each interlock change, once Ready and the light status have been updated,
        /// with the new interlock value.
        /// </summary>
        public event EventHandler<bool> InterlockValueUpdated;

        public bool Ready
        {
            get => GetPropertyValue<bool>();
            private set => SetPropertyValue(value);
        }

        public FlareNXCustomer(ILaserCom com, ILaserUpdateManager manager) : base(com, manager)
        {
            // Ready starts true and stays so until a status handler reports otherwise.
            Ready = true;
            _laserReady = true;
            // Each handler is attached before its matching Observe call, so it is in place when
            // observation starts.
            AddInterlockRegistration();
            ObserveInterlock(true);
            AddWarmUpRegistration();
            ObserveLaserWarmUp(true);
        }

        /// <summary>
        /// A missing status value is skipped by the ?. operator, and exceptions go to
        /// HandleException instead of reaching the caller.
        /// </summary>
        public void ObserveInterlock(bool status)
        {
            try
            {
                GetStatusValue(StatusType.ControllerFault, 19)?.Observe(status);
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(ObserveInterlock));
            }
        }

        private void AddInterlockRegistration()
        {
            try
            {
                var value = GetStatusValue(StatusType.ControllerFault, 19);
                if (value == null) { return; }

                // Ready is recomputed inside the lock, but the refresh and the event run after it,
                // because C# does not allow await inside a lock body; for example, args true gives
                // Ready false whatever _laserReady is.
                value.ValueChanged += async (obj, args) =>
                {
                    lock (_lock)
                    {
                        _interlockOpen = args;
                        Ready = !_interlockOpen && _laserReady;
                    }
                    await UpdateLightStatus(default);
                    InterlockValueUpdated?.Invoke(this, args);
                };
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(AddInterlockRegistration));
            }
        }

        /// <summary>
        /// This value is read inversely: args true sets _laserReady and Ready to false, then the
        /// handler observes !args, the opposite of what was just reported.
        /// </summary>
        private void AddWarmUpRegistration()
        {
            var warmUp = GetStatusValue(StatusType.HeadStatus, 1);
            if (warmUp == null) { return; }

            warmUp.ValueChanged += (obj, args) =>
            {
                lock (_lock)
                {
                    _laserReady = !args;
                    Ready = !_interlockOpen && _laserReady;
                    warmUp.Observe(!args);
                }
            };
        }

        /// <summary>
        /// Unlike ObserveInterlock this has no try/catch, so exceptions reach the constructor or
        /// ResetValues.
        /// </summary>
        private void ObserveLaserWarmUp(bool expected)
        {
            var warmUp = GetStatusValue(StatusType.HeadStatus, 1);
            if (warmUp == null) { return; }

            warmUp.Observe(expected);
        }

        /// <summary>
        /// Light status is refreshed only on a non-null reset response; UpdateLightStatus goes
        /// through ManageTask itself, so one managed task runs inside another.
        /// </summary>
        public async Task ResetInterlock(CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                if (await TrySendWithResponse(Commands.ResetInterlock, token) != null)
                {
                    await UpdateLightStatus(token);
                }
            });
        }

        public void StartStatusUpdates(CancellationToken token, GetStatusUpdates onUpdates)
        {
            // Not connected means nothing starts and nothing is reported; cancellation is
            // swallowed, and other exceptions go to HandleException.
            try
            {
                if (!Connected) { return; }

                var tasks = new List<Job>
                {
                    new Job
                    {
                        Task = async () => await RequestStatusUpdates(token, onUpdates),
                        Type = ExecutionType.Periodic
                    }
                };

                // Queues the periodic status request with a 1000 interval on the update manager.
                LaserUpdateManager?.StartQueue(tasks, token, 1000);
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                HandleException(ex, nameof(StartStatusUpdates));
            }
        }

        public override async Task UpdatePulseCounter(CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () => await base.UpdatePulseCounter(token));
        }

        /// <summary>
        /// The base frequency is set only when SetNewLaserModuleTemp returns true; on false it has
        /// already reported the failure.
        /// </summary>
        public override async Task SetPulseFrequency(int freq, CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                if (await SetNewLaserModuleTemp(freq, token))
                {
                    await base.SetPulseFrequency(freq, token);
                }
            });
        }

        public override async Task SwitchLightState(CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () => await base.SwitchLightState(token));
        }

        /// <summary>
        /// Called from the interlock handler, ResetInterlock and ResetLaser, so every light-status
        /// refresh goes through the manager.
        /// </summary>
        protected override async Task UpdateLightStatus(CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () => await base.UpdateLightStatus(token));
        }

        /// <summary>
        /// Has no ManageTask wrapper of its own; SetPulseFrequency calls it inside its managed
        /// task. Every failure path reports the same message and returns false.
        /// </summary>
        public async Task<bool> SetNewLaserModuleTemp(int freq, CancellationToken token)
        {
            try
            {
                var response = await TrySendWithResponse(Commands.GetTYP, token);
                if (response == null ||
                    !response.TryParseTypResponseParameters(out var result))
                {
                    HandleError(Resources.UnableToCalculateLMT);
                    return false;
                }

                // A parsed pair of (0, 0) counts as no data, the same default pair
                // GetTypParameters reports on failure.
                if (result.Key == 0 &&
                    result.Value == 0)
                {
                    HandleError(Resources.UnableToCalculateLMT);
                    return false;
                }

                if (!Helpers.CalculateLmtFromTyp(result, freq, out var rounded))
                {
                    HandleError(Resources.UnableToCalculateLMT);
                    return false;
                }

                var command = $"{Commands.GetSetLMTemp} {rounded}";
                var temperatureResponse = await TrySendWithResponse(command, token);

                // Success means only that some response came back; its content is not checked.
                return temperatureResponse != null;
            }
            catch (Exception ex)
            {
                HandleException(ex, nameof(SetNewLaserModuleTemp));
                return false;
            }
        }

        /// <summary>
        /// The callback gets the default pair (0.0, 0) when the response is null or unparsable;
        /// exceptions from the callback are also caught by HandleException.
        /// </summary>
        public async Task GetTypParameters(CancellationToken token, TypParametersAsyncCallBack responseCallBack)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                try
                {
                    var response = await TrySendWithResponse(Commands.GetTYP, token);

                    var parameters = new KeyValuePair<double, int>();
                    if (response != null &&
                        response.TryParseTypResponseParameters(out var result))
                    {
                        parameters = result;
                    }
                    await responseCallBack.Invoke(parameters);
                }
                catch (Exception ex)
                {
                    HandleException(ex, nameof(GetTypParameters));
                }
            });
        }

        public async Task SetTYP(string par1, string par2, CancellationToken token, ConfirmSuccessAsync confirm)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                // Joins par1 and par2 with '|' after a space, so "a" and "b" give Commands.GetTYP
                // + " a|b".
                var command = Commands.GetTYP + " " + par1 + "|" + par2;
                var response = await TrySendWithResponse(command, token);

                if (response != null)
                {
                    await confirm.Invoke();
                }
            });
        }

        public override async Task SetPulseCount(int newValue, CancellationToken token)
        {
            // The count is only sent in burst mode; in any other mode the call does
            // nothing.
            if (PulseMode != PulseMode.Burst) { return; }

            await LaserUpdateManager.ManageTask(async () =>
            {
                await base.SetPulseCount(newValue, token);
            });
        }

        public override async Task SetPulseMode(PulseMode mode, CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                await base.SetPulseMode(mode, token);
            });
        }

        /// <summary>
        /// confirm runs from finally, so once the managed task runs it gets false if the send or
        /// the refresh throws and true otherwise; token reaches only UpdateLightStatus.
        /// </summary>
        public async Task ResetLaser(InvokeWhenComplete confirm, CancellationToken token)
        {
            await LaserUpdateManager.ManageTask(async () =>
            {
                bool success = true;
                try
                {
                    await LaserCom.SendNoResponseAndWait(Commands.ResetController, 10000);
                    await UpdateLightStatus(token);
                }
                catch (Exception ex)
                {
                    HandleException(ex, nameof(ResetLaser));
                    success = false;
                }
                finally
                {
                    confirm.Invoke(success);
                }
            });
        }

        /// <summary>
        /// Restores the constructor's starting state under the lock, then resumes observing both
        /// status values with true before the base reset.
        /// </summary>
        public override void ResetValues()
        {
            lock (_lock)
            {
                _interlockOpen = false;
                _laserReady = true;
                Ready = !_interlockOpen && _laserReady;
            }

            ObserveLaserWarmUp(true);
            ObserveInterlock(true);
            base.ResetValues();
        }
    }
}
