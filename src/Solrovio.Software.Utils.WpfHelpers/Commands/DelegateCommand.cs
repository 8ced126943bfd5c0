/*
 * Synchronous commands for view bindings. The can-execute check and the parameter conversion come
 * from CommandBase, so these classes only store the action and call it.
 */
using System;

namespace Solrovio.Software.Utils.WpfHelpers.Commands
{
    /// <summary>
    /// Runs an action when executed.
    /// </summary>
    public class DelegateCommand : CommandBase
    {
        private readonly Action _execute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null) : base(canExecute)
        {
            // A null action is rejected here, so Execute never needs to check it.
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public override void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// Runs an action with the command parameter when executed.
    /// </summary>
    public class DelegateCommand<T> : CommandBase
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public override void Execute(object parameter)
        {
            // The bound parameter is converted first: for DelegateCommand<int>, the string "-1"
            // reaches the action as -1 and null as 0.
            _execute(Convert<T>(parameter));
        }
    }
}
