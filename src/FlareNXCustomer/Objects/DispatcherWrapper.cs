/*
 * Runs an action synchronously on a given WPF dispatcher, wrapped in an already-completed task.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace FlareNXCustomer.Objects
{
    public class DispatcherWrapper : IDispatcherWrapper
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        

        public Task Invoke(Action action)
        {
            // Dispatcher.Invoke blocks until the action finishes, so an exception from the action
            // is thrown here rather than stored in the returned task.
            _dispatcher.Invoke(action);
            return Task.CompletedTask;
        }
    }
}
