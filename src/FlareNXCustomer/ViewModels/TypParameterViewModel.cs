/*
 * Holds the two user-set values and an error message used as the data context of the parameter
 * dialog that Notifier.GetTypParameters opens.
 */
using Solrovio.Software.Utils.WpfHelpers.Commands;
using Solrovio.Software.Utils.WpfHelpers.ViewModel;
using FlareNXCustomer.Validation;

namespace FlareNXCustomer.ViewModels
{
    public class TypParameterViewModel : ViewModelBase
    {



        #region Properties
        public string ErrorMessage
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }


        /// <summary>
        /// These are plain auto-properties, so assigning a new instance raises no change
        /// notification. Bindings follow changes inside each UserSetValue instead.
        /// </summary>
        public UserSetValue Para1 { get; set; }
        public UserSetValue Para2 { get; set; }


        #endregion
    }
}
