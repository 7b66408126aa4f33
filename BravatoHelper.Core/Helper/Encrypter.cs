/*
 * Turns text into AES ciphertext written as Base64, and back, using a key and IV derived once from
 * the constructor's password and a fixed salt. Because both are fixed per password, the same text
 * always gives the same Base64, and only an Encrypter built with the same password can decrypt it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace BravatoHelper.Core.Helper
{
    /// <summary>
    /// Encrypts one line of text into one line of Base64 text, and back.
    /// </summary>
    public class Encrypter
    {
        private readonly byte[] key;

        private readonly byte[] iv;

        public Encrypter(string password)
        {
            using (var derive = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("BravatoHelper.Core")))
            {
                // Successive GetBytes calls continue the same derived stream, so the IV is the 16
                // bytes after the 32-byte key, which makes the cipher AES-256.
                this.key = derive.GetBytes(32);
                this.iv = derive.GetBytes(16);
            }
        }

        public string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(this.key, this.iv))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public string Decrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(this.key, this.iv))
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
