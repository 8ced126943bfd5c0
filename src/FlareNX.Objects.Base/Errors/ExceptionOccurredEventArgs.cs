/*
 * Error event args whose message combines an exception's message with the name of the failing
 * process.
 */
using FlareNX.Objects.Base.Properties;
using System;

namespace FlareNX.Objects.Base.Errors
{
    public class ExceptionOccurredEventArgs : ErrorOccuredEventArgs
    {
        /// <summary>
        /// ex must not be null, because its Message is read directly.
        /// </summary>
        public ExceptionOccurredEventArgs(Exception ex, string process) : base(Resources.ExceptionOccurred + ". \r\n " + ex.Message + " : " + process)
        {
        }
    }
}
