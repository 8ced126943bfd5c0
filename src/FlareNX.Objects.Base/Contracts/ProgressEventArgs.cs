namespace FlareNX.Objects.Base.Contracts
{
    /// <summary>
    /// Passed to <see cref="NotifyOnProgress"/> during an import or export.
    /// </summary>
    public class ProgressEventArgs
    {
    }
}
