using System.IO.Ports;

namespace Solrovio.Communication.Serial
{
    /// <summary>
    /// Creates <see cref="Rs232"/> instances for the real serial ports of the machine.
    /// </summary>
    public class Rs232Factory : IRs232Factory
    {
        public IRs232 CreateInstance(string portName, int baudRate, Parity parity, int dataBits,
                                     StopBits stopBits)
        {
            return new Rs232(portName, baudRate, parity, dataBits, stopBits);
        }
    }
}
