using Solrovio.Software.Utils.WpfHelpers.ViewModel;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// a <see cref="ViewModelBase"/> for notifications
    /// </summary>
    public class NotificationViewModel : ViewModelBase
    {
        /// <summary>
        /// message
        /// </summary>
        public string Message
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// indicates if can be closed
        /// </summary>
        public bool CanClose
        {
            // Stays false while an operation runs so a blocking notification cannot be closed
            // early.
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }


    }
}
