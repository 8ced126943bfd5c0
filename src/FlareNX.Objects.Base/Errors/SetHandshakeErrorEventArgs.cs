/*
 * Error event args whose message says no handshake is set; Disconnect is set true, as for timeouts
 * and lost connections.
 */
using FlareNX.Objects.Base.Properties;

namespace FlareNX.Objects.Base.Errors
{
    public class SetHandshakeErrorEventArgs : ErrorOccuredEventArgs
    {
        public SetHandshakeErrorEventArgs() : base(new Error(Resources.NoHandshakeSet))
        {
            Disconnect = true;
        }
    }
}
