/*
 * A FileStream whose file is deleted when the stream is disposed. CloseStream releases the handle
 * while keeping the file.
 */
using System.Diagnostics;
using System.IO;

namespace Lib.NasShare
{
    [DebuggerDisplay("{" + nameof(TempFilePath) + "}")]
    public sealed class SafeTmpFileStream : FileStream
    {
        private bool _closed;

        public readonly string TempFilePath;

        public SafeTmpFileStream(string tmpFile, FileMode mode = FileMode.Open,
            FileAccess access = FileAccess.ReadWrite) : base(tmpFile, mode, access)
        {
            TempFilePath = tmpFile;
        }

        /// <summary>
        /// FileMode.Open works here because GetTempFileName has already created the empty file.
        /// </summary>
        public SafeTmpFileStream(FileMode mode = FileMode.Open, FileAccess access = FileAccess.ReadWrite) : this(
            Path.GetTempFileName(), mode, access)
        {
        }

        public void CloseStream()
        {
            base.Dispose(true);
            // Setting the flag after closing makes a later Dispose, such as from a using block,
            // return early, so the file survives.
            _closed = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (_closed)
            {
                return;
            }

            base.Dispose(disposing);
            // The base dispose runs first because an open handle can prevent deletion. SafeDelete
            // ignores any failure to delete.
            SafeDelete(TempFilePath);
        }

        private static void SafeDelete(string file)
        {
            if (File.Exists(file))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
