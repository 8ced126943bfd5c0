using System.Collections.Generic;
using System.Collections.ObjectModel;
using FlareNX.Objects.Base.Errors;
using Solrovio.Software.Utils.WpfHelpers.ViewModel;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// The ports offered by the port dialog and the one picked.
    /// </summary>
    public class ComSelectViewModel : ViewModelBase
    {
        public ComSelectViewModel(List<string> ports)
        {
            Ports = ports;
            SelectedPort = ports.Count > 0 ? ports[0] : null;
        }

        public List<string> Ports { get; }

        public string SelectedPort
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }
    }

    /// <summary>
    /// One error shown to the user.
    /// </summary>
    public class ErrorPageViewModel : ViewModelBase
    {
        public ErrorPageViewModel(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// The queued errors.
    /// </summary>
    public class LogViewModel : ViewModelBase
    {
        public LogViewModel(ObservableCollection<Error> errors)
        {
            Errors = errors;
        }

        public ObservableCollection<Error> Errors { get; }
    }
}
