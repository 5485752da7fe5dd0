/*
 * Owns a file path and deletes the file when disposed, when the path is replaced, or from the
 * finalizer if it was never disposed. The file is deleted only if it exists, and any error from
 * the delete is swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Lib.NasShare
{
    [DebuggerDisplay("{" + nameof(File) + "}")]
    public sealed class SafeTmpFile : IDisposable
    {
        public string File { get; private set; }

        /// <summary>
        /// GetTempFileName creates an empty file in the system temp folder, and this instance then
        /// owns it.
        /// </summary>
        public SafeTmpFile() : this(Path.GetTempFileName()) { }

        public SafeTmpFile(string file) => File = file;

        public void Replace(string newFile)
        {
            SafeDelete(File);
            File = newFile;
        }

        /// <summary>
        /// Any string converted this way becomes owned, so the file it names is deleted once the
        /// new object is disposed or collected.
        /// </summary>
        public static implicit operator SafeTmpFile(string file) => new SafeTmpFile(file);

        public static implicit operator string(SafeTmpFile file) => file.File;

        public override string ToString() => File;

        public void Dispose()
        {
            SafeDelete(File);
            GC.SuppressFinalize(this);
        }

        ~SafeTmpFile()
        {
            SafeDelete(File);
        }

        private static void SafeDelete(string file)
        {
            if (System.IO.File.Exists(file))
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
