using System.IO.Ports;

namespace Solrovio.Communication.Serial
{
    /// <summary>
    /// A factory class to create RS232 instances
    /// </summary>
    public interface IRs232Factory
    {
        /// <summary>
        /// Creates a new instance of the <see cref="IRs232"/> interface
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        /// <returns></returns>
        IRs232 CreateInstance(string portName, int baudRate, Parity parity, int dataBits,
                              StopBits stopBits);
    }
}
