/*
 * Encrypts a UTF-8 string with AES-256 in CBC mode with PKCS7 padding and returns the raw
 * ciphertext bytes. Both the key and the IV are derived from the passphrase alone.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MyDaltenia
{
    public static class Encryption
    {
        public static byte[] Encrypt(string plainText, string passPhrase)
        {
            byte[] key;
            // MD5 always yields exactly 16 bytes, which is the AES block size, so the whole hash
            // fills the IV.
            byte[] iv = new byte[16];
            using (var sha = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, which matches the 256-bit key size set below.
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(passPhrase));
            }
            using (var md5 = MD5.Create())
            {
                Array.Copy(md5.ComputeHash(Encoding.UTF8.GetBytes(passPhrase)), iv, 16);
            }

            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(data, 0, data.Length);
                        // Flushing writes the last padded block. Disposing the crypto stream also
                        // closes ms, but MemoryStream.ToArray still works on a closed stream.
                        cs.FlushFinalBlock();
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
