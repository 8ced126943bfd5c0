using FlareNX.Objects.Base.Laser;
using FlareNXCustomer.Properties;
using System;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// Represents a message as displayed in the <see cref="TerminalView"/>
    /// </summary>
    public class TerminalMessage
    {
        /// <summary>
        /// The actual message
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// TimeStamp
        /// </summary>
        public string TimeStamp { get; }

        /// <summary>
        /// Whether it is send by the User or the Laser
        /// </summary>
        public string Sender { get; }

        public TerminalMessage(string msg)
        {
            Message = msg;
            Sender = Resources.User;
            // The timestamp is local time down to milliseconds, e.g. 14:03:27:512, with a colon
            // before the milliseconds.
            TimeStamp = DateTime.Now.ToString("HH:mm:ss:fff");
        }

        public TerminalMessage(FlareNXResponse msg)
        {
            // Replies from the laser show the response text with the laser as sender.
            Message = msg.ResponseMessage;
            Sender = Resources.Laser;
            TimeStamp = DateTime.Now.ToString("HH:mm:ss:fff");
        }
    }
}
