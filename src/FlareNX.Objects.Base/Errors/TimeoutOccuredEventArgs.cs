/*
 * Event args that wrap a TimeoutError, with Disconnect set true, as for lost connections.
 */
namespace FlareNX.Objects.Base.Errors
{
    public class TimeoutOccuredEventArgs : ErrorOccuredEventArgs
    {
        public TimeoutOccuredEventArgs() : base(new TimeoutError())
        {
            Disconnect = true;
        }
    }
}
