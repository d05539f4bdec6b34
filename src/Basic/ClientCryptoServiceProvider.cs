using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace Siemens.Automation.TcGateway.Basic
{
    public interface IClientCryptoServiceProvider
    {
        byte[] GetEncryptedSymmetricKey(byte[] publicKey);

        byte[] EncryptSecureString(SecureString secureString);
    }

    /// <summary>
    /// A fresh AES key per instance. The key goes to the adapter RSA-OAEP encrypted with its public
    /// key (SubjectPublicKeyInfo); a secure string goes as the IV followed by its UTF-16 text
    /// encrypted with that key (CBC, PKCS7).
    /// </summary>
    public class ClientCryptoServiceProvider : IClientCryptoServiceProvider, IDisposable
    {
        private readonly Aes m_Aes = Aes.Create();

        public byte[] GetEncryptedSymmetricKey(byte[] publicKey)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(publicKey, out _);
                return rsa.Encrypt(m_Aes.Key, RSAEncryptionPadding.OaepSHA256);
            }
        }

        public byte[] EncryptSecureString(SecureString secureString)
        {
            var plain = new byte[secureString.Length * 2];
            var unmanaged = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                Marshal.Copy(unmanaged, plain, 0, plain.Length);
                m_Aes.GenerateIV();
                var cipher = m_Aes.EncryptCbc(plain, m_Aes.IV);
                var result = new byte[m_Aes.IV.Length + cipher.Length];
                m_Aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, m_Aes.IV.Length);
                return result;
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanaged);
                Array.Clear(plain, 0, plain.Length);
            }
        }

        public void Dispose()
        {
            m_Aes.Dispose();
        }
    }
}
