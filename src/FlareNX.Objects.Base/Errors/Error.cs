/*
 * Base error type that carries a message and a time-of-day stamp.
 */
using System;

namespace FlareNX.Objects.Base.Errors
{
    public class Error
    {
        /// <summary>
        /// Chains to the parameterless constructor, so both constructors set TimeStamp.
        /// </summary>
        public Error(string message) : this()
        {
            Message = message;
        }
        public Error()
        {
            // Local time only, as HH:mm:ss with no date.
            TimeStamp = DateTime.Now.ToString("HH:mm:ss");
        }
        public string Message { get; set; }
        public string TimeStamp { get; set; }
    }
}
