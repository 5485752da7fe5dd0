using System;
using System.IO;

namespace Lib.NasShare
{
    public sealed class NasOptions
    {
        public string Share { get; set; }

        public string Temp { get; set; }

        /// <summary>
        /// The key of StreamExtensions' encryption, as text; files encrypted before stay readable
        /// only with the key they were encrypted with.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Runs in the post-configure step of AddNasShare, before the options are first handed out.
        /// </summary>
        internal void EnsureDirectoriesCreate()
        {
            if (string.IsNullOrWhiteSpace(Share))
            {
                throw new ArgumentNullException(nameof(Share));
            }

            if (string.IsNullOrWhiteSpace(Temp))
            {
                throw new ArgumentNullException(nameof(Temp));
            }

            Directory.CreateDirectory(Share);

            // A relative Temp lands under the system temp folder. An absolute one is kept as it
            // is, so running this again gives the same result.
            Temp = Path.Combine(Path.GetTempPath(), Temp);
            Directory.CreateDirectory(Temp);
        }
    }
}
