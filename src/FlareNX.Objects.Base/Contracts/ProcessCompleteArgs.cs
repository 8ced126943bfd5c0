namespace FlareNX.Objects.Base.Contracts
{
    /// <summary>
    /// Passed to <see cref="ConfirmProcessComplete"/> when an import or export finishes.
    /// </summary>
    public class ProcessCompleteArgs
    {
    }
}
