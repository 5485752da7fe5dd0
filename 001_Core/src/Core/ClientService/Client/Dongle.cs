/*
 * Wraps the native ViKey library to find a key, log in with a password, encrypt a token with the
 * key's 3DES function, and read the key's hardware id. EncryptionData runs find, login and encrypt
 * in that order, always on key index 0. It turns each failure into one of the three exception
 * types at the end of the file. Every native call reports success as zero.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Core.ClientService.Client
{
    public class Dongle
    {
        [DllImport("ViKey")]
        private static extern uint VikeyFind(ref uint pdwCount);

        [DllImport("ViKey")]
        private static extern uint VikeyUserLogin(ushort index, byte[] pUserPassword);

        [DllImport("ViKey")]
        private static extern uint Vikey3DesEncrypt(
            ushort index,
            ushort length,
            byte[] source,
            byte[] result
        );

        [DllImport("ViKey")]
        public static extern uint VikeyGetHID(ushort index, ref uint pdwHid);

        public static byte[] EncryptionData(string userPassword, string token)
        {
            if (VikeyFind() == 0)
            {
                throw new DongleIsNotFoundException();
            }

            if (!VikeyUserLogin(0, userPassword))
            {
                throw new DonglePasswordIsWrongException();
            }

            var tokenBytes = Encoding.UTF8.GetBytes(token);
            // The output buffer has the same length as the UTF-8 bytes of the token.
            // Convert.ToUInt16 throws OverflowException if the token is longer than 65535 bytes.
            var result = new byte[tokenBytes.Length];

            if (Vikey3DesEncrypt(0, Convert.ToUInt16(tokenBytes.Length), tokenBytes, result)
                != 0)
            {
                throw new DongleEncryptException();
            }

            return result;
        }

        public static string GetId()
        {
            uint uiHid = 0;
            if (VikeyGetHID(0, ref uiHid) != 0)
            {
                throw new DongleIsNotFoundException();
            }

            return uiHid.ToString();
        }

        /// <summary>
        /// Returns the number of keys found, or 0 when the native search fails, so EncryptionData
        /// treats a failed search the same as finding no key.
        /// </summary>
        private static int VikeyFind()
        {
            uint pdwCount = 0;

            if (VikeyFind(ref pdwCount) != 0)
            {
                return 0;
            }

            return (int)pdwCount;
        }

        public static bool VikeyUserLogin(int index, string pwd)
        {
            var pUserPassword = Encoding.UTF8.GetBytes(pwd);
            // Convert.ToUInt16 throws OverflowException for a negative index or one above 65535.
            return VikeyUserLogin(Convert.ToUInt16(index), pUserPassword) == 0;
        }
    }

    public class DongleIsNotFoundException : Exception
    {
    }

    public class DonglePasswordIsWrongException : Exception
    {
    }

    public class DongleEncryptException : Exception
    {
    }
}
