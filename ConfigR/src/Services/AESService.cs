using ConfigR.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace ConfigR.Services
{
    /// <summary>
    /// AES-128 in CBC mode without padding, as the appliance security characteristic expects:
    /// 16-byte keys and IVs, and data in whole 16-byte blocks (32 bytes for the handshake).
    /// </summary>
    public class AESService : IAESService
    {
        /// <summary>
        /// Encrypts the first l_len bytes of l_plaintext into l_ciphertext and returns the number
        /// of bytes written, or 0 when the input is not whole blocks.
        /// </summary>
        public int Encrypt(byte[] l_key, byte[] l_iv, int l_len, byte[] l_plaintext, ref byte[] l_ciphertext)
        {
            if (l_len <= 0 || l_len % 16 != 0 || l_plaintext == null || l_plaintext.Length < l_len)
            {
                return 0;
            }

            using (var aes = Aes.Create())
            {
                aes.KeySize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.None;
                aes.Key = l_key;
                aes.IV = l_iv;

                using (var encryptor = aes.CreateEncryptor())
                {
                    l_ciphertext = encryptor.TransformFinalBlock(l_plaintext, 0, l_len);
                }
            }

            return l_ciphertext.Length;
        }

        /// <summary>
        /// The IV write payload: the random challenge followed by the IV (32 bytes).
        /// </summary>
        public byte[] GetBytes(byte[] randomKey, byte[] ivKey)
        {
            return randomKey.Concat(ivKey).ToArray();
        }

        /// <summary>
        /// The authorise payload: key1 followed by key2 (the random challenge and the
        /// authentication key), encrypted with the enc key and the IV.
        /// </summary>
        public byte[] GetEncryptedBytes(byte[] key1 = null, byte[] key2 = null, byte[] enc = null, byte[] iv = null)
        {
            if (key1 == null || key2 == null || enc == null || iv == null)
            {
                throw new ArgumentNullException(nameof(enc), "Keys and IV are required");
            }

            var plaintext = key1.Concat(key2).ToArray();
            byte[] ciphertext = new byte[plaintext.Length];

            Encrypt(enc, iv, plaintext.Length, plaintext, ref ciphertext);

            return ciphertext;
        }
    }
}
