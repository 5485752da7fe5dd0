/*
 * Encrypts and decrypts streams and files with one Rijndael instance shared by all callers,
 * passing the static Key bytes as both key and IV. Key is filled from NasOptions when the options
 * are first built, so these methods depend on that having happened. Decryption first tests whether
 * the data decrypts at all, and returns the data unchanged when it does not.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lib.NasShare
{
    public static class StreamExtensions
    {
        // Set from NasOptions.Key when the options are built (AddNasShare).
        public static byte[] Key;

        public const string Password = "CHANGEME";

        public static RijndaelManaged RmCrypto = new RijndaelManaged();


        public static Stream EncryptStream(this Stream stream)
        {
            // The returned stream writes ciphertext into stream. The output is complete only after
            // the returned stream is disposed or its final block is flushed.
            return new CryptoStream(stream, RmCrypto.CreateEncryptor(Key, Key), CryptoStreamMode.Write);
        }

        public static Stream DecryptStream(this Stream stream)
        {
            try
            {
                // This full read is only a test: a CryptographicException, such as bad padding, is
                // taken to mean the data is not encrypted. The stream must be seekable, because it
                // is rewound afterwards.
                var checkCryptoStream = new CryptoStream(stream, RmCrypto.CreateDecryptor(Key, Key), CryptoStreamMode.Read);
                while (checkCryptoStream.ReadByte() != -1)
                {
                }
            }
            catch (CryptographicException)
            {
                stream.Seek(0, SeekOrigin.Begin);
                return stream;
            }


            // Decrypted bytes go to a new file in the system temp folder, and disposing the
            // returned stream deletes that file.
            var tmpStream = new SafeTmpFileStream(FileMode.Open, FileAccess.ReadWrite);

            stream.Seek(0, SeekOrigin.Begin);
            // A second pass from the start copies the plaintext out, so the data is decrypted
            // twice in total.
            var cryptoStream = new CryptoStream(stream, RmCrypto.CreateDecryptor(Key, Key), CryptoStreamMode.Read);
            cryptoStream.CopyTo(tmpStream);

            tmpStream.Seek(0, SeekOrigin.Begin);

            return tmpStream;
        }

        public static void EncryptFile(this FileInfo file)
        {
            var fileFullName = file.FullName;
            // FileMode.Create overwrites any existing file that already has the .tmp suffix.
            var tmp = fileFullName + ".tmp";
            using (var fsIn = file.OpenRead())
            {
                using (var fsOut = System.IO.File.Open(tmp, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Ending this using block writes the final padded block. That has to happen
                    // before the original is deleted and the temp file is moved over it.
                    using (var crypto = new CryptoStream(fsOut, RmCrypto.CreateEncryptor(Key, Key),
                        CryptoStreamMode.Write))
                    {
                        int data;
                        while ((data = fsIn.ReadByte()) != -1)
                        {
                            crypto.WriteByte((byte) data);
                        }
                    }
                }
            }

            file.Delete();
            System.IO.File.Move(tmp, fileFullName);
        }

        public static void DecryptFile(this FileInfo file)
        {
            var fileFullName = file.FullName;
            var tmp = fileFullName + ".tmp";
            using (var fsIn = file.OpenRead())
            {
                using (var fsOut = new FileStream(tmp, FileMode.Create))
                {
                    try
                    {
                        var crypto = new CryptoStream(fsIn, RmCrypto.CreateDecryptor(Key, Key), CryptoStreamMode.Read);
                        int data;
                        while ((data = crypto.ReadByte()) != -1)
                        {
                            fsOut.WriteByte((byte) data);
                        }
                    }
                    catch (CryptographicException)
                    {
                        // On failure the partial output is dropped and the original file is left
                        // untouched, so files that are not encrypted pass through unchanged.
                        fsOut.Dispose();
                        System.IO.File.Delete(tmp);
                        return;
                    }
                }
            }

            file.Delete();
            System.IO.File.Move(tmp, fileFullName);
        }
    }
}
