/*
 * Awaitable callback that receives one boolean status and returns a Task.
 */
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public delegate Task GetSingleStatusAsync(bool status);
}
