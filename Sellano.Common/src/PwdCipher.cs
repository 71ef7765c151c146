using System;
using System.Security.Cryptography;
using System.Text;

namespace Sellano.Common
{
    /// <summary>
    /// A symmetric string cipher made by CipherFactory; Decrypt(Encrypt(x)) gives x back.
    /// </summary>
    public abstract class PwdCipher
    {
        public abstract string Encrypt(string plainText);

        public abstract string Decrypt(string cipherText);
    }

    /// <summary>
    /// Makes the ciphers by their names.
    /// </summary>
    public static class CipherFactory
    {
        public static PwdCipher Create(string cipherName, string key)
        {
            if ("SimpleCipher".Equals(cipherName))
            {
                return new SimpleCipher(key);
            }
            throw new ArgumentException("Unknown cipher: " + cipherName, "cipherName");
        }
    }

    /// <summary>
    /// "SimpleCipher": the UTF-8 bytes of the text XORed with a key stream made from the SHA-256
    /// hash of the key (the user name), written as Base64.
    /// </summary>
    internal class SimpleCipher : PwdCipher
    {
        private readonly byte[] _keyStream;

        public SimpleCipher(string key)
        {
            using (var sha = SHA256.Create())
            {
                _keyStream = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
        }

        public override string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                return null;
            }
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(plainText)));
        }

        public override string Decrypt(string cipherText)
        {
            if (cipherText == null)
            {
                return null;
            }
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(cipherText)));
        }

        private byte[] Xor(byte[] data)
        {
            var result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ _keyStream[i % _keyStream.Length]);
            }
            return result;
        }
    }
}
