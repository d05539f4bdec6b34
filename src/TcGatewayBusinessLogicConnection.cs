/*
 * Wraps an IGatewayAdapter and forwards connection calls to it, casting it to the adapter-side
 * interfaces each call needs. Connect first runs a key exchange. It reads the adapter's public key
 * and has a client crypto provider produce an encrypted symmetric key, which it passes to the
 * adapter as its decryption key. It then encrypts the password with that same provider and hands
 * the resulting bytes to the adapter's Connect. The provider is disposed and cleared after each
 * key exchange.
 */
using Siemens.Automation.TcGateway.Basic;
using System.Collections.Generic;
using System.Security;
using System;

namespace Siemens.Automation.TcGateway.BusinessLogic
{
    internal class TcGatewayBusinessLogicConnection : IBusinessLogicConnectionHandler, IAdapterPreConnectionHandler
    {
        private IClientCryptoServiceProvider m_CryptoServiceProvider;
        private IGatewayAdapter m_TcGatewayAdapter;

        public TcGatewayBusinessLogicConnection(IGatewayAdapter tcGatewayAdapter)
        {
            m_TcGatewayAdapter = tcGatewayAdapter;
        }

        private IClientCryptoServiceProvider CryptoServiceProvider
        {
            get
            {
                // Created on demand; Connect discards it afterwards, so each Connect works with a
                // new instance.
                return m_CryptoServiceProvider ?? (m_CryptoServiceProvider = new ClientCryptoServiceProvider());
            }
        }

        #region IBusinessLogicConnectionHandler Members

        /// <summary>
        /// Connect the connection handler with them connection parameters.
        /// </summary>
        bool IBusinessLogicConnectionHandler.Connect(Dictionary<string, string> connectionParameters, SecureString securePassword)
        {
            byte[] encryptedPassAsByteArray;
            try
            {
                // Each direct cast throws InvalidCastException if the adapter does not implement
                // that interface.
                byte[] publicKey = ((ICryptoService)m_TcGatewayAdapter).GetPublicKey();
                byte[] encryptionKey = CryptoServiceProvider.GetEncryptedSymmetricKey(publicKey);
                ((ICryptoService)m_TcGatewayAdapter).SetDecryptionKey(encryptionKey);
                encryptedPassAsByteArray = CryptoServiceProvider.EncryptSecureString(securePassword);
            }
            finally
            {
                ((IDisposable)m_CryptoServiceProvider)?.Dispose();
                // Clearing the field makes the next access build a new provider instead of
                // returning a disposed one. This runs even if a key step throws, and the exception
                // then skips the adapter's Connect.
                m_CryptoServiceProvider = null;
            }
            return ((IAdapterConnectionHandler)m_TcGatewayAdapter).Connect(connectionParameters, encryptedPassAsByteArray);
        }

        bool IBusinessLogicConnectionHandler.IsConnected
        {
            get { return ((IAdapterConnectionHandler)m_TcGatewayAdapter).IsConnected; }
        }

        bool IBusinessLogicConnectionHandler.Disconnect()
        {
            return ((IAdapterConnectionHandler)m_TcGatewayAdapter).Disconnect();
        }

        public Dictionary<string, string> ConnectionCredentials
        {
            get { return ((IAdapterConnectionHandler)m_TcGatewayAdapter).ConnectionCredentials; }
        }

        public bool IsTcServerUTF8Enabled()
        {
            return ((IAdapterConnectionHandler)m_TcGatewayAdapter).IsTcServerUTF8Enabled();
        }

        #endregion

        public void PreConnectionCheck()
        {
            var preConnectionHandler = m_TcGatewayAdapter as IAdapterPreConnectionHandler;
            // Adapters without the pre-connection interface are skipped without error.
            preConnectionHandler?.PreConnectionCheck();
        }
    }
}
