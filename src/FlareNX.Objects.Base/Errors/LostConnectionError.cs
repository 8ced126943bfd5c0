/*
 * Error whose message is the resource text for the laser closing the connection.
 */
using FlareNX.Objects.Base.Properties;

namespace FlareNX.Objects.Base.Errors
{
    public class LostConnectionError : Error
    {
        public LostConnectionError() : base(Resources.LaserClosedConnection)
        {

        }
    }
}
