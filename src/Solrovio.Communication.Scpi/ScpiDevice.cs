/*
 * Adds SCPI reply handling to the serial device. The constructor hands the base five reply
 * patterns, and SendScpiCommand sends a command, parses the returned text into a ScpiResponse and
 * can reject error or empty replies.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Solrovio.Communication.Scpi.Exceptions;
using Solrovio.Communication.Serial;

namespace Solrovio.Communication.Scpi
{
    public abstract class ScpiDevice : SerialDevice
    {
        /// <summary>
        /// In order, the patterns match an error line at the start, one data line ending in OK, a
        /// bare OK, OK after other text, and an error line anywhere.
        /// </summary>
        protected ScpiDevice(IRs232Factory rs232Factory, string commandChar)
            : base(rs232Factory, commandChar, new List<Regex>
            {
                new Regex(@"^(ERR-\d{3}\r\n)", RegexOptions.Compiled),
                new Regex(@"^(?!.*ERR-\d{3}\r\n)(?!.*OK\r\n)(.*\r\nOK\r\n)", RegexOptions.Compiled),
                new Regex(@"^(OK\r\n)", RegexOptions.Compiled),
                new Regex(@"^(?!.*ERR-\d{3}\r\n).*(OK\r\n)", RegexOptions.Compiled),
                new Regex(@"(ERR-\d{3}\r\n)", RegexOptions.Compiled)
            })
        {
        }

        /// <summary>
        /// Unparseable or empty reply text makes the ScpiResponse constructor throw
        /// ArgumentException, which passes through unwrapped.
        /// </summary>
        protected async Task<ScpiResponse> SendScpiCommand(string command, CancellationToken token, int maxTimeout, bool checkHasError = false, bool checkHasData = false)
        {
            var response = new ScpiResponse(await base.SendExpectResponse(command, token, maxTimeout));

            if (checkHasError && response.HasError)
            {
                throw new InvalidResponseException(
                    string.Format("Retrieved an error response (Code: {0})", response.ErrorCode),
                    response);
            }

            // An error reply leaves Message empty, so with only checkHasData set, "ERR-005\r\n"
            // fails here as having no data.
            if (checkHasData && string.IsNullOrEmpty(response.Message))
            {
                throw new InvalidResponseException(
                    "Response contained no data",
                    response);
            }

            return response;
        }
    }
}
