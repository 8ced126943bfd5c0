/*
 * Callback type that IExportImportManager's Import and Export take to report completion with
 * ProcessCompleteArgs.
 */
namespace FlareNX.Objects.Base.Contracts
{
    public delegate void ConfirmProcessComplete(ProcessCompleteArgs args);
}
