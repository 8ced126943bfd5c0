/*
 * Callback that takes ProgressEventArgs; Import and Export use it to report progress.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public delegate void NotifyOnProgress(ProgressEventArgs args);
}
