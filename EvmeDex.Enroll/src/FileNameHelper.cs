/*
 * Helpers for building file names: removing characters the platform forbids, formatting a cleaned
 * name into a pattern, finding an assembly's code base directory, and picking a name that no
 * existing file uses.
 */
using System.IO;
using System.Reflection;

namespace EvmeDex.Enroll
{
    public static class FileNameHelper
    {
        public static string RemoveInvalidFileNameChars(string filename)
        {
            // Splitting on the invalid characters and joining the pieces drops them; on Windows,
            // for example, "a:b" becomes "ab".
            return string.Join(string.Empty, filename.Split(Path.GetInvalidFileNameChars()));
        }

        public static string FormatSafeFileName(string format, string filename)
        {
            return string.Format(format, RemoveInvalidFileNameChars(filename));
        }

        public static string GetCodeBaseDirectoryName([NotNull] Assembly assembly)
        {
            // This strips the "file:\" prefix (Windows) or "file:" prefix (Mono) from the directory of the code base URI.
            return Path.GetDirectoryName(assembly.CodeBase).Replace(@"file:\", string.Empty).Replace("file:", string.Empty);
        }

        public static string GetUniqueFilename(string filenameHint, DirectoryInfo targetDir)
        {
            var baseName = filenameHint;
            var index = 1;
            // The pattern matches any extension, so "report" counts as taken if "report.pdf"
            // exists. The next candidates are then "report [1]", "report [2]", and so on.
            while (targetDir.GetFiles(filenameHint + ".*").Length > 0)
            {
                filenameHint = string.Format("{0} [{1}]", baseName, index);
                ++index;
            }
            return filenameHint;
        }
    }
}
