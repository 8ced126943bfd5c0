/*
 * Serialises UI work: each call waits up to 5 seconds for a single-slot semaphore, then runs the
 * supplied async function through the application's WPF dispatcher and returns its result. A
 * timeout returns null, and so does any exception, which is logged first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using NLog;

namespace FlareNXCustomer.Objects
{
    public class AsyncLockManager : IAsyncLockManager
    {
        /// <summary>
        /// Initial and maximum count of 1, so only one action runs at a time and later callers
        /// queue here.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock = new SemaphoreSlim(1, 1);
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();



        public async Task<object> AwaitAndInvoke(Func<Task<object>> action)
        {
            bool wait = false;
            try
            {
                wait = await _asyncLock.WaitAsync(5000);

                if (!wait)
                {
                    return null;
                }

                return await Application.Current.Dispatcher.Invoke(
                    async () => await action()
                );
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return null;
            }
            finally
            {
                // The slot is released only if the wait succeeded, so a timed-out call cannot free
                // a slot held by another caller.
                if (wait)
                {
                    _asyncLock.Release();
                }
            }
        }
    }
}
