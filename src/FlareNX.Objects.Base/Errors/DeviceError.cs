/*
 * Builds a readable message from a device error code and the command that triggered it.
 */
using FlareNX.Objects.Base.Properties;
using System;

namespace FlareNX.Objects.Base.Errors
{
    public class DeviceError : Error
    {
        public DeviceError(string code, string cmd)
        {
            var error = String.Empty;
            // A null or empty code skips the lookup and leaves the description empty; an unknown
            // code also yields empty through GetError.
            if (!string.IsNullOrEmpty(code)) 
            {
                error = code.GetError();
            } 
            Message = Resources.FailedWithLaserError + " : " + code + " - " + error + ".\r\n " + Resources.Command + " : " + cmd;
        }
    }
}
