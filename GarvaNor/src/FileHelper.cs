/*
 * Turns a path into one relative to another folder, by default the current directory, and prefixes
 * the result with a "." folder.
 */
using System;
using System.IO;
using System.Linq;

namespace GarvaNor
{
    public static class FileHelper
    {
        /// <summary>
        /// 取得相對路徑
        /// </summary>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string GetRelativePath(string to)
        {
            return GetRelativePath(Directory.GetCurrentDirectory(), to);
        }

        /// <summary>
        /// 取得相對路徑
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public static string GetRelativePath(string from, string to)
        {
            string delimiter = string.Format("{0}", Path.DirectorySeparatorChar);
            // Both paths are made absolute first, so relative inputs are resolved against the
            // current directory.
            from = Path.GetFullPath(from);
            to = Path.GetFullPath(to);
            if (string.Compare(from, to, true) == 0)
            {
                return "." + delimiter;
            }
            // On another drive or share no relative path exists, so the full path is returned.
            if (string.Compare(Path.GetPathRoot(from), Path.GetPathRoot(to), true) != 0)
            {
                return to;
            }

            Uri toUri = new Uri(to);

            // Without a trailing separator, Uri would treat the last folder as a file and make the
            // result relative to that folder's parent.
            if (!from.EndsWith(delimiter))
            {
                from += delimiter;
            }
            Uri fromUri = new Uri(from);

            // MakeRelativeUri gives forward slashes and escapes such as %20 for a space; both are
            // turned back. From C:\a\b to C:\a\c\d.txt gives ../c/d.txt, which is returned as
            // .\..\c\d.txt.
            string relative = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString().Replace("/", delimiter));
            if (!Path.IsPathRooted(relative))
            {
                relative = "." + delimiter + relative;
            }

            return relative;
        }
    }
}
