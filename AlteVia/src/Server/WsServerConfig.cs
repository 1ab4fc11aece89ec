namespace AlteVia.Server
{
    /// <summary>
    /// A server's name and port; with an SSL certificate it serves wss, else ws.
    /// </summary>
    public class WsServerConfig
    {
        public WsServerConfig(string name, int port) : this(name, port, null)
        {
        }

        public WsServerConfig(string name, int port, WsServerSSLCertConfig sslCertConfig)
        {
            Name = name;
            Port = port;
            SSLCertConfig = sslCertConfig;
        }

        public string Name { get; }

        public int Port { get; }

        public WsServerSSLCertConfig SSLCertConfig { get; }

        /// <summary>
        /// The PKCS#12 file of the server's certificate and its password.
        /// </summary>
        public class WsServerSSLCertConfig
        {
            public string FilePath { get; set; }

            public string Password { get; set; }
        }
    }
}
