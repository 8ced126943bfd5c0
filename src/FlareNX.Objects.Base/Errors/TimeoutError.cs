/*
 * Error whose message is the resource text for a laser timeout.
 */
using FlareNX.Objects.Base.Properties;

namespace FlareNX.Objects.Base.Errors
{
    public class TimeoutError : Error
    {
        public TimeoutError() : base(Resources.LaserTimeout)
        {
        }
    }
}
