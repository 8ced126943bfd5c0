/*
 * Off is 0, so an unset SwitchState reads Off, not Undetermined.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public enum SwitchState
    {
        Off,
        On,
        Undetermined
    }
}
