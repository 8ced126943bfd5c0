/*
 * Selects which temperature reading is meant: SHG, Diode or LaserModule.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public enum TemperatureType
    {
        SHG,
        Diode,
        LaserModule
    }
}
