/*
 * Builds, but does not start, the WebSocket servers described by a startup context. One
 * WsServerStartInfo is derived from the product, access and network settings and attached to every
 * server created. The connection mode picks a plain WS server, a secure WSS server, or both; the
 * secure path first runs the certificate examination on the CA and SSL files kept under the
 * product's config folder and requires the SSL file to exist afterwards. Both servers land in one
 * ServerContext that the caller starts and later disposes.
 */
using AlteVia.Server;
using RalveTra.Config;
using RalveTra.UseCase;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace RalveTra.Adapter.Server
{
    /// <summary>
    /// Normal server behavior
    /// 1. start the server via WS, WSS or Both
    /// 2. supports IP filter
    /// 3. supports certificate security check
    /// </summary>
    class NormalServerCreateStrategy : ServerCreateStrategy
    {
        /// <summary>
        /// Returns a context whose WsServer and WssServer stay null for modes that do not request
        /// them, e.g. ConnectionModeType.WS leaves WssServer null.
        /// </summary>
        public ServerContext Create(ServerStartupContext startupContext)
        {
            // create server start info and set parameter for setup server
            var wsServerStartInfo = CreateServerStartInfo(startupContext);

            // set network stuffs
            int wsPort = startupContext.Network.WsPort;
            int wssPort = startupContext.Network.WssPort;
            // Both ports are read before the mode checks, but each port is used only by its own
            // branch.
            ConnectionModeType connectionMode = startupContext.Network.ConnectionMode;

            ServerContext serverContext = new ServerContext();
            // create a ws server
            if (connectionMode == ConnectionModeType.WS ||
                connectionMode == ConnectionModeType.Both)
            {
                // create ws service
                var wsServerConfig = CreateServerConfig(wsPort);
                var wsServer = CreateServer(wsServerConfig, wsServerStartInfo);
                serverContext.WsServer = wsServer;
            }
            // create a wss server
            if (connectionMode == ConnectionModeType.WSS ||
                connectionMode == ConnectionModeType.Both)
            {
                // Set the certificate file
                string productTitle = startupContext.Product.Title;
                string productVer = startupContext.Product.Version;
                // Certificates live per product and version, e.g.
                // ConfigFolderPath\Title\Version\trusted_endpoint.dat for the SSL file.
                string defaultFolderPath = Path.Combine(GlobalConfig.ConfigFolderPath, productTitle, productVer);

                CACertificate caCertificate = new CACertificate(defaultFolderPath);
                SSLCertificate sslCertificate = new SSLCertificate(defaultFolderPath);
                try
                {
                    // Any failure of the examination is rethrown as
                    // CertificateProcessingException, which ServerManagerImpl.Start lets through
                    // unwrapped.
                    SecurityCertificate.ExamineProcedure(caCertificate, sslCertificate);
                }
                catch (Exception ex)
                {
                    throw new CertificateProcessingException("Failed to process SSL certificate.", ex);
                }

                // Checked after the examination, so the file only has to exist once that step has
                // run.
                if (!File.Exists(sslCertificate.FileDefaultPath))
                {
                    throw new CertificateProcessingException("SSL Certificate file not found.");
                }

                // create wss service
                var wsServerConfig = CreateSecureServerConfig(wssPort, sslCertificate.FileDefaultPath, sslCertificate.Password);
                // The same start info instance is shared with the WS server when the mode is Both.
                var wsServer = CreateServer(wsServerConfig, wsServerStartInfo);
                serverContext.WssServer = wsServer;
            }

            return serverContext;
        }

        private WsServerConfig CreateServerConfig(int port)
        {
            return new WsServerConfig("WsServer", port);
        }

        /// <summary>
        /// Secure config named "WssServer" that points the server at the PKCS#12 file and its
        /// password.
        /// </summary>
        private WsServerConfig CreateSecureServerConfig(int port, string pkcs12FilePath, string password)
        {
            return new WsServerConfig("WssServer", port, new WsServerConfig.WsServerSSLCertConfig
            {
                FilePath = pkcs12FilePath,
                Password = password
            });
        }

        /// <summary>
        /// ExecuteMode is a numeric cast, so ServerModeType values map to
        /// WsServerStartInfo.ServerMode by number (BridgeMaster 1 stays 1); Language is passed as
        /// its number, e.g. ZH_TW becomes 1, and the whitelist is comma-joined, so entries "a" and
        /// "b" become "a,b".
        /// </summary>
        private WsServerStartInfo CreateServerStartInfo(ServerStartupContext context)
        {
            return new WsServerStartInfo
            {
                Language = (int)context.Product.Language,
                IpFilter = context.Access.URLFilterEnabled,
                IpWhiteList = string.Join(",", context.Access.URLWhitelist),
                AutoUpdateXML = context.Product.ToolXmlUrl,
                PermissionList = context.Access.PermissionList,
                Product = new WsServerStartInfo.ProductInfo
                {
                    ProductTitle = context.Product.Title,
                    ProductVersion = context.Product.Version,
                    ProductAuthirizedName = context.Product.AuthorizedName,
                    ProductAuthirizedDescription = context.Product.AuthorizedDescription
                },
                ExecuteMode = (WsServerStartInfo.ServerMode)context.Network.ServerMode
            };
        }

        /// <summary>
        /// Creates the server from its config and attaches the start info; Start is left to
        /// ServerManagerImpl.
        /// </summary>
        private WsServer CreateServer(WsServerConfig wsServerConfig, WsServerStartInfo wsServerStartInfo)
        {
            var wsServer = WsServer.CreateWsServer(wsServerConfig);
            wsServer.StartInfo = wsServerStartInfo;

            return wsServer;
        }

        /// <summary>
        /// Describes the server's SSL certificate file, trusted_endpoint.dat, under the folder
        /// given to the constructor; its path and password feed CreateSecureServerConfig.
        /// </summary>
        private class SSLCertificate : ICertificateAttribute
        {
            public SSLCertificate(string filePath)
            {
                FileDefaultPath = System.IO.Path.Combine(filePath, FileName);
            }

            /// <summary>
            /// The file name
            /// </summary>
            public string FileName { get; } = "trusted_endpoint.dat";

            /// <summary>
            /// The file default path.
            /// </summary>
            public string FileDefaultPath { get; }

            /// <summary>
            /// The file default password.
            /// </summary>
            public string Password { get; } = new string(passChar);
            /// <summary>
            /// The secure password
            /// </summary>
            private static char[] passChar = "SSL_CERT_PASSWORD_PLACEHOLDER".ToCharArray();

            /// <summary>
            /// use for distinguished names
            /// </summary>
            public string SubjectDN { get; } = "CN=RalveTra V2 SSL, O=Jalterio International Corp., C=TW";

            /// <summary>
            /// Get cert object
            /// </summary>
            /// <returns>X509Certificate2</returns>
            public X509Certificate2 GetCertificate()
            {
                // Returns null when the file is absent rather than throwing.
                if (File.Exists(FileDefaultPath))
                {
                    SecureString securePassword = new SecureString();
                    // The password characters are copied one by one into a SecureString, the form
                    // this X509Certificate2 constructor takes.
                    foreach (char c in passChar)
                    {
                        securePassword.AppendChar(c);
                    }

                    return new X509Certificate2(FileDefaultPath, securePassword);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same shape as SSLCertificate but for the root CA file trusted_root.dat; here it is only
        /// passed to the certificate examination.
        /// </summary>
        private class CACertificate : ICertificateAttribute
        {
            public CACertificate(string filePath)
            {
                FileDefaultPath = System.IO.Path.Combine(filePath, FileName);
            }

            /// <summary>
            /// The file name
            /// </summary>
            public string FileName { get; } = "trusted_root.dat";

            /// <summary>
            /// The file default path.
            /// </summary>
            public string FileDefaultPath { get; }

            /// <summary>
            /// The file default password.
            /// </summary>
            public string Password { get; } = new string(passChar);
            /// <summary>
            /// The secure password
            /// </summary>
            private static char[] passChar = "CA_CERT_PASSWORD_PLACEHOLDER".ToCharArray();

            /// <summary>
            /// use for distinguished names
            /// </summary>
            public string SubjectDN { get; } = "CN=RalveTra V2 Root CA, O=Jalterio International Corp., C=TW";

            /// <summary>
            /// Get cert object
            /// </summary>
            /// <returns>X509Certificate2</returns>
            public X509Certificate2 GetCertificate()
            {
                // As in SSLCertificate, a missing file yields null.
                if (File.Exists(FileDefaultPath))
                {
                    SecureString securePassword = new SecureString();
                    foreach (char c in passChar)
                    {
                        securePassword.AppendChar(c);
                    }

                    return new X509Certificate2(FileDefaultPath, securePassword);
                }
                else
                {
                    return null;
                }
            }
        }
    }

}
