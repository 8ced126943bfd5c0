using Solrovio.Software.Utils.WpfHelpers.Commands;
using Solrovio.Software.Utils.WpfHelpers.ViewModel;
using FlareNX.Objects.Base.Errors;
using FlareNXCustomer.Objects;
using FlareNXCustomer.Properties;
using MaterialDesignThemes.Wpf;
using NLog;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FlareNXCustomer.ViewModels
{
    /// <summary>
    /// Base for dialog view models: raises OnClose after Reset when the close command runs, and
    /// turns caught exceptions into OnError events.
    /// </summary>
    public abstract class ViewModelBaseExtension: ViewModelBase
    {
        protected INotifier Notifier;
        #region Properties
        protected CancellationTokenSource Token { get; set; }

        #endregion

        protected ViewModelBaseExtension(INotifier notifier)
        {
            this.Notifier = notifier ?? throw new ArgumentNullException(nameof(notifier));
        }
        /// <summary>
        /// Leaves Notifier null, so derived classes built this way must not use it.
        /// </summary>
        protected ViewModelBaseExtension() { }

        /// <summary>
        /// A new command object is built on every read of this property.
        /// </summary>
        public ICommand CloseViewModel => new DelegateCommand(() =>
        {
            this.Reset();
            OnClose?.Invoke(this, EventArgs.Empty);
        });

        public event EventHandler OnClose;
        public event EventHandler<ErrorOccuredEventArgs> OnError;

        /// <summary>
        /// when developing custom viewmodels and the likes this is where any reset should be done. Sever 
        /// connection to any services or the likes. Always call from the inherriting child class
        /// </summary>
        protected virtual void Reset()
        {
            //Call from oinheriting class
        }

        /// <summary>
        /// pre view to viewmodel connect, is called BEFORE a view is connected. 
        /// </summary>
        public virtual Task OnConnectAsync()
        {
            //Intentionally left blank
            return Task.CompletedTask;
        }

        /// <summary>
        /// This method is called on connection of pages and view and view models, this the method of which to connect
        /// events to inner viewmodels and the likes.
        /// </summary>
        public virtual void OnConnectSync()
        {
            //Intentionally left blank
        }



        protected Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The caller's member name is filled in by the compiler, so the error text names the
        /// method that caught the exception.
        /// </summary>
        protected void HandleException(Exception ex, [CallerMemberName] string name = "")
        {
            Log.Error(ex);
            // The message is logged first and then raised; with no OnError subscriber the user
            // sees nothing.
            OnError?.Invoke(this, new ErrorOccuredEventArgs(new Error(Resources.UnexpectedErrorOrException + ". \r\n  " + Resources.ErrorSource + " : " + name + ". \r\n " + Resources.Message + ": " + ex.Message)));
        }
    }
}
