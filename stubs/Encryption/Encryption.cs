// Stand-in for the instance library's encryption class, which can't be had here:
// AES from the framework, keyed by the SHA-256 hash of the key bytes, with a random IV before the data.
using System;
using System.Security.Cryptography;

namespace SYSPROInstanceLibrary
{
    public class Encryption
    {
        public byte[] EncryptByte(byte[] data, byte[] key)
        {
            using (Aes _aes = CreateAes(key))
            using (ICryptoTransform _encryptor = _aes.CreateEncryptor())
            {
                byte[] _iv = _aes.IV;
                byte[] _cipher = _encryptor.TransformFinalBlock(data, 0, data.Length);
                byte[] _result = new byte[_iv.Length + _cipher.Length];
                Buffer.BlockCopy(_iv, 0, _result, 0, _iv.Length);
                Buffer.BlockCopy(_cipher, 0, _result, _iv.Length, _cipher.Length);
                return _result;
            }
        }

        public byte[] DecryptByte(byte[] data, byte[] key)
        {
            using (Aes _aes = CreateAes(key))
            {
                byte[] _iv = new byte[_aes.BlockSize / 8];
                Buffer.BlockCopy(data, 0, _iv, 0, _iv.Length);
                _aes.IV = _iv;
                using (ICryptoTransform _decryptor = _aes.CreateDecryptor())
                {
                    return _decryptor.TransformFinalBlock(data, _iv.Length, data.Length - _iv.Length);
                }
            }
        }

        private static Aes CreateAes(byte[] key)
        {
            Aes _aes = Aes.Create();
            using (SHA256 _sha = SHA256.Create())
            {
                _aes.Key = _sha.ComputeHash(key);
            }
            return _aes;
        }
    }
}
