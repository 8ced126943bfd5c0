/*
 * Tells head readings from controller readings, each as a status or a fault.
 */
namespace FlareNX.Objects.Base.Laser
{
    public enum StatusType
    {
        HeadStatus,
        HeadFault,
        ControllerStatus,
        ControllerFault
    }
}
