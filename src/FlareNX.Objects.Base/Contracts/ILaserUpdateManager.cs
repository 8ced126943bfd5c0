/*
 * Contract for scheduling laser work. ManageTask runs a Task factory once by default or
 * periodically, StartQueue takes a list of Jobs, a token and an interval, and StopQueue ends the
 * queue.
 */
using FlareNX.Objects.Base.Laser;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public interface ILaserUpdateManager
    {
        Task ManageTask(Func<Task> task, ExecutionType freq = ExecutionType.Once);
        void StartQueue(List<Job> jobs, CancellationToken token, int updateInterval);
        void StopQueue();
    }
}
