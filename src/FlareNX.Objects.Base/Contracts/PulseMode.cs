/*
 * Pulse modes with explicit, non-consecutive numeric values; Undetermined is 0, so
 * default(PulseMode) is Undetermined.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public enum PulseMode
    {
        Undetermined = 0,
        Gated = 2,
        SingleShot = 3,
        Burst = 5,
        Continuous = 12
    }
}
