using System;
using System.Collections.Generic;

namespace RalveTra.UseCase
{
    /// <summary>
    /// What a server start needs: its network, the product it serves and who may use it.
    /// </summary>
    public class ServerStartupContext
    {
        /// <summary>
        /// Nothing is null-checked. A null Network makes CloneWithNewPorts throw.
        /// </summary>
        public ServerStartupContext(NetworkInfo network, ProductContext product, AccessInfo access)
        {
            Network = network;
            Product = product;
            Access = access;
        }

        public NetworkInfo Network { get; }
        public ProductContext Product { get; }
        public AccessInfo Access { get; }

        /// <summary>
        /// Only the ports change. The new context shares this one's Product and Access objects,
        /// lists included, rather than copying them.
        /// </summary>
        public ServerStartupContext CloneWithNewPorts(int wsPort, int wssPort) =>
            new ServerStartupContext(new NetworkInfo(wsPort, wssPort, Network.ConnectionMode, Network.ServerMode), Product, Access);

        public class NetworkInfo
        {
            /// <summary>
            /// The ports are kept as given, with no range check.
            /// </summary>
            public NetworkInfo(int wsPort, int wssPort, ConnectionModeType connectionMode, ServerModeType serverMode)
            {
                WsPort = wsPort;
                WssPort = wssPort;
                ConnectionMode = connectionMode;
                ServerMode = serverMode;
            }

            public int WsPort { get; }
            public int WssPort { get; }
            public ConnectionModeType ConnectionMode { get; }
            public ServerModeType ServerMode { get; }
        }

        public class ProductContext
        {
            public ProductContext(string title, string version, string toolXmlUrl, string authorizedName, string authorizedDescription, LanguageType language)
            {
                Title = title;
                Version = version;
                ToolXmlUrl = toolXmlUrl;
                AuthorizedName = authorizedName;
                AuthorizedDescription = authorizedDescription;
                Language = language;
            }

            public string Title { get; }
            public string Version { get; }
            public string ToolXmlUrl { get; }
            public string AuthorizedName { get; }
            public string AuthorizedDescription { get; }
            public LanguageType Language { get; }
        }

        public class AccessInfo
        {
            public AccessInfo(bool urlFilterEnabled, List<string> urlWhitelist, List<string> permissionList)
            {
                URLFilterEnabled = urlFilterEnabled;
                // Both lists are kept by reference. A later change to the caller's list shows here
                // too.
                URLWhitelist = urlWhitelist;
                PermissionList = permissionList;
            }

            public bool URLFilterEnabled { get; }
            public List<string> URLWhitelist { get; }
            public List<string> PermissionList { get; }
        }
    }

    /// <summary>
    /// What the server tells while it runs; each takes the server's one text.
    /// </summary>
    public class ServerEventHandlers
    {
        /// <summary>
        /// Each handler is a settable property and may be left null.
        /// </summary>
        public Action<string> DataStartReceived { get; set; }
        public Action<string> DataEndReceived { get; set; }
        public Action<string> EventMessageReceived { get; set; }
        public Action<string> URLWhitelistChanged { get; set; }
        public Action<string> AutoUpdateChecked { get; set; }
    }
}
