/*
 * Awaitable counterpart of GetLaserResponse: its handler receives the FlareNXResponse and returns
 * a Task.
 */
using FlareNX.Objects.Base.Laser;
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public delegate Task GetLaserResponseAsync(FlareNXResponse response);
}
