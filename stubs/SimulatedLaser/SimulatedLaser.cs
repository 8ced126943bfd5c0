// STAND-IN: this file stands in for the FlareNX laser, a device these machines lack. It is an
// IRs232Factory whose ports behave like the laser on the serial line: each command written to a
// port is answered from the laser state kept here, as "<data>\r\nOK\r\n", "OK\r\n" or
// "ERR-nnn\r\n". It is not the laser's firmware; the test members at the end drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Solrovio.Communication.Serial;

namespace FlareNX.Stubs
{
    public class SimulatedLaser : IRs232Factory
    {
        // Error codes as the laser sends them (see FlareNXErrors).
        public const string CommandError = "100";
        public const string ExecutionError = "200";
        public const string CommandProtected = "203";
        public const string InvalidParameter = "220";

        private const int InterlockBit = 19;
        private const int WarmUpBit = 1;
        private static readonly CultureInfo Line = CultureInfo.InvariantCulture;
        private static readonly int[] PulseModes = { 2, 3, 5, 12 };

        private readonly List<SimulatedPort> _ports = new List<SimulatedPort>();

        public bool Emission { get; set; }
        public int PulseMode { get; set; } = 12;
        public double FrequencyKHz { get; set; } = 1.0;
        public int PulseCount { get; set; } = 1;
        public double PulseCounter { get; set; } = 3000000000;
        public double TypA { get; set; } = 0.002;
        public int TypB { get; set; } = 25;
        public double ModuleTemperature { get; set; } = 27.0;
        public uint HeadStatus { get; set; }
        public uint HeadFault { get; set; }
        public uint ControllerStatus { get; set; }
        public uint ControllerFault { get; set; }
        public string SerialHead { get; set; } = "NXH-1001";
        public string SerialController { get; set; } = "NXC-2002";
        public string FirmwareHead { get; set; } = "1.4.2";
        public string FirmwareController { get; set; } = "2.0.7";
        public bool SerialHandshakeAccepted { get; set; } = true;
        public bool UsbHandshakeAccepted { get; set; } = true;

        /// <summary>Every command the laser received, in order.</summary>
        public List<string> Received { get; } = new List<string>();

        public IRs232 CreateInstance(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            return new SimulatedPort(this) { PortName = portName, BaudRate = baudRate, Parity = parity, DataBits = dataBits, StopBits = stopBits };
        }

        /// <summary>Computes the reply to one command line, or null where the laser sends none.</summary>
        private string Answer(string line)
        {
            lock (this)
            {
                Received.Add(line);
                var space = line.IndexOf(' ');
                var name = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
                var value = space < 0 ? null : line.Substring(space + 1).Trim();

                switch (name)
                {
                    case "*RST":
                        Emission = false;
                        return null;
                    case "HEAD:FIRM": return Query(value, FirmwareHead);
                    case "SYST:FIRM": return Query(value, FirmwareController);
                    case "HEAD:SER": return Query(value, SerialHead);
                    case "SYST:SER": return Query(value, SerialController);
                    case "HEAD:STAT": return Query(value, HeadStatus.ToString("X8"));
                    case "HEAD:FAULT": return Query(value, HeadFault.ToString("X8"));
                    case "SYST:STAT": return Query(value, ControllerStatus.ToString("X8"));
                    case "SYST:FAULT": return Query(value, ControllerFault.ToString("X8"));
                    case "HEAD:PULS:COUNT": return Query(value, PulseCounter.ToString("0", Line));
                    case "LD:SET:ENA":
                        if (value == null) return Data(Emission ? "ON" : "OFF");
                        if (value != "ON" && value != "OFF") return Error(InvalidParameter);
                        if (value == "ON" && IsSet(ControllerFault, InterlockBit)) return Error(ExecutionError);
                        Emission = value == "ON";
                        return Ok();
                    case "LD:PULS:MOD":
                        if (value == null) return Data(PulseMode.ToString(Line));
                        if (!int.TryParse(value, NumberStyles.Integer, Line, out var mode) || !PulseModes.Contains(mode)) return Error(InvalidParameter);
                        PulseMode = mode;
                        return Ok();
                    case "LD:PULS:FRE":
                        if (value == null) return Data(FrequencyKHz.ToString("0.000", Line));
                        if (!double.TryParse(value, NumberStyles.Float, Line, out var kHz) || kHz < 0 || kHz > 2.010) return Error(InvalidParameter);
                        FrequencyKHz = kHz;
                        return Ok();
                    case "LD:PULS:NUMB":
                        if (value == null) return Data(PulseCount.ToString(Line));
                        if (!int.TryParse(value, NumberStyles.Integer, Line, out var count) || count < 0 || count > 255) return Error(InvalidParameter);
                        PulseCount = count;
                        return Ok();
                    case "TYP":
                        if (value == null) return Data(TypA.ToString(Line) + "|" + TypB.ToString(Line));
                        var parts = value.Split('|');
                        if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, Line, out var a) ||
                            !int.TryParse(parts[1], NumberStyles.Integer, Line, out var b)) return Error(InvalidParameter);
                        TypA = a;
                        TypB = b;
                        return Ok();
                    case "TEMP:LMT:SET":
                        if (value == null) return Data(ModuleTemperature.ToString("0.0", Line));
                        if (!double.TryParse(value, NumberStyles.Float, Line, out var temperature) || temperature <= 0) return Error(InvalidParameter);
                        ModuleTemperature = temperature;
                        return Ok();
                    case "SYST:COM:HAND:SERIAL":
                        return value == "ON" && SerialHandshakeAccepted ? Ok() : Error(CommandProtected);
                    case "SYST:COM:HAND:USB":
                        return value == "ON" && UsbHandshakeAccepted ? Ok() : Error(CommandProtected);
                    case "SYST:INT":
                        if (value != "RESET") return Error(InvalidParameter);
                        return IsSet(ControllerFault, InterlockBit) ? Error(ExecutionError) : Ok();
                    default:
                        return Error(CommandError);
                }
            }
        }

        private static string Query(string value, string data) => value == null ? Data(data) : Error(InvalidParameter);
        private static string Data(string data) => data + "\r\nOK\r\n";
        private static string Ok() => "OK\r\n";
        private static string Error(string code) => "ERR-" + code + "\r\n";
        private static bool IsSet(uint word, int bit) => (word & (1u << bit)) != 0;
        private static uint With(uint word, int bit, bool set) => set ? word | (1u << bit) : word & ~(1u << bit);

        #region test members

        /// <summary>False: commands are read but never answered.</summary>
        public bool Answering { get; set; } = true;

        /// <summary>The next n replies are lost on the line; their commands are still carried out.</summary>
        public int RepliesToLose { get; set; }

        private bool LoseReply()
        {
            lock (this) return RepliesToLose > 0 && RepliesToLose-- > 0;
        }

        /// <summary>True: open ports are closed and no port opens any more.</summary>
        public bool Unplugged { get; private set; }

        /// <summary>Opening the interlock sets controller fault bit 19 and stops the emission.</summary>
        public void SetInterlockOpen(bool open)
        {
            lock (this)
            {
                ControllerFault = With(ControllerFault, InterlockBit, open);
                if (open) Emission = false;
            }
        }

        /// <summary>Head status bit 1 is set while the laser warms up.</summary>
        public void SetWarmingUp(bool warming)
        {
            lock (this) HeadStatus = With(HeadStatus, WarmUpBit, warming);
        }

        /// <summary>Closes the open ports; they may be opened again.</summary>
        public void DropConnection()
        {
            lock (_ports)
            {
                foreach (var port in _ports) port.Close();
                _ports.Clear();
            }
        }

        /// <summary>Closes the open ports and refuses to open any other.</summary>
        public void Unplug()
        {
            Unplugged = true;
            DropConnection();
        }

        #endregion

        private class SimulatedPort : IRs232
        {
            private readonly SimulatedLaser _laser;
            private readonly StringBuilder _input = new StringBuilder();
            private readonly List<byte> _output = new List<byte>();

            public SimulatedPort(SimulatedLaser laser)
            {
                _laser = laser;
            }

            public event SerialDataReceivedEventHandler DataReceived;

            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public Parity Parity { get; set; }
            public int DataBits { get; set; }
            public StopBits StopBits { get; set; }
            public bool RtsEnable { get; set; }
            public int WriteTimeout { get; set; }
            public bool IsOpen { get; private set; }

            public int BytesToRead
            {
                get { lock (_output) return _output.Count; }
            }

            /// <summary>
            /// Unlike SerialPort, which throws InvalidOperationException when the port is already
            /// open, opening twice here does not throw and adds the port to the list again.
            /// </summary>
            public void Open()
            {
                if (_laser.Unplugged) throw new IOException("The port " + PortName + " does not exist");
                lock (_laser._ports) _laser._ports.Add(this);
                IsOpen = true;
            }

            public void Close()
            {
                IsOpen = false;
            }

            public void DiscardInBuffer()
            {
                lock (_output) _output.Clear();
            }

            /// <summary>
            /// The body is empty: replies are produced at once, so nothing waits to be sent.
            /// SerialPort.DiscardOutBuffer, by contrast, clears bytes still in its transmit buffer.
            /// </summary>
            public void DiscardOutBuffer()
            {
            }

            /// <summary>
            /// Returns 0 at once when no reply is queued, unlike SerialPort.Read, which waits for
            /// at least one byte or throws TimeoutException after ReadTimeout.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count)
            {
                lock (_output)
                {
                    count = Math.Min(count, _output.Count);
                    _output.CopyTo(0, buffer, offset, count);
                    _output.RemoveRange(0, count);
                    return count;
                }
            }

            public void Write(byte[] buffer, int offset, int count) => Write(Encoding.ASCII.GetString(buffer, offset, count));

            public void Write(char[] buffer, int offset, int count) => Write(new string(buffer, offset, count));

            /// <summary>Reads the complete command lines written so far and sends each reply as a
            /// real port would, from another thread.</summary>
            public void Write(string text)
            {
                // WriteTimeout is ignored and a write never blocks, unlike SerialPort, which
                // throws TimeoutException when a send does not finish in time.
                if (!IsOpen) throw new InvalidOperationException("The port is closed");
                _input.Append(text);
                var lines = _input.ToString().Split("\r\n");
                _input.Clear().Append(lines[^1]);
                foreach (var line in lines.Take(lines.Length - 1).Where(l => l.Length > 0))
                {
                    var reply = _laser.Answer(line.Trim());
                    if (reply == null || !_laser.Answering || _laser.LoseReply()) continue;
                    // A thread of its own, as a real port's event thread, so a busy thread pool
                    // does not hold the reply back.
                    Task.Factory.StartNew(() =>
                    {
                        if (!IsOpen) return;
                        lock (_output) _output.AddRange(Encoding.ASCII.GetBytes(reply));
                        // The event is raised with null arguments, whereas SerialPort passes a
                        // SerialDataReceivedEventArgs that gives the event type.
                        DataReceived?.Invoke(this, null);
                    }, TaskCreationOptions.LongRunning);
                }
            }
        }
    }
}
