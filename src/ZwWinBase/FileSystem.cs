/*
 * Thin wrappers over System.IO for path tests and file creation.
 */
using System.IO;

namespace ZwWinBase.FileSystem
{
    public static class Path
    {
        public static bool IsRelativePath(string path)
        {
            // A rooted path such as "\temp" or "C:temp" counts as not relative, though it still
            // depends on the current drive or directory.
            return !System.IO.Path.IsPathRooted(path);
        }

        public static string GetAbsolutePath(string path)
        {
            return System.IO.Path.GetFullPath(path);
        }
    }

    public static class File
    {
        // creates the file, or truncates it when it exists
        public static FileStream CreateFile(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }
    }
}
