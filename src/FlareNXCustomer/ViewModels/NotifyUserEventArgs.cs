using System;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// <see cref="EventArgs"/> carrying a message for the user
    /// </summary>
    public class NotifyUserEventArgs : EventArgs
    {
        /// <summary>
        /// message
        /// </summary>
        public string Message { get; set; }
    }
}
