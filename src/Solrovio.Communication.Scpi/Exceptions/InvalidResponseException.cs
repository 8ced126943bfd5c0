/*
 * Exception raised when a device reply was parsed but failed a caller's check. It carries the
 * parsed ScpiResponse so handlers can read the raw text, error code and message.
 */
using System;

namespace Solrovio.Communication.Scpi.Exceptions
{
    public class InvalidResponseException : Exception
    {
        public ScpiResponse Response { get; }

        public InvalidResponseException(string message, ScpiResponse response)
            : base(message)
        {
            Response = response;
        }

        public InvalidResponseException(string message, Exception innerException, ScpiResponse response)
            : base(message, innerException)
        {
            Response = response;
        }
    }
}
