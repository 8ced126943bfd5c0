/*
 * Commands that run asynchronous delegates. WPF calls Execute, which starts the task and awaits it
 * inside an async void method. Code that needs completion or the task's exceptions calls
 * ExecuteAsync instead and awaits the returned task.
 */
using System;
using System.Threading.Tasks;

namespace Solrovio.Software.Utils.WpfHelpers.Commands
{
    /// <summary>
    /// Runs an asynchronous action when executed; ExecuteAsync lets a caller await it.
    /// </summary>
    public class AwaitableDelegateCommand : CommandBase
    {
        private readonly Func<Task> _execute;

        public AwaitableDelegateCommand(Func<Task> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync()
        {
            return _execute();
        }

        public override async void Execute(object parameter)
        {
            // Because this method is async void, an exception from the task surfaces on the
            // caller's synchronization context instead of in a returned task.
            await ExecuteAsync();
        }
    }

    /// <summary>
    /// Runs an asynchronous action with the command parameter when executed.
    /// </summary>
    public class AwaitableDelegateCommand<T> : CommandBase
    {
        private readonly Func<T, Task> _execute;

        public AwaitableDelegateCommand(Func<T, Task> execute, Func<bool> canExecute = null) : base(canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Task ExecuteAsync(T parameter)
        {
            return _execute(parameter);
        }

        public override async void Execute(object parameter)
        {
            // The parameter goes through Convert first, so null reaches the action as default(T).
            // A value of a mismatched type may throw from ChangeType before the action runs.
            await ExecuteAsync(Convert<T>(parameter));
        }
    }
}
