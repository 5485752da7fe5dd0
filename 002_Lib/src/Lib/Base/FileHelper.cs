using System;
using System.IO;
using System.Threading.Tasks;

namespace Lib.Base
{
    public static class FileHelper
    {
        /// <summary>
        /// Deletes the file if it is there; a failure throws when isThrow is set, else it is only
        /// logged.
        /// </summary>
        public static Task DeleteFileAsync(string path, Action<string, Exception> log, bool isThrow)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                if (isThrow)
                {
                    throw;
                }

                log?.Invoke("Delete file failed: " + path, e);
            }

            return Task.CompletedTask;
        }
    }

    public static class PathExtensions
    {
        /// <summary>
        /// The path itself if nothing stands there, else the first free "name (n).ext".
        /// </summary>
        public static string GetNotExistFilePath(this string path)
        {
            var dir = Path.GetDirectoryName(path) ?? "";
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            var result = path;
            for (var i = 1; File.Exists(result) || Directory.Exists(result); i++)
            {
                result = Path.Combine(dir, $"{name} ({i}){ext}");
            }

            return result;
        }

        /// <summary>
        /// The path itself if nothing stands there, else the first free "name (n)".
        /// </summary>
        public static string GetNotExistDirPath(this string path)
        {
            var trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var result = trimmed;
            for (var i = 1; File.Exists(result) || Directory.Exists(result); i++)
            {
                result = $"{trimmed} ({i})";
            }

            return result;
        }
    }

    public static class OtherExtensions
    {
        /// <summary>
        /// curr of total as a percentage from 0 to 100; an empty total counts as done.
        /// </summary>
        public static double GetProgressPercent(long curr, long total) =>
            total <= 0 ? 100 : Math.Clamp(curr * 100d / total, 0, 100);

        public static string GetTimeStampString() => DateTime.Now.ToString("yyyyMMddHHmmssfff");
    }
}
