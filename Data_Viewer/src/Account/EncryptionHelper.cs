/*
 * Encrypts and decrypts strings with AES, using a key and IV both derived by PBKDF2 from a
 * passphrase and one fixed salt. Because of this, the same passphrase always yields the same key
 * and IV, and Decrypt reverses Encrypt only when given that same passphrase. Text is converted
 * using UTF-16 (Encoding.Unicode) in both directions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Data_Viewer.Account
{
    public static class EncryptionHelper
    {
        /// <summary>
        /// Both methods share this salt; changing it makes every existing ciphertext undecryptable.
        /// </summary>
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Encrypt the text with AES using a key derived from the given passphrase.
        /// </summary>
        /// <returns>The encrypted text as a Base64 string.</returns>
        public static string Encrypt(string clearText, string encryptionKey)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);

            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(encryptionKey, Salt);
                // The first 32 derived bytes give an AES-256 key, and the next 16 become the IV,
                // so these two calls must stay in this order in both methods.
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(clearBytes, 0, clearBytes.Length);
                        // Closing flushes the final padded block before memoryStream is read. With
                        // the default PKCS7 padding, 10 characters become 20 bytes, then 32, which
                        // is 44 Base64 characters.
                        cryptoStream.Close();
                    }

                    clearText = Convert.ToBase64String(memoryStream.ToArray());
                }
            }

            return clearText;
        }

        /// <summary>
        /// Decrypt a Base64 string produced by Encrypt with the same passphrase.
        /// </summary>
        /// <returns>The decrypted text.</returns>
        public static string Decrypt(string cipherText, string encryptionKey)
        {
            // This turns spaces back into '+', which some URL or form decoding replaces. Invalid
            // Base64 throws FormatException, and a wrong passphrase usually throws
            // CryptographicException on padding.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(encryptionKey, Salt);
                aes.Key = keyDerivation.GetBytes(32);
                aes.IV = keyDerivation.GetBytes(16);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                        cryptoStream.Close();
                    }

                    // The bytes are decoded as UTF-16, matching the encoding used in Encrypt.
                    cipherText = Encoding.Unicode.GetString(memoryStream.ToArray());
                }
            }

            return cipherText;
        }
    }
}
