/*
 * Contract for file access: it loads a FlareCommandSet from a path, writes key-value responses to
 * a file, and checks whether a file exists and can be written.
 */
using FlareNX.Objects.Base.Laser;
using System.Collections.Generic;

namespace FlareNX.Objects.Base.Contracts
{
    public interface IFileEditor
    {
        FlareCommandSet LoadCommandSet(string filePath);

        bool WriteToFile(Dictionary<string, string> responses, string filePath);

        bool FileExists(string filePath);

        bool CheckWritePermission(string filePath);
    }
}
