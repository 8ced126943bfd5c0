using System.IO.Ports;

namespace Solrovio.Communication.Serial
{
    /// <summary>
    /// The members of a serial port that <see cref="SerialDevice"/> uses, so a real
    /// <see cref="Rs232"/> port or a replacement can be injected.
    /// </summary>
    public interface IRs232
    {
        event SerialDataReceivedEventHandler DataReceived;

        string PortName { get; set; }
        int BaudRate { get; set; }
        Parity Parity { get; set; }
        int DataBits { get; set; }
        StopBits StopBits { get; set; }
        bool RtsEnable { get; set; }
        int WriteTimeout { get; set; }
        int BytesToRead { get; }
        bool IsOpen { get; }

        void DiscardInBuffer();
        void DiscardOutBuffer();
        void Open();
        void Close();
        int Read(byte[] buffer, int offset, int count);
        void Write(string text);
        void Write(char[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
    }
}
