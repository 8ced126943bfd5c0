/*
 * Adapts SerialPort to the IRs232 abstraction by passing the five port settings from the
 * constructor straight to the SerialPort base and forwarding each IRs232 member to the inherited
 * member of the same name. The members are explicit implementations, so they are reachable only
 * through an IRs232 reference, and a caller written against IRs232 can be given another
 * implementation. No state is kept beyond what SerialPort holds.
 */
using System.IO.Ports;

namespace Solrovio.Communication.Serial
{
    /// <summary>
    /// An implementation of the SerialPort class that implements the IRs232 interface.
    /// Used for dependency injection and mocking.
    /// </summary>
    public class Rs232 : SerialPort, IRs232
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Rs232"/> class.
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        public Rs232(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        /// <summary>
        /// Handlers added through IRs232 attach to the SerialPort event itself, so they run on the
        /// port's event thread, and removal needs the same delegate instance.
        /// </summary>
        event SerialDataReceivedEventHandler IRs232.DataReceived
        {
            add { DataReceived += value; }
            remove { DataReceived -= value; }
        }

        string IRs232.PortName
        {
            get { return PortName; }
            set { PortName = value; }
        }

        int IRs232.BaudRate
        {
            get { return BaudRate; }
            set { BaudRate = value; }
        }

        Parity IRs232.Parity
        {
            get { return Parity; }
            set { Parity = value; }
        }

        int IRs232.DataBits
        {
            get { return DataBits; }
            set { DataBits = value; }
        }

        StopBits IRs232.StopBits
        {
            get { return StopBits; }
            set { StopBits = value; }
        }

        bool IRs232.RtsEnable
        {
            get { return RtsEnable; }
            set { RtsEnable = value; }
        }

        int IRs232.WriteTimeout
        {
            get { return WriteTimeout; }
            set { WriteTimeout = value; }
        }

        /// <summary>
        /// The count changes as bytes arrive, so it should be read just before Read.
        /// </summary>
        int IRs232.BytesToRead
        {
            get { return BytesToRead; }
        }

        void IRs232.DiscardInBuffer()
        {
            DiscardInBuffer();
        }

        void IRs232.DiscardOutBuffer()
        {
            DiscardOutBuffer();
        }

        /// <summary>
        /// Opens the port with the settings given to the constructor.
        /// </summary>
        void IRs232.Open()
        {
            Open();
        }

        bool IRs232.IsOpen
        {
            get { return IsOpen; }
        }

        void IRs232.Close()
        {
            Close();
        }

        /// <summary>
        /// Returns how many bytes were actually read, which can be fewer than count.
        /// </summary>
        int IRs232.Read(byte[] buffer, int offset, int count)
        {
            return Read(buffer, offset, count);
        }

        /// <summary>
        /// The string is turned into bytes with the port's Encoding before sending.
        /// </summary>
        void IRs232.Write(string text)
        {
            Write(text);
        }

        void IRs232.Write(char[] buffer, int offset, int count)
        {
            Write(buffer, offset, count);
        }

        void IRs232.Write(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count);
        }
    }
}
