/*
 * Error event args for a lost connection, built from LostConnectionError with Disconnect set true.
 */
namespace FlareNX.Objects.Base.Errors
{
    public class ConnectionLostEventArgs : ErrorOccuredEventArgs
    {
        public ConnectionLostEventArgs() : base(new LostConnectionError())
        {
            Disconnect = true;
        }
    }
}
