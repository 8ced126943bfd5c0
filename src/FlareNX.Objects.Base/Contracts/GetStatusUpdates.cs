/*
 * Callback that receives a list of LaserStatus entries; ILaser.RequestStatusUpdates takes one.
 */
using FlareNX.Objects.Base.Laser;
using System.Collections.Generic;

namespace FlareNX.Objects.Base.Contracts
{
    public delegate void GetStatusUpdates(List<LaserStatus> updates);
}
