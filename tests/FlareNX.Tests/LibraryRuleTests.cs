/*
 * Pins down the library pieces the laser stack uses: SCPI reply parsing, the serial device base
 * class, value conversion helpers, status bit tracking and property change notification. Reply
 * builds a FlareNXResponse from a raw string, so each helper is fed the same wrapper type. Serial
 * checks use SimulatedLaser as the port factory, through a small SerialDevice subclass that
 * exposes its protected connect and send calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using FlareNX.Objects.Base;
using FlareNX.Objects.Base.Contracts;
using FlareNX.Objects.Base.Laser;
using FlareNX.Stubs;
using Solrovio.Communication.Scpi;
using Solrovio.Communication.Serial;
using Solrovio.Software.Utils.WpfHelpers.ViewModel;
using Xunit;

namespace FlareNX.Tests
{
    public class LibraryRuleTests
    {
        private static FlareNXResponse Reply(string raw) => new FlareNXResponse(new ScpiResponse(raw));

        [Fact]
        public void ScpiResponse_ParsesDataOkErrorAndRejectsJunk()
        {
            // A data reply is a value line followed by OK, and Message holds only the value; a
            // bare OK gives an empty Message.
            var data = new ScpiResponse("1.500\r\nOK\r\n");
            Assert.Equal("1.500", data.Message);
            Assert.False(data.HasError);

            var ok = new ScpiResponse("OK\r\n");
            Assert.Equal(string.Empty, ok.Message);

            // ERR-042 sets HasError with the numeric code 42, while the wrapper keeps the code as
            // the text 042 with its leading zero.
            var err = new ScpiResponse("ERR-042\r\n");
            Assert.True(err.HasError);
            Assert.Equal(42, err.ErrorCode);
            Assert.Equal("042", new FlareNXResponse(err).Code);

            // Text with no OK or ERR line, or with text in front of OK, throws ArgumentException,
            // while whitespace alone throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new ScpiResponse("garbage"));
            Assert.Throws<ArgumentException>(() => new ScpiResponse("noise OK\r\n"));
            Assert.Throws<ArgumentNullException>(() => new ScpiResponse(" "));
        }

        private class Device : SerialDevice
        {
            /// <summary>
            /// Replies end in CRLF, and the regex takes one whole line up to CRLF as a response.
            /// </summary>
            public Device(IRs232Factory factory) : base(factory, "\r\n", new[] { new System.Text.RegularExpressions.Regex("^(.*)\r\n") }) { }
            public bool Open(string port) => ConnectTo(port, 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            public Task<string> Send(string cmd, int timeout) => SendExpectResponse(cmd, CancellationToken.None, timeout);
        }

        [Fact]
        public async Task SerialDevice_ChecksPortNameAndTimeout()
        {
            var device = new Device(new SimulatedLaser());
            // Only COM followed by a number is accepted; the leading space and lower case in "
            // com3" are tolerated.
            Assert.Throws<ArgumentException>(() => device.Open("LPT1"));
            Assert.Throws<ArgumentException>(() => device.Open("COMX"));
            Assert.Throws<ArgumentException>(() => device.Open(""));
            Assert.True(device.Open(" com3"));
            Assert.True(device.IsConnected);

            // A zero timeout is rejected, 1000 ms gets the simulator's controller serial, and
            // after Disconnect any send throws NotConnectedException.
            await Assert.ThrowsAsync<ArgumentException>(() => device.Send("SYST:SER", 0));
            Assert.Equal("NXC-2002", await device.Send("SYST:SER", 1000));

            device.Disconnect();
            await Assert.ThrowsAsync<Solrovio.Communication.Serial.Exceptions.NotConnectedException>(() => device.Send("SYST:SER", 100));
        }

        [Fact]
        public void Helpers_ParseRepliesAndConvertValues()
        {
            // The value is multiplied, so 1.500 becomes 1500; non-numeric text fails.
            Assert.True(Helpers.TryParseScpiFloatResponseWithMultiply(Reply("1.500\r\nOK\r\n"), out var hz));
            Assert.Equal(1500, hz);
            Assert.False(Helpers.TryParseScpiFloatResponseWithMultiply(Reply("abc\r\nOK\r\n"), out _));

            // The reverse conversion: 1000 is divided and written with three decimals as 1.000,
            // while a negative input is refused.
            Assert.True(Helpers.ConvertIntToDividedFloatString(1000, out var kHz));
            Assert.Equal("1.000", kHz);
            Assert.False(Helpers.ConvertIntToDividedFloatString(-1, out _));

            // Mode number 5 maps to Burst, and 4 is no mode.
            Assert.True(Helpers.TryParseScpiPulseResponse(Reply("5\r\nOK\r\n"), out var mode));
            Assert.Equal(PulseMode.Burst, mode);
            Assert.False(Helpers.TryParseScpiPulseResponse(Reply("4\r\nOK\r\n"), out _));

            Assert.True(Helpers.TryParseScpiSwitchResponse(Reply("OFF\r\nOK\r\n"), out var state));
            Assert.Equal(SwitchState.Off, state);
            Assert.False(Helpers.TryParseScpiSwitchResponse(Reply("MAYBE\r\nOK\r\n"), out _));

            // 3000000000 is above int.MaxValue and still parses, as a double.
            Assert.True(Helpers.TryParsePulseCounterResponse(Reply("3000000000\r\nOK\r\n"), out var counter));
            Assert.Equal(3000000000d, counter);

            // The reply is read as hexadecimal, so 00080002 gives 0x80002.
            Assert.True(Helpers.TryParseScpiHexResponse(Reply("00080002\r\nOK\r\n"), out var word));
            Assert.Equal(0x80002, word);

            // A TYP reply is a double and an int joined by |, so any other separator or a
            // fractional second part fails.
            Assert.True(Reply("0.002|25\r\nOK\r\n").TryParseTypResponseParameters(out var typ));
            Assert.Equal(new KeyValuePair<double, int>(0.002, 25), typ);
            Assert.False(Reply("0.002;25\r\nOK\r\n").TryParseTypResponseParameters(out _));
            Assert.False(Reply("0.002|2.5\r\nOK\r\n").TryParseTypResponseParameters(out _));

            // The pair (0.002, 25) at 1500 gives the text 28.0 with one decimal, while a negative
            // first parameter is refused.
            Assert.True(Helpers.CalculateLmtFromTyp(typ, 1500, out var lmt));
            Assert.Equal("28.0", lmt);
            Assert.False(Helpers.CalculateLmtFromTyp(new KeyValuePair<double, int>(-0.1, 10), 1500, out _));
        }

        [Fact]
        public void LaserStatus_UpdatesBitsAndFiresOnlyOnObservedChange()
        {
            // Position 19 of the controller fault word has mask 0x00080000, which is the bit that
            // 0x80000 sets.
            var fault = StatusRequests.AllStatuses.Find(s => s.StatusType == StatusType.ControllerFault);
            var interlock = fault.GetStatusFromPosition(19);
            Assert.Equal("0x00080000", interlock.Mask);
            var fired = new List<bool>();
            interlock.ValueChanged += (_, v) => fired.Add(v);

            // Flag follows the word at once, but ValueChanged stays silent until Observe is
            // called.
            fault.UpdateStatusValues(0x80000);
            Assert.True(interlock.Flag);
            Assert.Empty(fired); // not observed yet

            interlock.Observe(false);
            // Flag is already true, so repeating 0x80000 raises nothing; the drop to 0 raises
            // false once, and the second 0 raises nothing.
            fault.UpdateStatusValues(0x80000);
            fault.UpdateStatusValues(0);
            fault.UpdateStatusValues(0);
            Assert.Equal(new[] { false }, fired);
            Assert.False(fault.GetStatusFromPosition(0).Flag);

            fault.UpdateStatusValues(0x80000);
            // ResetAllValues clears the flags without any new status word.
            fault.ResetAllValues();
            Assert.False(interlock.Flag);
        }

        private class Bindable : ViewModelBase
        {
            public string Name { get => GetPropertyValue<string>(); set => SetPropertyValue(value); }
        }

        [Fact]
        public void ViewModelBase_NotifiesOnlyOnChange()
        {
            var vm = new Bindable();
            var changed = new List<string>();
            ((INotifyPropertyChanged)vm).PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            // Assigning the same value twice raises one notification, and the change to b raises
            // the second.
            vm.Name = "a";
            vm.Name = "a";
            vm.Name = "b";
            Assert.Equal("b", vm.Name);
            Assert.Equal(new[] { "Name", "Name" }, changed);
        }
    }
}
