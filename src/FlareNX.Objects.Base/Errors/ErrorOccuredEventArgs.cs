using System;

namespace FlareNX.Objects.Base.Errors
{
    /// <summary>
    /// Carries an error to the listeners; Disconnect tells them the link has been dropped.
    /// </summary>
    public class ErrorOccuredEventArgs : EventArgs
    {
        public ErrorOccuredEventArgs(Error error)
        {
            Error = error;
        }

        public ErrorOccuredEventArgs(string message) : this(new Error(message))
        {
        }

        public Error Error { get; }

        public bool Disconnect { get; protected set; }
    }
}
