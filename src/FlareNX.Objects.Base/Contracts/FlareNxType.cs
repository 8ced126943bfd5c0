/*
 * Names three laser variants; the values default to 0, 1 and 2.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public enum FlareNxType
    {
        UV,
        GN,
        IR
    }
}
