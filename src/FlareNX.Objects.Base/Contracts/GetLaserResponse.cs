/*
 * Synchronous callback that receives a FlareNXResponse; ILaser.SendSingleCommandWithResponse takes
 * one to deliver the reply.
 */
using FlareNX.Objects.Base.Laser;

namespace FlareNX.Objects.Base.Contracts
{
    public delegate void GetLaserResponse(FlareNXResponse response);
}
