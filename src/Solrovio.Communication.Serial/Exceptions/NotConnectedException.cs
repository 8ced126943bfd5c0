using System;

namespace Solrovio.Communication.Serial.Exceptions
{
    /// <summary>
    /// Thrown when a device is used while it has no open port.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException() : base("The device is not connected")
        {
        }
    }
}
