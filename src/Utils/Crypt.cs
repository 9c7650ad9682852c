/*
 * Encrypts strings with AES under a key and IV fixed in the class, and turns the cipher bytes into
 * text: EncryptKey and DecryptKey use two uppercase hex digits per byte, while EncryptPassword and
 * DecryptPassword use Base64. Both decrypt paths turn the text back into bytes and hand them to
 * Decrypt, which checks the length and runs Transform. Transform creates and disposes a new Aes
 * object on each call.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Quest.MaintenancePlan.PL.Utils
{
    /// <summary>
    /// Reversible cipher for passwords kept in plan XML, job steps and the registry. Key values
    /// are written as hex (safe inside script switches), password values as Base64. Empty stays
    /// empty, and text that does not decrypt gives null.
    /// </summary>
    internal static class Crypt
    {
        private static readonly byte[] cipherKey =
            { 0x6D, 0x50, 0x59, 0x23, 0xBB, 0x45, 0xBF, 0x3E, 0xDB, 0x13, 0xBC, 0x67, 0x0D, 0xF9, 0x2C, 0xE5 };
        private static readonly byte[] cipherIV =
            { 0x3C, 0xA9, 0x12, 0x6E, 0xF0, 0x45, 0x8B, 0xD7, 0x21, 0x9C, 0x5A, 0xE3, 0x06, 0x7F, 0xB4, 0x38 };

        public static string EncryptKey(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            var data = Transform(Encoding.UTF8.GetBytes(value), true);
            var sb = new StringBuilder(data.Length * 2);
            foreach (var b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public static string DecryptKey(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            // An odd number of hex digits cannot form whole bytes, so the text is refused before
            // any decryption.
            if (value.Length % 2 != 0)
                return null;
            var data = new byte[value.Length / 2];
            for (var i = 0; i < data.Length; i++)
            {
                // A pair that is not hex gives null.
                if (!Byte.TryParse(value.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out data[i]))
                    return null;
            }
            return Decrypt(data);
        }

        public static string EncryptPassword(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(value), true));
        }

        public static string DecryptPassword(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;
            // Text that is not valid Base64 throws FormatException, which becomes null here.
            try
            {
                return Decrypt(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string Decrypt(byte[] data)
        {
            // Cipher text is always whole 16-byte blocks.
            if (data.Length == 0 || data.Length % 16 != 0)
                return null;
            try
            {
                // Wrong key material or damaged bytes break the padding check and throw
                // CryptographicException, which is caught below. Encoding.UTF8 replaces invalid
                // bytes rather than throwing, so it cannot raise an exception here.
                return Encoding.UTF8.GetString(Transform(data, false));
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            // Aes.Create defaults to CBC with PKCS7 padding, so the output is the input rounded up
            // to the next multiple of 16 bytes, with a full extra block when the input is already
            // a multiple. For example, "abc" (3 bytes) gives 16 bytes, which is 32 hex digits or
            // 24 Base64 characters, and 16 input bytes give 32.
            using (var aes = Aes.Create())
            using (var transform = encrypt ? aes.CreateEncryptor(cipherKey, cipherIV) : aes.CreateDecryptor(cipherKey, cipherIV))
                return transform.TransformFinalBlock(data, 0, data.Length);
        }
    }
}
