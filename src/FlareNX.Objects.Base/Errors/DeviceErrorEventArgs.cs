/*
 * Event args that wrap a DeviceError built from an error code and the command string.
 */
namespace FlareNX.Objects.Base.Errors
{
    public class DeviceErrorEventArgs : ErrorOccuredEventArgs
    {
        public DeviceErrorEventArgs(string code, string cmd) : base(new DeviceError(code, cmd))
        {

        }
    }
}
