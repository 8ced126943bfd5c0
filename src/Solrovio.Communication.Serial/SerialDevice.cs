using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Solrovio.Communication.Serial.Exceptions;

namespace Solrovio.Communication.Serial
{
    /// <summary>
    /// The SerialDevice is a base class that introduces the base functionality for
    /// communcating with a device via RS232. Concrete implementations of this class can
    /// utilize the baseclass APIs to provide device specific implementations
    /// </summary>
    public abstract class SerialDevice
    {
        /// <summary>
        /// A factory that can create instances of the IRs232 type
        /// This is used to create IRs232 instances and inject them into this class
        /// </summary>
        protected readonly IRs232Factory Rs232Factory;

        /// <summary>
        /// The character that commands for the device are terminated with
        /// </summary>
        protected readonly string CommandChar;

        /// <summary>
        /// A read-only list of <see cref="Regex"/>es that represents the different responses
        /// we expect from the serial device and the values we want to parse from them. The
        /// first subexpression match group is always returned as the result.
        /// </summary>
        protected readonly IReadOnlyList<Regex> ResponseParsers;

        /// <summary>
        /// A lock object to prevent multiple threads accessing this instance in parallel
        /// </summary>
        protected readonly object Lock = new object();

        /// <summary>
        /// A lock object to prevent multiple send operations in parallel
        /// </summary>
        protected readonly object SendLock = new object();

        /// <summary>
        /// The internal buffer of received bytes since the last message and flush
        /// </summary>
        private readonly List<byte> _buffer = new List<byte>();

        /// <summary>
        /// A connection to an instance of the IRs232 interface.
        /// Generally this is a <see cref="System.IO.Ports.SerialPort"/> instance
        /// </summary>
        protected IRs232 Rs232;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialDevice"/>  class
        /// with the specified <see cref="IRs232Factory"/>, commandChar and responseParsers
        /// </summary>
        /// <param name="rs232Factory">A <see cref="IRs232Factory"/> instance creating
        ///  <see cref="IRs232"/> instances</param>
        /// <param name="commandChar">The commandChar that commands must be terminated with
        /// </param>
        /// <param name="responseParsers">A list of <see cref="Regex"/> instances where the
        /// first subexpression must return the parsed object for processing</param>
        protected SerialDevice(IRs232Factory rs232Factory, string commandChar,
                               IReadOnlyList<Regex> responseParsers)
        {
            // The factory and at least one parser are required up front because every connect and
            // every awaited reply depends on them.
            if (rs232Factory == null)
            {
                throw new ArgumentNullException(nameof(rs232Factory));
            }

            if (responseParsers == null)
            {
                throw new ArgumentNullException(nameof(responseParsers));
            }

            // An empty parser list would make every awaited reply run until the timeout, so it is
            // rejected here.
            if (!responseParsers.Any())
            {
                throw new ArgumentException("No response parser regex-entries provided",
                                            nameof(responseParsers));
            }

            Rs232Factory = rs232Factory;
            // CommandChar is not checked; SendCommand appends it to each command, so it must be
            // set to the device's terminator.
            CommandChar = commandChar;
            ResponseParsers = responseParsers;
        }

        /// <summary>
        /// Throws a not connected exception if not connected
        /// </summary>
        protected void ValidateConnection()
        {
            if (!IsConnected)
            {
                throw new NotConnectedException();
            }
        }

        /// <summary>
        /// Throws an exception if maxTimeout if not greater tha 0
        /// </summary>
        /// <param name="maxTimeout"></param>
        protected void ValidateTimeout(int maxTimeout)
        {
            // Zero or negative timeouts are rejected because AwaitResponse would then time out on
            // its first check without a real wait.
            if (maxTimeout < 1)
            {
                throw new ArgumentException("Timeout must be positive", nameof(maxTimeout));
            }
        }

        /// <summary>
        /// Connects to the device attached at portname with the specified settings
        /// </summary>
        /// <param name="portName">A portname, like COM1..COM255</param>
        /// <param name="baudRate">A numeric baudrare value > 0</param>
        /// <param name="parity">The parity setting</param>
        /// <param name="dataBits">The number of databits per symbol</param>
        /// <param name="stopBits">The number of stopbits</param>
        /// <returns>True if connect produced a connection, false if not</returns>
        protected bool ConnectTo(string portName, int baudRate, Parity parity, int dataBits,
                                 StopBits stopBits)
        {
            if (string.IsNullOrWhiteSpace(portName))
            {
                throw new ArgumentException("Portname must be of the form 'COM1'",
                                            nameof(portName));
            }

            // Normalizing first lets " com3" and "COM3" both pass the checks that follow and reach
            // the driver in the same form.
            portName = portName.Trim().ToUpper();

            // Just validate hard constraints for portname here, let the rs232 drivers
            // provide other error messages as needed.
            if (!portName.StartsWith("COM"))
            {
                throw new ArgumentException("Portname must be of the form 'COM1'",
                                            nameof(portName));
            }

            // The pattern is unanchored and its class includes '+', so any name containing "COM"
            // followed by a digit or '+' passes; other errors are left to the driver.
            if (!Regex.IsMatch(portName, @"COM[0-9+]"))
            {
                throw new ArgumentException("Portname must be of the form 'COM1'",
                                            nameof(portName));
            }

            if (baudRate < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(baudRate),
                                                      "Baudrate must be a positive value");
            }

            if (dataBits < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(dataBits),
                                                      "Databits must be a positive value");
            }

            // SendLock is taken before Lock, the same order used by the send paths, so a reconnect
            // waits for an in-flight command instead of deadlocking against it.
            lock (SendLock)
            {
                lock (Lock)
                {
                    // Any previous port is closed and its handler detached before a new one
                    // replaces it, so two ports never feed the same buffer.
                    Disconnect();

                    var success = false;

                    Rs232 = Rs232Factory.CreateInstance(portName, baudRate, parity, dataBits,
                                                        stopBits);

                    try
                    {
                        Rs232.Open();
                        // The handler is attached only after a confirmed open, and the write
                        // timeout of 500 ms keeps a stalled line from blocking Write indefinitely.
                        if (Rs232.IsOpen)
                        {
                            Rs232.DataReceived += DataReceived;
                            Rs232.WriteTimeout = 500;
                            success = true;
                        }
                    }
                    catch (Exception)
                    {
                        // Open failures are reported as false rather than thrown; the cleanup
                        // below then leaves Rs232 null.
                        success = false;
                    }

                    if (!success)
                    {
                        Disconnect();
                    }

                    return success;
                }
            }
        }

        /// <summary>
        /// true if the SerialDevice has an active connection, false if not
        /// </summary>        
        public bool IsConnected
        {
            get
            {
                lock (Lock)
                {
                    if (Rs232 == null)
                    {
                        return false;
                    }

                    // IsOpen on a port whose device vanished can throw, so any exception counts as
                    // not connected.
                    try
                    {
                        return Rs232.IsOpen;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects the currently connected device
        /// </summary>
        public void Disconnect()
        {
            // Each teardown step is isolated so one failure, such as on an already closed port,
            // does not stop the handler removal, Close or the reset of Rs232 and the buffer.
            lock (Lock)
            {
                if (Rs232 != null)
                {
                    try
                    {
                        Rs232.DiscardInBuffer();
                    }
                    catch (Exception) { }

                    try
                    {
                        Rs232.DiscardOutBuffer();
                    }
                    catch (Exception) { }

                    try
                    {
                        Rs232.DataReceived -= DataReceived;
                    }
                    catch (Exception) { }

                    try
                    {
                        Rs232.Close();
                    }
                    catch (Exception) { }
                }
                Rs232 = null;

                ClearBuffer();
            }
        }

        /// <summary>
        /// Specifies whether to enable the RtsEnable control line on the serial port
        /// (true) or not (false). This must be disabled for some devices to function correctly.
        /// Note that this parameter is subject to change if a call to Write is made since Write overrides the RTS handshake.
        /// </summary>
        public bool RtsEnable
        {
            get
            {
                lock (Lock)
                {
                    // Throws NotConnectedException when there is no open port, instead of a null
                    // reference on Rs232.
                    ValidateConnection();
                    return Rs232.RtsEnable;
                }
            }
            set
            {
                lock (Lock)
                {
                    ValidateConnection();
                    Rs232.RtsEnable = value;
                }
            }
        }

        /// <summary>
        /// The SerialDataReceived event handler, copies data received via the serial port
        /// into an internal buffer. Waiting operations can then access the data in the 
        /// internal buffer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the port's event thread; the port is read under Lock, so a concurrent
            // Disconnect or ConnectTo cannot take it away mid-read, and only the bytes actually
            // read are appended.
            lock (Lock)
            {
                if (!IsConnected) return;
                var cnt = Rs232.BytesToRead;
                var bytes = new byte[cnt];
                var read = Rs232.Read(bytes, 0, cnt);
                _buffer.AddRange(bytes.Take(read));
            }
        }

        /// <summary>
        /// Clears the data in the internal buffer
        /// </summary>
        private void ClearBuffer()
        {
            lock (Lock)
            {
                _buffer.Clear();
            }
        }

        /// <summary>
        /// Sends the command specified, ensuring the commandChar is at the end
        /// of the command string.
        /// </summary>
        /// <param name="command">The command to send to the device</param>
        private void SendCommand(string command)
        {
            // Trimming before the check means a trailing space does not hide an existing
            // terminator, for example "ID?\r " with terminator "\r" is sent as "ID?\r".
            command = command.Trim();
            if (!command.EndsWith(CommandChar))
            {
                command += CommandChar;
            }

            lock (Lock)
            {
                ValidateConnection();

                // Stale bytes from earlier replies are dropped before writing, so AwaitResponse
                // only sees data that arrived after this command.
                ClearBuffer();
                try
                {
                    Rs232.DiscardInBuffer();
                    Rs232.DiscardOutBuffer();
                }
                catch (Exception) { }

                Rs232.Write(command);
            }
        }

        /// <summary>
        /// Waits for a response from the connected device, by running an infinite spinloop
        /// that continuously checks the contents of the internal data buffer against the
        /// expected responses.
        /// </summary>
        /// <param name="command">The command waited on a response for</param>
        /// <param name="token">A cancellation token that can cancel the infinte loop</param>
        /// <param name="maxTimeout">A maximum time in ms the loop should wait before
        /// throwing a timeout exception</param>
        /// <returns>Returns the result of the first response parser's first subexpression
        /// match group</returns>
        private string AwaitResponse(string command, CancellationToken token, int maxTimeout)
        {
            // The timeout is measured from the first check, so it covers the device's reply time
            // rather than the earlier write.
            var start = DateTime.UtcNow;
            for (;;)
            {
                lock (Lock)
                {
                    ValidateConnection();

                    // Lock is held only for one check and released before sleeping, so
                    // DataReceived can append new bytes between polls.
                    if (_buffer.Any())
                    {
                        var response = Encoding.ASCII.GetString(_buffer.ToArray());
                        // Parsers are tried in list order on the whole accumulated text; the first
                        // one that matches wins, and its group 1 is returned.
                        foreach (
                            var result in
                                ResponseParsers.Select(regex => regex.Match(response))
                                               .Where(match => match.Success))
                        {
                            // The consumed reply is cleared so the next command does not see it.
                            ClearBuffer();
                            return result.Groups[1].Value;
                        }
                    }
                }
                // With a 10 ms sleep the loop checks about 100 times per second; for maxTimeout
                // 250 that is about 25 checks before TimeoutException.
                if ((DateTime.UtcNow - start).TotalMilliseconds >= maxTimeout)
                {
                    throw new TimeoutException("The command " + command + " timed out");
                }

                // Cancellation is checked once per poll, so it takes effect within about one sleep
                // interval.
                token.ThrowIfCancellationRequested();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Sends a command and awaits a matching response, upon which it returns what 
        /// its response parsers return.
        /// </summary>
        /// <param name="command">The command to send</param>
        /// <param name="token">A cancellation token that can cancel command / response 
        /// cycle</param>
        /// <param name="maxTimeout">A maximum time in ms the loop should wait before
        /// throwing a timeout exception</param>
        /// <returns>Returns the result of the first response parser's first subexpression
        /// match group</returns>
        protected async Task<string> SendExpectResponse(string command, CancellationToken token,
                                                        int maxTimeout)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentException("Command was empty", nameof(command));
            }

            ValidateTimeout(maxTimeout);

            // The poll loop blocks a thread, so it runs on a pool thread; the token also cancels
            // the task if it has not started yet.
            return await Task.Run(() =>
                                  {
                                      // Holding SendLock across send and wait keeps another
                                      // command from clearing the buffer before this reply is
                                      // parsed.
                                      lock (SendLock)
                                      {
                                          SendCommand(command);
                                          return AwaitResponse(command, token, maxTimeout);
                                      }
                                  }, token);
        }

        /// <summary>
        /// Sends a command and does not wait for a response
        /// </summary>
        /// <param name="command">The command to send</param>
        protected Task SendExpectNoResponse(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentException("Command was empty", nameof(command));
            }

            // Validation runs on the caller's thread, so an empty command throws immediately
            // rather than faulting the returned task.
            return Task.Run(() =>
                            {
                                lock (SendLock)
                                {
                                    SendCommand(command);
                                }
                            });
        }
    }
}
