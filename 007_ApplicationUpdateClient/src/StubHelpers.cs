using System;
using System.IO;

namespace ApplicationUpdate.Client
{
    /// <summary>
    /// Helpers for the updater stub, which runs a copy of the updater from the temp folder so that the
    /// original files stay unlocked and can be replaced.
    /// </summary>
    public static class StubHelpers
    {
        /// <summary>
        /// Copies a file into the temp folder under its own file name, overwriting an older copy.
        /// </summary>
        /// <returns>The path of the copy.</returns>
        public static string CopyFileForStub(string file)
        {
            return CopyFileForStub(file, file);
        }

        /// <summary>
        /// Copies source into the temp folder under the file name of target, overwriting an older copy.
        /// </summary>
        /// <returns>The path of the copy.</returns>
        public static string CopyFileForStub(string source, string target)
        {
            var copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(target));
            File.Copy(source, copy, true);
            return copy;
        }
    }
}
