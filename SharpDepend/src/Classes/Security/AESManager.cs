/*
 * Provides AES encryption objects and a truncated SHA-256 hash. Each AESSecurity keeps a key and
 * an IV set by the caller. SetKey and an IV, generated or assigned, must come before Encrypt or
 * Decrypt. Those two build a fresh Aes on every call, with the default CBC mode and PKCS7 padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SharpDepend.Classes.Security
{
    /// <summary>
    /// AES (CBC, PKCS7 padding) and SHA-256 on System.Security.Cryptography.
    /// </summary>
    public class AESManager : IAESSecurityManager
    {
        #region Classes.IAESSecurityManager

        public IAESSecurity CreateAESSecurity()
        {
            return new AESSecurity();
        }

        public byte[] GetHashSha256(string text, int length)
        {
            using (SHA256 sha = SHA256.Create())
            {
                // The text is hashed as UTF-8, and the first length bytes of the 32-byte digest
                // are kept; a length above 32 makes Array.Copy throw.
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                byte[] result = new byte[length];
                Array.Copy(hash, result, length);
                return result;
            }
        }

        #endregion

        /// <summary>
        /// The initialization vector is passed on as Base64 text. Encrypt and Decrypt may be
        /// called from several threads.
        /// </summary>
        internal class AESSecurity : IAESSecurity
        {
            private byte[] mKey;
            private byte[] mIV;

            #region Classes.IAESSecurity

            public void SetKey(byte[] key, int keySize)
            {
                // Copies the first keySize bytes, so later changes to the caller's array do not
                // reach the key; AES takes 16, 24 or 32 bytes.
                mKey = new byte[keySize];
                Array.Copy(key, mKey, keySize);
            }

            public void GenerateInitializeVector(int size)
            {
                mIV = new byte[size];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(mIV);
                }
            }

            public string InitializeVector
            {
                get { return mIV == null ? null : Convert.ToBase64String(mIV); }
                // Assigning Base64 text sets the IV bytes; null makes FromBase64String throw.
                set { mIV = Convert.FromBase64String(value); }
            }

            public byte[] Encrypt(byte[] data)
            {
                // A new Aes per call means concurrent calls share only mKey and mIV, which these
                // methods only read.
                using (Aes aes = Aes.Create())
                using (ICryptoTransform transform = aes.CreateEncryptor(mKey, mIV))
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }

            public byte[] Decrypt(byte[] data)
            {
                using (Aes aes = Aes.Create())
                using (ICryptoTransform transform = aes.CreateDecryptor(mKey, mIV))
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }

            #endregion
        }
    }
}
