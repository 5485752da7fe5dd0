/*
 * Tests the NasShare file helper that is resolved from a service collection, registered either
 * from a configuration section or through an options delegate. Each test instance owns a fresh
 * folder under the system temp path, and Dispose deletes it. The encryption tests call UseKey
 * before EncryptStream, DecryptStream, EncryptFile or DecryptFile, which take no key argument.
 * This order matters: the key set up when the helper is resolved is the one those calls are
 * expected to use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lib.NasShare;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests
{
    public class NasShareTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own root; the
        /// "N" format gives 32 hex digits with no dashes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "nas-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests never create anything under the root, so the check avoids deleting a
            // folder that is not there.
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        /// <summary>
        /// GetRequiredService throws if nothing was registered, and exceptions from AddNasShare
        /// reach the caller, which the Throws tests rely on.
        /// </summary>
        private static IFileShareHelper Resolve(Action<IServiceCollection> register)
        {
            var services = new ServiceCollection();
            register(services);
            return services.BuildServiceProvider().GetRequiredService<IFileShareHelper>();
        }

        /// <summary>
        /// Only the configuration path passes Key; with the default null the "Key" entry is present
        /// but null.
        /// </summary>
        private IFileShareHelper Resolve(bool fromConfiguration, string share, string temp, string key = null) => Resolve(s =>
        {
            if (fromConfiguration)
            {
                s.AddNasShare(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["Share"] = share,
                    ["Temp"] = temp,
                    ["Key"] = key
                }).Build());
            }
            else
            {
                s.AddNasShare(o =>
                {
                    o.Share = share;
                    o.Temp = temp;
                });
            }
        });

        /// <summary>
        /// The resolved helper is thrown away; the call is made only for the key it configures.
        /// </summary>
        private void UseKey(string key) => Resolve(true, Path.Combine(_root, "share"), Path.Combine(_root, "temp"), key);

        private byte[] EncryptWithKey(string key, byte[] plain)
        {
            UseKey(key);
            var encrypted = new MemoryStream();
            // ToArray is read after the using block so bytes written when crypto is disposed are
            // included; MemoryStream.ToArray still works on a closed stream.
            using (var crypto = encrypted.EncryptStream())
            {
                crypto.Write(plain);
            }

            return encrypted.ToArray();
        }

        /// <summary>
        /// Runs the same checks for both registration paths.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AddNasShare_MakesUniqueShareAndTempPathsAndFiles(bool fromConfiguration)
        {
            var share = Path.Combine(_root, "share");
            var temp = Path.Combine(_root, "temp");
            var helper = Resolve(fromConfiguration, share, temp);

            Assert.Equal(share, helper.ShareRoot);
            var sharePath = helper.CreateUniqueSharePath();
            Assert.True(Directory.Exists(sharePath));
            Assert.StartsWith(share, sharePath);
            Assert.NotEqual(sharePath, helper.CreateUniqueSharePath());
            Assert.StartsWith(temp, helper.CreateUniqueTempPath());

            var shareFile = helper.CreateUniqueShareFile(".docx");
            Assert.StartsWith(share, shareFile);
            Assert.EndsWith(".docx", shareFile);
            // The unique part goes into the folder, so the file name stays exactly as given.
            Assert.Equal("a.txt", Path.GetFileName(helper.CreateUniqueShareFileWithName("a.txt")));
            Assert.True(Directory.Exists(helper.CreateUniqueTempPath("child")));
            Assert.True(Directory.Exists(helper.CreateUniqueSharePath("child")));

            using (var tmp = helper.CreateUniqueSafeTempFile(".pdf"))
            {
                Assert.StartsWith(temp, tmp.File);
                Assert.EndsWith(".pdf", tmp.File);
            }
        }

        [Fact]
        public void AddNasShare_PutsARelativeTempUnderTheSystemTempFolder()
        {
            // A relative temp name is expected to resolve under Path.GetTempPath(), outside _root,
            // so the finally block removes it itself.
            var temp = "nas-" + Guid.NewGuid().ToString("N");
            var helper = Resolve(false, Path.Combine(_root, "share"), temp);
            var path = helper.CreateUniqueTempPath();
            try
            {
                Assert.StartsWith(Path.Combine(Path.GetTempPath(), temp), path);
            }
            finally
            {
                Directory.Delete(Path.Combine(Path.GetTempPath(), temp), true);
            }
        }

        [Theory]
        [InlineData(null, "temp")]
        [InlineData("share", " ")]
        public void AddNasShare_WithoutShareOrTemp_Throws(string share, string temp)
        {
            // The null case passes null straight through instead of combining it with the root.
            Assert.Throws<ArgumentNullException>(() => Resolve(false, share == null ? null : Path.Combine(_root, share), temp));
        }

        [Fact]
        public void CreateUniqueFile_WithoutADirectory_Throws()
        {
            var helper = Resolve(false, Path.Combine(_root, "share"), Path.Combine(_root, "temp"));
            Assert.Throws<ArgumentNullException>(() => helper.CreateUniqueFile(" ", ".txt"));
        }

        [Fact]
        public void CombineRelativePath_DropsTheLeadingSlash()
        {
            var share = Path.Combine(_root, "share");
            var helper = Resolve(false, share, Path.Combine(_root, "temp"));
            // Example: "/a/b.txt" must give share + "a/b.txt"; Path.Combine with a rooted second
            // part would return that part alone, ignoring share.
            Assert.Equal(Path.Combine(share, "a/b.txt"), helper.CombineRelativePath("/a/b.txt"));
        }

        [Fact]
        public void SafeTmpFile_DeletesItsFile()
        {
            var tmp = new SafeTmpFile();
            var first = tmp.File;
            var second = Path.GetTempFileName();
            // Replace is expected to delete the file it held before taking the new one.
            tmp.Replace(second);
            Assert.False(File.Exists(first));
            tmp.Dispose();
            Assert.False(File.Exists(second));

            var stream = new SafeTmpFileStream();
            stream.WriteByte(1);
            stream.Dispose();
            Assert.False(File.Exists(stream.TempFilePath));

            var kept = new SafeTmpFileStream();
            // Calling CloseStream before Dispose keeps the file on disk, so the test deletes it by
            // hand.
            kept.CloseStream();
            kept.Dispose();
            Assert.True(File.Exists(kept.TempFilePath));
            File.Delete(kept.TempFilePath);
        }

        [Fact]
        public void EncryptStream_DecryptStream_RoundTrip()
        {
            var plain = Encoding.UTF8.GetBytes("a document of the share, long enough for two blocks");
            // The same plaintext under two different keys must give different bytes.
            Assert.NotEqual(EncryptWithKey("other-k!", plain), EncryptWithKey("share-k!", plain));

            var bytes = EncryptWithKey("share-k!", plain);
            // Only the first plain.Length bytes are compared, so any extra bytes in the output are
            // ignored.
            Assert.NotEqual(plain, bytes.Take(plain.Length));
            using (var decrypted = new MemoryStream(bytes).DecryptStream())
            {
                // Decrypted data comes back in a temp-file stream, not in memory.
                Assert.IsType<SafeTmpFileStream>(decrypted);
                Assert.Equal(plain, ReadAll(decrypted));
            }
        }

        [Fact]
        public void DecryptStream_OfPlainData_GivesTheDataBack()
        {
            var plain = Encoding.UTF8.GetBytes("plain text, never encrypted");
            UseKey("share-k!");
            var stream = new MemoryStream(plain);
            var result = stream.DecryptStream();
            // Data that is not encrypted comes back as the same stream object, rewound to position
            // 0.
            Assert.Same(stream, result);
            Assert.Equal(0, result.Position);
            Assert.Equal(plain, ReadAll(result));
        }

        [Fact]
        public void EncryptFile_DecryptFile_RoundTrip_AndPlainFileStays()
        {
            Directory.CreateDirectory(_root);
            var path = Path.Combine(_root, "doc.txt");
            var plain = Encoding.UTF8.GetBytes("file content of the share");
            File.WriteAllBytes(path, plain);
            UseKey("share-k!");

            new FileInfo(path).EncryptFile();
            Assert.NotEqual(plain, File.ReadAllBytes(path));
            // The stale .tmp file is longer than the plaintext, so the exact match below also
            // checks that nothing from it is left behind.
            File.WriteAllText(path + ".tmp", "a longer temp file left by an earlier decryption");
            new FileInfo(path).DecryptFile();
            Assert.Equal(plain, File.ReadAllBytes(path));

            // Decrypting a file that is already plain must leave its content unchanged.
            new FileInfo(path).DecryptFile();
            Assert.Equal(plain, File.ReadAllBytes(path));
        }

        private static byte[] ReadAll(Stream stream)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }
}
