using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Bravatec.Xamarin.Droid
{
    /// <summary>
    /// Encrypts text with a password: AES with a key derived from the password (PBKDF2, random salt), the salt and
    /// IV stored in front of the cipher text, all in base 64. Only the same password decrypts it.
    /// </summary>
    public static class SecurePassword
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string text, string password)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (var aes = Create(password, salt))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(text ?? "");
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// The text encrypted with the same password; another password throws a CryptographicException.
        /// </summary>
        public static string Decrypt(string text, string password)
        {
            var data = Convert.FromBase64String(text);
            var salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (var aes = Create(password, salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                int start = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, start, data.Length - start));
                }
            }
        }

        private static Aes Create(string password, byte[] salt)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(password ?? "", salt, Iterations, HashAlgorithmName.SHA256))
            {
                aes.Key = derive.GetBytes(32);
            }
            return aes;
        }
    }
}
