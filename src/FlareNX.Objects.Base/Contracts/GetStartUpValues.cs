/*
 * Parameterless callback that ILaser.GetStartUpValues accepts; it carries no data of its own.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public delegate void GetStartUpValues();
}
