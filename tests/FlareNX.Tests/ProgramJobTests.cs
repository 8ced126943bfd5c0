/*
 * Runs the program's view models through ProgramRig. Commands are started with the Run extensions
 * and awaited, and the simulated user answers port, TYP and notification dialogs from queues. The
 * simulated device is steered to raise faults, lose replies or stop answering. xUnit creates a
 * class instance per test, so each test gets a new rig from the field, and Dispose tears it down.
 * Most tests first await Connect, after which status polling keeps running, so later state is
 * awaited with LaserRig.WaitUntil instead of read at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Contracts;
using FlareNXCustomer.Properties;
using Xunit;
using BaseText = FlareNX.Objects.Base.Properties.Resources;

namespace FlareNX.Tests
{
    /// <summary>
    /// One test a job of the program, through MainWindowViewModel and the view models it owns.
    /// </summary>
    public class ProgramJobTests : IDisposable
    {
        private readonly ProgramRig _rig = new ProgramRig();

        public void Dispose() => _rig.Dispose();

        [Fact]
        public async Task Connect_AsksAgainOnFailure_ThenFillsValuesAndPolls()
        {
            // The queued LPT1 fails, so the user sees CouldNotConnect and is asked a second time,
            // and the second answer connects.
            _rig.User.Ports.Enqueue("LPT1");
            await _rig.Connect();

            Assert.True(_rig.User.Saw(Resources.CouldNotConnect));
            Assert.Equal(2, _rig.User.PortDialogs);
            var laser = _rig.Laser;
            Assert.True(laser.Connected);
            Assert.Equal("NXH-1001", laser.SerialHead);
            Assert.Equal("NXC-2002", laser.SerialController);
            Assert.Equal("1.4.2", laser.FirmwareHead);
            Assert.Equal("2.0.7", laser.FirmwareController);
            // After connecting, the device values are read in and copied into the edit fields:
            // 1000 Hz and a pulse count of 1.
            Assert.Equal(1000, laser.PulseFrequency);
            Assert.Equal(PulseMode.Continuous, laser.PulseMode);
            Assert.Equal(SwitchState.Off, laser.CurrentLightState);
            Assert.Equal(3000000000d, laser.PulseCounter);
            Assert.Equal(1000, _rig.Main.LaserViewModel.UserSetPulseFrequency.Value);
            Assert.Equal(1, _rig.Main.LaserViewModel.UserSetPulseCount.Value);
            // Two SYST:FAULT requests show that polling repeats rather than running once.
            await LaserRig.WaitUntil(() => _rig.CountReceived("SYST:FAULT") >= 2);
        }

        [Fact]
        public async Task StatusView_ListsOnlySetFlags()
        {
            await _rig.Connect();
            // 0x5 sets bits 0 and 2, so one fault group appears with those two positions, and
            // position 2 has mask 0x00000004.
            _rig.Device.HeadFault = 0x5;

            var statuses = _rig.Main.StatusViewModel;
            await LaserRig.WaitUntil(() => statuses.CurrentStatuses.Count == 1);
            var fault = statuses.CurrentStatuses.Single();
            Assert.Equal("HEAD:FAULT", fault.GetStatusCmd);
            Assert.Equal(new[] { 0, 2 }, fault.StatusValues.Select(v => v.Position));
            Assert.Equal("0x00000004", fault.StatusValues[1].Mask);
        }

        [Fact]
        public async Task LightSwitch_SendsTheOpposite_AndUnknownStateReportsNoCommand()
        {
            // Before connecting, the light state is unknown, so nothing is sent and the user sees
            // NoCommand.
            await _rig.Main.LightSwitch.Run();
            Assert.True(_rig.User.Saw(BaseText.NoCommand));

            await _rig.Connect();
            // Each press sends the opposite of the current state: off goes on, then back off.
            await _rig.Main.LightSwitch.Run();
            Assert.True(_rig.Device.Emission);
            await _rig.Main.LightSwitch.Run();
            Assert.False(_rig.Device.Emission);
            Assert.Equal(SwitchState.Off, _rig.Laser.CurrentLightState);
        }

        [Fact]
        public async Task PulseFrequency_SetsModuleTemperatureThenFrequency_InvalidSendsNothing()
        {
            var laserVm = _rig.Main.LaserViewModel;
            // 2011 is above the 2010 maximum, so it is rejected before any connection is needed.
            await laserVm.SetPulseFrequency.Run("2011");
            Assert.Equal(Resources.MaxValue + " 2010", laserVm.UserSetPulseFrequency.ErrorMessage);
            await _rig.Connect();

            // 1500 sends one module temperature command, 28.0, and one frequency command with the
            // value converted to 1.500.
            await laserVm.SetPulseFrequency.Run("1500");
            Assert.Equal(1.5, _rig.Device.FrequencyKHz);
            Assert.Equal(28.0, _rig.Device.ModuleTemperature);
            Assert.Equal(1, _rig.CountReceived("TEMP:LMT:SET 28.0"));
            Assert.Equal(1, _rig.CountReceived("LD:PULS:FRE 1.500"));

            // Commands containing a space carry a value; this count must not grow while the
            // too-large and non-digit inputs are rejected, and the laser keeps 1500.
            var sent = _rig.Device.Received.Count(c => c.Contains(' '));
            await laserVm.SetPulseFrequency.Run("2011");
            Assert.Equal(Resources.MaxValue + " 2010", laserVm.UserSetPulseFrequency.ErrorMessage);
            await laserVm.SetPulseFrequency.Run("15a0");
            Assert.Equal(Resources.OnlyInts, laserVm.UserSetPulseFrequency.ErrorMessage);
            Assert.Equal(sent, _rig.Device.Received.Count(c => c.Contains(' ')));
            Assert.Equal(1500, _rig.Laser.PulseFrequency);
        }

        [Fact]
        public async Task ChangePulseMode()
        {
            await _rig.Connect();
            // Gated is stored on the device as mode 2.
            await _rig.Main.LaserViewModel.ChangePulseMode.Run(PulseMode.Gated);
            Assert.Equal(2, _rig.Device.PulseMode);
            Assert.Equal(PulseMode.Gated, _rig.Laser.PulseMode);
        }

        [Fact]
        public async Task PulseCount_IsSentOnlyInBurstMode()
        {
            await _rig.Connect();
            var laserVm = _rig.Main.LaserViewModel;

            // In the mode left by connecting, a pulse count is not sent.
            await laserVm.SetNewPulseCountValue.Run("10");
            Assert.Equal(0, _rig.CountReceived("LD:PULS:NUMB 10"));

            await laserVm.ChangePulseMode.Run(PulseMode.Burst);
            // In Burst mode the limit is 255, so 256 is refused with the maximum in the message,
            // and 10 reaches both device and laser.
            await laserVm.SetNewPulseCountValue.Run("256");
            Assert.Equal(Resources.MaxValue + " 255", laserVm.UserSetPulseCount.ErrorMessage);
            await laserVm.SetNewPulseCountValue.Run("10");
            Assert.Equal(10, _rig.Device.PulseCount);
            Assert.Equal(10, _rig.Laser.PulseCount);
        }

        [Fact]
        public async Task UpdatePulseCounter()
        {
            await _rig.Connect();
            // 4000000001 does not fit in an int, and the refreshed counter must keep it exactly.
            _rig.Device.PulseCounter = 4000000001;
            await _rig.Main.LaserViewModel.UpdatePulseCounter.Run();
            Assert.Equal(4000000001d, _rig.Laser.PulseCounter);
        }

        [Fact]
        public async Task Terminal_SendsShowsRecallsAndCloses()
        {
            await _rig.Connect();
            var main = _rig.Main;
            var terminal = main.TerminalViewModel;
            // Opening the terminal makes it the current view, and closing it returns to the status
            // view.
            main.OpenTerminal.Execute(null);
            Assert.Same(terminal, main.CurrentViewModel);

            // Each send adds the user's line and the laser's reply, so both messages are awaited
            // before senders are checked.
            terminal.SendCommand.Execute("SYST:SER");
            await LaserRig.WaitUntil(() => terminal.Messages.Count == 2);
            Assert.Equal(new[] { "SYST:SER", "NXC-2002" }, terminal.Messages.Select(m => m.Message));
            Assert.Equal(new[] { Resources.User, Resources.Laser }, terminal.Messages.Select(m => m.Sender));

            // An empty command is not sent, and the input field shows NoEmptyValues instead.
            terminal.SendCommand.Execute("");
            Assert.Equal(Resources.NoEmptyValues, terminal.CurrentCommand.Value);

            terminal.SendCommand.Execute("LD:PULS:MOD");
            // FetchCommand steps through sent commands: two steps of -1 from the latest land on
            // SYST:SER, and +1 returns to LD:PULS:MOD.
            terminal.FetchCommand.Execute(-1);
            terminal.FetchCommand.Execute(-1);
            Assert.Equal("SYST:SER", terminal.CurrentCommand.Value);
            terminal.FetchCommand.Execute(1);
            Assert.Equal("LD:PULS:MOD", terminal.CurrentCommand.Value);

            terminal.CloseViewModel.Execute(null);
            Assert.Same(main.StatusViewModel, main.CurrentViewModel);
        }

        [Fact]
        public async Task SetTyp_ReasksOnInvalid_CancelSendsNothing_ConfirmSends()
        {
            await _rig.Connect();
            // A null answer cancels the dialog, which opened prefilled with 0.002 and 25, and no
            // TYP command goes out.
            _rig.User.TypAnswers.Enqueue(null);
            await _rig.Main.SetTYP.Run();
            Assert.Equal(0.002, _rig.User.TypDialogs[0].Para1.Value);
            Assert.Equal(25, _rig.User.TypDialogs[0].Para2.Value);
            Assert.DoesNotContain(_rig.Device.Received, c => c.StartsWith("TYP "));

            // x fails the number check, so a third dialog shows MustBeNumber; the valid answer is
            // then sent once, stored and confirmed.
            _rig.User.TypAnswers.Enqueue(new object[] { "x", "30" });
            _rig.User.TypAnswers.Enqueue(new object[] { "0.003", "30" });
            await _rig.Main.SetTYP.Run();
            Assert.Contains(Resources.MustBeNumber, _rig.User.TypDialogs[2].ErrorMessage);
            Assert.Equal(1, _rig.CountReceived("TYP 0.003|30"));
            Assert.Equal(0.003, _rig.Device.TypA);
            Assert.Equal(30, _rig.Device.TypB);
            Assert.Contains(Resources.ParametersSetSuccess, _rig.User.Notifications);

            // A refusal that answers a retry, after a lost reply or a dropped and reconnected
            // link, is reported and not confirmed.
            var refused = new object[] { "0.004", "30.5" };
            // A Func answer runs when the dialog is answered, which arms the fault just before the
            // send. Across the lost reply and the dropped link the command goes out three times,
            // each refusal is reported, and none is confirmed.
            _rig.User.TypAnswers.Enqueue(new Func<object>(() => { _rig.Device.RepliesToLose = 1; return refused; }));
            await _rig.Main.SetTYP.Run();
            _rig.User.TypAnswers.Enqueue(new Func<object>(() => { _rig.Device.DropConnection(); return refused; }));
            await _rig.Main.SetTYP.Run();
            Assert.Equal(3, _rig.CountReceived("TYP 0.004|30.5"));
            Assert.Single(_rig.User.Notifications, n => n == Resources.ParametersSetSuccess);
            // The error reports can arrive after Run returns, so both are awaited, reading the
            // list under its lock.
            await LaserRig.WaitUntil(() => { lock (_rig.User.ShownErrors) return _rig.User.ShownErrors.Count(e => e.Message.Contains("TYP 0.004|30.5")) == 2; });
        }

        [Fact]
        public async Task ResetLaser_BlocksUntilComplete()
        {
            await _rig.Connect();
            // The reset is not awaited yet, so the blocking notification can be checked mid-run:
            // it shows Resetting and cannot be closed until the reset completes.
            var reset = _rig.Main.ResetLaser.Run();
            var notification = _rig.User.Blocking;
            Assert.Equal(Resources.Resetting, notification.Message);
            Assert.False(notification.CanClose);

            await reset;
            Assert.Equal(1, _rig.CountReceived("*RST"));
            Assert.Equal(Resources.ResetComplete, notification.Message);
            Assert.True(notification.CanClose);
        }

        [Fact]
        public async Task Interlock_StopsNotifiesPollsAgain_ThenResets_AndDrivesReady()
        {
            await _rig.Connect();
            var laser = _rig.Laser;

            // Ready follows the polled status, so warming up clears it and the end of warm-up sets
            // it again.
            _rig.Device.SetWarmingUp(true);
            await LaserRig.WaitUntil(() => !laser.Ready);
            _rig.Device.SetWarmingUp(false);
            await LaserRig.WaitUntil(() => laser.Ready);

            // An open interlock notifies the user and clears Ready, and a SYST:FAULT count that
            // still rises shows that polling goes on.
            _rig.Device.SetInterlockOpen(true);
            await LaserRig.WaitUntil(() => _rig.User.Notifications.Contains(Resources.InterLockOpen));
            Assert.False(laser.Ready);
            var polled = _rig.CountReceived("SYST:FAULT");
            await LaserRig.WaitUntil(() => _rig.CountReceived("SYST:FAULT") > polled);

            // Closing the interlock sends one SYST:INT RESET and Ready returns; opening it again
            // must notify a second time.
            _rig.Device.SetInterlockOpen(false);
            await LaserRig.WaitUntil(() => _rig.CountReceived("SYST:INT RESET") == 1);
            await LaserRig.WaitUntil(() => laser.Ready);

            _rig.Device.SetInterlockOpen(true);
            await LaserRig.WaitUntil(() => _rig.User.Notifications.Count(n => n == Resources.InterLockOpen) == 2);
        }

        [Fact]
        public async Task Errors_AreQueuedShownAndListed_TimeoutAsksForAPortAgain()
        {
            await _rig.Connect();
            // A device that stops answering times out during polling, the laser disconnects and a
            // second port dialog opens.
            _rig.Device.Answering = false;

            await LaserRig.WaitUntil(() => _rig.User.PortDialogs == 2);
            Assert.False(_rig.Laser.Connected);
            Assert.True(_rig.User.Saw(BaseText.LaserTimeout));
            Assert.Contains(_rig.Main.ErrorMessageQueue, e => e.Message == BaseText.LaserTimeout);

            // The timeout is also queued, and showing waiting messages logs one entry per queued
            // error and clears MessagesWaiting.
            Assert.True(_rig.Main.DisplayWaitingMessages.CanExecute(null));
            await _rig.Main.DisplayWaitingMessages.Run();
            Assert.Equal(_rig.Main.ErrorMessageQueue.Count, _rig.User.LogEntriesShown);
            Assert.False(_rig.Main.MessagesWaiting);
        }

        [Fact]
        public async Task Disconnect_ResetsEverythingAndAsksForAPort()
        {
            await _rig.Connect();
            _rig.Device.HeadFault = 0x1;
            var main = _rig.Main;
            await LaserRig.WaitUntil(() => main.StatusViewModel.CurrentStatuses.Count == 1);
            main.TerminalViewModel.SendCommand.Execute("SYST:SER");
            await LaserRig.WaitUntil(() => main.TerminalViewModel.Messages.Count == 2);
            _rig.Device.SetWarmingUp(true);
            await LaserRig.WaitUntil(() => !_rig.Laser.Ready);

            // Not awaited; the test waits for the second port dialog instead.
            _ = main.Disconnect.Run();
            await LaserRig.WaitUntil(() => _rig.User.PortDialogs == 2);

            // Everything filled during the session is cleared: identity, frequency, the edit
            // field, terminal messages, statuses and the warm-up Ready state, and an empty send
            // still gets NoEmptyValues.
            Assert.False(_rig.Laser.Connected);
            Assert.Equal(string.Empty, _rig.Laser.SerialHead);
            Assert.Equal(0, _rig.Laser.PulseFrequency);
            Assert.Equal(string.Empty, main.LaserViewModel.UserSetPulseFrequency.Value);
            Assert.Empty(main.TerminalViewModel.Messages);
            Assert.Empty(main.StatusViewModel.CurrentStatuses);
            Assert.True(_rig.Laser.Ready);
            main.TerminalViewModel.SendCommand.Execute("");
            Assert.Equal(Resources.NoEmptyValues, main.TerminalViewModel.CurrentCommand.Value);
        }

        [Fact]
        public async Task Exit_SwitchesEmissionOffAndDisconnects()
        {
            await _rig.Connect();
            // Emission is switched on first, so exiting must turn it off, disconnect and shut the
            // application down.
            await _rig.Main.LightSwitch.Run();
            Assert.True(_rig.Device.Emission);

            await _rig.Main.ExitProgramme();

            Assert.False(_rig.Device.Emission);
            Assert.False(_rig.Laser.Connected);
            Assert.True(WpfApplicationStandIn.ShutdownCalled);
        }
    }
}
