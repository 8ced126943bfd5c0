/*
 * Parameterless awaitable callback: the handler returns a Task the caller can await.
 */
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public delegate Task OnQueueStop();
}
