/*
 * Builds unique directory and file paths under the configured share and temp roots, and creates
 * each directory as it is built. The options are read once, at construction. As a singleton it
 * keeps the roots it first saw. By then the options post-configuration has already moved Temp
 * under the system temp folder.
 */
using System;
using System.IO;
using Microsoft.Extensions.Options;

namespace Lib.NasShare
{
    internal class FileShareHelper : IFileShareHelper
    {
        private readonly NasOptions _options;

        public FileShareHelper(IOptionsMonitor<NasOptions> optionsMonitor)
        {
            _options = optionsMonitor.CurrentValue;
        }

        public string ShareRoot => _options.Share;

        public string CreateUniqueSharePath() => CreateUniquePath(_options.Share);

        public string CreateUniqueTempPath() => CreateUniquePath(_options.Temp);

        public string CreateUniqueFile(string absolutePath, string ext)
        {
            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                throw new ArgumentNullException(nameof(absolutePath));
            }

            // Only the path is built: no file is created and absolutePath is not checked for
            // existence. ext is appended exactly as given, so ".pdf" gives "<guid>.pdf" and "pdf"
            // gives "<guid>pdf".
            return Path.Combine(absolutePath, $"{Guid.NewGuid():D}{ext}");
        }

        private static string CreateUniquePath(string parent)
        {
            // Nests parent/yyyyMM/dd/guid: a six-digit year-month folder, then a two-digit day
            // folder, then a new GUID. CreateDirectory also creates any missing parents and does
            // nothing for folders that already exist.
            var path = Path.Combine(parent, $"{DateTime.Today:yyyyMM}", $"{DateTime.Today:dd}",
                $"{Guid.NewGuid():D}");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
