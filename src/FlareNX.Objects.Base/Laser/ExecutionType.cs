/*
 * Whether a managed task runs Once, which is ManageTask's default, or Periodic.
 */
namespace FlareNX.Objects.Base.Laser
{
    public enum ExecutionType
    {
        Once,
        Periodic
    }
}
