using System;
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Laser
{
    /// <summary>
    /// One entry of the update queue: the work and whether it runs once or every round.
    /// </summary>
    public class Job
    {
        public Func<Task> Task { get; set; }

        public ExecutionType Type { get; set; }
    }
}
