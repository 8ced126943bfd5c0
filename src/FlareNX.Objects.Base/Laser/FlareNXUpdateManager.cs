using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FlareNX.Objects.Base.Contracts;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// Runs one laser task at a time, so commands never interleave with the polling queue. A
    /// task started from inside the running task runs at once instead of waiting for itself.
    /// </summary>
    public class FlareNXUpdateManager : ILaserUpdateManager
    {
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly AsyncLocal<object> _flow = new AsyncLocal<object>();
        private readonly object _queueLock = new object();
        private object _running;
        private CancellationTokenSource _queue;

        /// <summary>
        /// Runs the task once; repetition is the queue's business.
        /// </summary>
        public async Task ManageTask(Func<Task> task, ExecutionType freq = ExecutionType.Once)
        {
            var flow = _flow.Value;
            if (flow != null && flow == Volatile.Read(ref _running))
            {
                await task();
                return;
            }

            await _gate.WaitAsync();
            var marker = new object();
            try
            {
                Volatile.Write(ref _running, marker);
                _flow.Value = marker;
                await task();
            }
            finally
            {
                Volatile.Write(ref _running, null);
                _gate.Release();
            }
        }

        /// <summary>
        /// Replaces any running queue. Once jobs run in the first round only, Periodic jobs every
        /// round, with updateInterval ms between rounds.
        /// </summary>
        public void StartQueue(List<Job> jobs, CancellationToken token, int updateInterval)
        {
            CancellationTokenSource queue;
            lock (_queueLock)
            {
                _queue?.Cancel();
                queue = _queue = CancellationTokenSource.CreateLinkedTokenSource(token);
            }

            Task.Run(() => RunQueue(jobs.ToList(), queue.Token, updateInterval));
        }

        /// <summary>
        /// Returns at once; a job already running finishes, no further one starts.
        /// </summary>
        public void StopQueue()
        {
            lock (_queueLock)
            {
                _queue?.Cancel();
                _queue = null;
            }
        }

        private async Task RunQueue(List<Job> jobs, CancellationToken token, int updateInterval)
        {
            // The queue is its own flow, even when started from inside a managed task.
            _flow.Value = null;
            try
            {
                while (!token.IsCancellationRequested)
                {
                    foreach (var job in jobs.ToList())
                    {
                        if (token.IsCancellationRequested) return;
                        await ManageTask(job.Task, job.Type);
                        if (job.Type == ExecutionType.Once) jobs.Remove(job);
                    }

                    await Task.Delay(updateInterval, token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
