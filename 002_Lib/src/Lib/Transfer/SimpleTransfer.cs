/*
 * Describes a copy from a stream to a file on disk and carries it out. StreamPath holds the
 * stream, its declared length and the buffer size; SourcePath wraps it, TargetPath pairs a disk
 * path with an overwrite flag, and TransferPath joins source and target. SimpleTransfer reads that
 * TransferPath only when TransferAsync runs.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Lib.Transfer
{
    public class StreamPath
    {
        public StreamPath(Stream stream, long length, int bufferSize)
        {
            Stream = stream;
            Length = length;
            BufferSize = bufferSize;
        }

        public Stream Stream { get; }

        public long Length { get; }

        public int BufferSize { get; }
    }

    public class LocalDiskPath
    {
        public LocalDiskPath(string path) => Path = path;

        public string Path { get; }
    }

    public class SourcePath
    {
        public SourcePath(StreamPath streamPath) => StreamPath = streamPath;

        public StreamPath StreamPath { get; }
    }

    public class TargetPath
    {
        public TargetPath(LocalDiskPath localDiskPath, bool isOverwrite)
        {
            LocalDiskPath = localDiskPath;
            IsOverwrite = isOverwrite;
        }

        public LocalDiskPath LocalDiskPath { get; }

        public bool IsOverwrite { get; }
    }

    public class TransferPath
    {
        public TransferPath(SourcePath source, TargetPath target)
        {
            Source = source;
            Target = target;
        }

        public SourcePath Source { get; }

        public TargetPath Target { get; }
    }

    public class TransferProgressEventArgs : EventArgs
    {
        public TransferProgressEventArgs(long currSize, long totalSize)
        {
            CurrSize = currSize;
            TotalSize = totalSize;
        }

        public long CurrSize { get; }

        public long TotalSize { get; }
    }

    /// <summary>
    /// Copies a stream into a file on the local disk buffer by buffer, raising Progress after each.
    /// </summary>
    public class SimpleTransfer
    {
        private readonly TransferPath _path;

        public SimpleTransfer(TransferPath path) => _path = path;

        public event EventHandler<TransferProgressEventArgs> Progress;

        public async Task TransferAsync(CancellationToken token)
        {
            var source = _path.Source.StreamPath;
            var target = _path.Target.LocalDiskPath.Path;
            // GetDirectoryName gives an empty string for a bare file name and null for a root, so
            // no directory is created and the file goes to the working directory.
            var dir = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // With overwriting off, CreateNew throws IOException if the file already exists;
            // Create truncates an existing file instead.
            using (var file = new FileStream(target, _path.Target.IsOverwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
            {
                // A read may fill only part of the buffer, so each write uses the count returned
                // rather than BufferSize.
                var buffer = new byte[source.BufferSize];
                long curr = 0;
                int read;
                // The token goes to every read and write, and a cancellation leaves the bytes
                // written so far in the file.
                while ((read = await source.Stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                {
                    await file.WriteAsync(buffer, 0, read, token);
                    curr += read;
                    // TotalSize is the declared Length, not a counted one, so CurrSize can end
                    // above or below it. Handlers run on the copy loop itself, and one that throws
                    // ends the transfer with a partial file.
                    Progress?.Invoke(this, new TransferProgressEventArgs(curr, source.Length));
                }
            }
        }
    }
}
