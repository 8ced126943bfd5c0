using System;
using System.Threading.Tasks;

namespace FlareNXCustomer.Objects
{
    /// <summary>
    /// Runs an action on the UI thread.
    /// </summary>
    public interface IDispatcherWrapper
    {
        Task Invoke(Action action);
    }
}
