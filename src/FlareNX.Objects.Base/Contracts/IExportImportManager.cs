/*
 * Contract for importing from a file and exporting to a directory. Each run reports progress
 * through NotifyOnProgress and completion through ConfirmProcessComplete, and takes a
 * CancellationToken.
 */
using FlareNX.Objects.Base.Errors;
using System;
using System.Collections.Generic;
using System.Threading;

namespace FlareNX.Objects.Base.Contracts
{
    public interface IExportImportManager
    {
        event EventHandler<ErrorOccuredEventArgs> OnErrorOccurred;

        List<string> ExportCommands { get; }

        void Import(string filePath, ConfirmProcessComplete confirm, NotifyOnProgress notifyOn, CancellationToken token);

        /// <summary>
        /// directoryInfo is a path string, not a DirectoryInfo object.
        /// </summary>
        void Export(string directoryInfo, ConfirmProcessComplete confirm, NotifyOnProgress notifyOn, CancellationToken token);

        void LoadExportCommands(string path);
    }
}
