/*
 * Drives the laser object directly through LaserRig against the simulated device. The tests cover
 * a refused handshake, unanswered and lost links, error replies, nested managed calls and stopping
 * the polling queue. Each test connects on COM1 and changes how the simulated device behaves. It
 * then awaits one laser call and checks the commands the device received and the errors collected
 * from OnErrorOccurred.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Errors;
using Xunit;

namespace FlareNX.Tests
{
    public class LaserLineTests
    {
        [Fact]
        public async Task Handshake_FallsBackToUsb_AndARefusalDisconnects()
        {
            var rig = new LaserRig();
            // With the serial handshake refused, SetUp must fall back to USB, sending that command
            // exactly once and ending with Handshake set.
            rig.Device.SerialHandshakeAccepted = false;
            Assert.True(rig.Laser.Connect("COM1"));
            await rig.Laser.SetUp(CancellationToken.None);
            Assert.True(rig.Laser.Handshake);
            Assert.Equal(1, rig.CountReceived("SYST:COM:HAND:USB ON"));

            // A second rig refuses both handshakes, which must give a single
            // SetHandshakeErrorEventArgs and a closed connection.
            var refused = new LaserRig();
            refused.Device.SerialHandshakeAccepted = false;
            refused.Device.UsbHandshakeAccepted = false;
            refused.Laser.Connect("COM1");
            await refused.Laser.SetUp(CancellationToken.None);
            Assert.IsType<SetHandshakeErrorEventArgs>(Assert.Single(refused.Errors));
            Assert.False(refused.Laser.Connected);
        }

        [Fact]
        public async Task ThreeTimeouts_RaiseTimeoutAndDisconnect()
        {
            var rig = new LaserRig();
            rig.Laser.Connect("COM1");
            rig.Device.Answering = false;

            await rig.Laser.UpdatePulseCounter(CancellationToken.None);

            // Three HEAD:PULS:COUNT sends show the request is retried before giving up, yet only
            // one error is raised for all three, with Disconnect set.
            Assert.Equal(3, rig.CountReceived("HEAD:PULS:COUNT"));
            var error = Assert.Single(rig.Errors);
            Assert.IsType<TimeoutOccuredEventArgs>(error);
            Assert.True(error.Disconnect);
            Assert.False(rig.Laser.Connected);
        }

        [Fact]
        public async Task LostPort_IsReconnectedOnce_ElseConnectionLost()
        {
            var rig = new LaserRig();
            rig.Laser.Connect("COM1");
            // DropConnection breaks the link once, so the call must reconnect and still read
            // 3000000000, a value above int.MaxValue, without any error.
            rig.Device.DropConnection();
            await rig.Laser.UpdatePulseCounter(CancellationToken.None);
            Assert.Equal(3000000000d, rig.Laser.PulseCounter);
            Assert.Empty(rig.Errors);

            // Unplug leaves nothing to reconnect to, so the same call now reports
            // ConnectionLostEventArgs and disconnects.
            rig.Device.Unplug();
            await rig.Laser.UpdatePulseCounter(CancellationToken.None);
            Assert.IsType<ConnectionLostEventArgs>(Assert.Single(rig.Errors));
            Assert.False(rig.Laser.Connected);
        }

        [Fact]
        public async Task ErrorReply_RaisesDeviceErrorWithItsCodeText()
        {
            var rig = new LaserRig();
            rig.Laser.Connect("COM1");
            var confirmed = false;

            await rig.Laser.SetTYP("a", "b", CancellationToken.None, () => { confirmed = true; return Task.CompletedTask; });

            var error = Assert.IsType<DeviceErrorEventArgs>(Assert.Single(rig.Errors));
            // The message carries both the code with its text and the command with its parameters,
            // as TYP a|b, and the confirm callback must not run after the refusal.
            Assert.Contains("220 - SCPI_ERROR_INVALID_PARAMETER", error.Error.Message);
            Assert.Contains("TYP a|b", error.Error.Message);
            Assert.False(confirmed);
        }

        [Fact]
        public async Task NestedManagedTask_DoesNotDeadlock()
        {
            var rig = new LaserRig();
            rig.Laser.Connect("COM1");

            // SwitchLightState runs UpdateLightStatus, itself managed, from inside its managed task.
            var switching = rig.Laser.SwitchLightState(CancellationToken.None);
            // Racing the call against a 5 s delay turns a deadlock into a failed assertion instead
            // of a hung test run.
            Assert.Same(switching, await Task.WhenAny(switching, Task.Delay(5000)));
            Assert.True(rig.Device.Emission);
            Assert.Equal(SwitchState.On, rig.Laser.CurrentLightState);
        }

        [Fact]
        public async Task StopQueue_EndsPolling()
        {
            var rig = new LaserRig();
            rig.Laser.Connect("COM1");
            var rounds = 0;
            rig.Laser.StartStatusUpdates(CancellationToken.None, _ => Interlocked.Increment(ref rounds));
            await LaserRig.WaitUntil(() => rounds >= 1);

            // The 200 ms pause lets a poll already in progress finish before HEAD:STAT is counted,
            // and that count must then stay fixed for 1.5 s.
            rig.Laser.Stop();
            await Task.Delay(200);
            var polled = rig.CountReceived("HEAD:STAT");
            await Task.Delay(1500);
            Assert.Equal(polled, rig.CountReceived("HEAD:STAT"));
        }
    }
}
