/*
 * Transport contract for sending command strings to the laser. SendWithResponse awaits a
 * FlareNXResponse, and the other two send without returning a reply.
 */
using FlareNX.Objects.Base.Laser;

using System.Threading;
using System.Threading.Tasks;

namespace FlareNX.Objects.Base.Contracts
{
    public interface ILaserCom
    {
        string ComName { get; set; }
        bool Connect(string name);
        void Disconnect();
        /// <summary>
        /// Only this send method takes a CancellationToken.
        /// </summary>
        Task<FlareNXResponse> SendWithResponse(string cmd, CancellationToken token);
        Task SendNoResponse(string cmd);
        Task SendNoResponseAndWait(string cmd, int waitTime);
    }
}
