using System.IO;

namespace Galvilix.Utility
{
    public static class LongPathDirectory
    {
        /// <summary>
        /// Directory.Exists that also finds Windows folders past the 248-character path limit,
        /// through the \\?\ form.
        /// </summary>
        public static bool Exists(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            if (path.Length < 248 || Path.DirectorySeparatorChar != '\\' || path.StartsWith(@"\\?\"))
            {
                return Directory.Exists(path);
            }
            return Directory.Exists(path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path);
        }
    }
}
