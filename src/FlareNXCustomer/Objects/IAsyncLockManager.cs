using System;
using System.Threading.Tasks;

namespace FlareNXCustomer.Objects
{
    /// <summary>
    /// Runs one dialog action at a time.
    /// </summary>
    public interface IAsyncLockManager
    {
        Task<object> AwaitAndInvoke(Func<Task<object>> action);
    }
}
