using System;
using System.Security.Cryptography;
using System.Text;

namespace DataAccessLibrary
{
    /// <summary>
    /// Encrypts and decrypts the MySQL settings kept in the config file (Database, Username, Password): AES with the
    /// library's fixed key, written as Base64. An empty string stays empty both ways, so a missing setting is "".
    /// </summary>
    public class Security
    {
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("avm600system.DataAccessLibrary.K");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("DataAccessLib.IV");

        public string Encrypt(string plaintext)
        {
            if (string.IsNullOrEmpty(plaintext)) return "";
            byte[] plain = Encoding.UTF8.GetBytes(plaintext);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string Decrypt(string ciphertext)
        {
            if (string.IsNullOrEmpty(ciphertext)) return "";
            byte[] cipher = Convert.FromBase64String(ciphertext);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
