/*
 * Encrypts and decrypts with AES-128 in ECB mode without padding, so each 16-byte block is handled
 * alone and the input length must be a multiple of 16.
 */
using System.Security.Cryptography;

namespace IPControlDLL
{
    // AES-128 on 16-byte blocks, encrypted or decrypted in place
    public class MyAes128
    {
        public void aes_encrypt(ref byte[] state, byte[] key)
        {
            using (Aes aes = Create(key))
                state = aes.CreateEncryptor().TransformFinalBlock(state, 0, state.Length);
        }

        public void aes_decrypt(ref byte[] state, byte[] key)
        {
            using (Aes aes = Create(key))
                state = aes.CreateDecryptor().TransformFinalBlock(state, 0, state.Length);
        }

        private static Aes Create(byte[] key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            return aes;
        }
    }
}
