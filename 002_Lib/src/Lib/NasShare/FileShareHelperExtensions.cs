/*
 * Combines the helper's primitives into common shapes. These are a GUID-named file path in a new
 * unique directory, a named file in such a directory, nested child directories and a self-deleting
 * temp file wrapper. It also maps a stored relative path onto the share root.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Lib.NasShare
{
    public static class FileShareHelperExtensions
    {
        public static string CreateUniqueShareFile(this IFileShareHelper helper, string ext) =>
            helper.CreateUniqueFile(helper.CreateUniqueSharePath(), ext);

        /// <summary>
        /// The file name is used as given, so two calls with the same name differ only by their
        /// unique directory.
        /// </summary>
        public static string CreateUniqueShareFileWithName(this IFileShareHelper helper, string fileName) =>
            Path.Combine(helper.CreateUniqueSharePath(), fileName);

        public static string CreateUniqueTempFile(this IFileShareHelper helper, string ext) =>
            helper.CreateUniqueFile(helper.CreateUniqueTempPath(), ext);

        /// <summary>
        /// At this point only the unique directory exists. Disposing the wrapper deletes the file
        /// if one was written, but leaves the directory behind.
        /// </summary>
        public static SafeTmpFile CreateUniqueSafeTempFile(this IFileShareHelper helper, string ext) =>
            new SafeTmpFile(helper.CreateUniqueTempFile(ext));

        public static string CreateUniqueSharePath(this IFileShareHelper helper, string childPath)
        {
            // childPath may hold several segments, and CreateDirectory builds all of them below
            // the unique directory.
            var path = Path.Combine(helper.CreateUniqueSharePath(), childPath);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string CreateUniqueTempPath(this IFileShareHelper helper, string childPath)
        {
            var path = Path.Combine(helper.CreateUniqueTempPath(), childPath);
            Directory.CreateDirectory(path);
            return path;
        }


        /// <summary>
        ///  获取文件相对路径适配Windows
        /// </summary>
        public static string CombineRelativePath(this IFileShareHelper helper, string relativePath)
        {
            // Without this step Path.Combine would treat "/a/b.txt" as rooted and drop ShareRoot.
            // Only one leading slash is removed.
            if (relativePath.StartsWith("/"))
            {
                relativePath = relativePath.Substring(1);
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // On Windows, "/a/b.txt" therefore ends up as ShareRoot\a\b.txt. On other
                // platforms the forward slash is already the separator.
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return Path.Combine(helper.ShareRoot, relativePath);
        }
    }
}
