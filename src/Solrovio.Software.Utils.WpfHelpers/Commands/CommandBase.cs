using System;
using System.Windows.Input;

namespace Solrovio.Software.Utils.WpfHelpers.Commands
{
    /// <summary>
    /// Shared part of the commands: an optional can-execute check that WPF re-queries whenever
    /// its command manager suggests it.
    /// </summary>
    public abstract class CommandBase : ICommand
    {
        private readonly Func<bool> _canExecute;

        protected CommandBase(Func<bool> canExecute)
        {
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
#if WINDOWS
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
#else
            add { }
            remove { }
#endif
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public abstract void Execute(object parameter);

        /// <summary>
        /// Converts a bound parameter to the command's type; strings from the view are converted
        /// to numbers, e.g. "-1" to -1.
        /// </summary>
        protected static T Convert<T>(object parameter)
        {
            if (parameter == null) return default;
            if (parameter is T typed) return typed;
            return (T)System.Convert.ChangeType(parameter, typeof(T));
        }
    }
}
