/*
 * Wraps the laser's serial link in the SCPI device base. Connect opens the named port with fixed
 * line settings and keeps the name only on success. Commands are then sent either expecting a
 * reply, which comes back as a FlareNXResponse, or expecting none, with an optional pause
 * afterwards.
 */
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Contracts;
using Solrovio.Communication.Scpi;
using Solrovio.Communication.Serial;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// The laser's serial line: 115200 baud, no parity, 8 data bits, one stop bit; commands end
    /// in CR LF and a reply is awaited up to 1000 ms.
    /// </summary>
    public class FlareNXLaserCom : ScpiDevice, ILaserCom
    {
        private const int BaudRate = 115200;
        private const int DataBits = 8;
        private const int ReplyTimeout = 1000;

        public FlareNXLaserCom(IRs232Factory rs232Factory) : base(rs232Factory, "\r\n")
        {
        }

        public string ComName { get; set; }

        public bool Connect(string name)
        {
            var connected = ConnectTo(name, BaudRate, Parity.None, DataBits, StopBits.One);
            // When the connection fails, ComName keeps its earlier value, so a failed second
            // attempt still shows the port used before.
            if (connected)
            {
                ComName = name;
            }

            return connected;
        }

        public async Task<FlareNXResponse> SendWithResponse(string cmd, CancellationToken token)
        {
            // The base call's reply is wrapped here, so callers see the data, the error flag and
            // the three-digit code instead of the raw SCPI reply.
            return new FlareNXResponse(await SendScpiCommand(cmd, token, ReplyTimeout));
        }

        public Task SendNoResponse(string cmd)
        {
            return SendExpectNoResponse(cmd);
        }

        public async Task SendNoResponseAndWait(string cmd, int waitTime)
        {
            // The pause begins only once the send task has completed, so the whole call lasts the
            // send time plus waitTime.
            await SendExpectNoResponse(cmd);
            await Task.Delay(waitTime);
        }
    }
}
