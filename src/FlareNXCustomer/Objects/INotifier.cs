using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Errors;
using FlareNXCustomer.ViewModels;

namespace FlareNXCustomer.Objects
{
    /// <summary>
    /// The dialogs the view models put before the user.
    /// </summary>
    public interface INotifier
    {
        /// <summary>
        /// The chosen port name, or an empty string.
        /// </summary>
        Task<string> SelectPort();

        /// <summary>
        /// The two entered values as an object[], or null when cancelled.
        /// </summary>
        Task<object> GetTypParameters(TypParameterViewModel vm);

        /// <summary>
        /// True when the error was shown.
        /// </summary>
        Task<bool> InformUserOfError(Error error);

        Task NotifyUserSimpleNotification(string message);

        /// <summary>
        /// Shows the notification without waiting for it to close.
        /// </summary>
        void ShowBlockingNotification(NotificationViewModel nvm);

        Task DisplayWaitingMessages(ObservableCollection<Error> errors);
    }
}
