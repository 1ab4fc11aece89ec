using System.Collections.Generic;
using System.ServiceProcess;
using AlteVia.Server;

namespace AlteVia.Service
{
    /// <summary>
    /// Starts the API as a bridge master with the IP filter on.
    /// </summary>
    public static class ServiceLaunch
    {
        /// <summary>
        /// Runs the API service for the service control manager. Product: company, title,
        /// authorised name, authorised description, version.
        /// </summary>
        public static void Launch(int wsPort, int wssPort, string[] product)
        {
            // Product must hold at least five entries, or IndexOutOfRangeException is thrown
            // before the service starts.
            var startInfo = new WsServerStartInfo
            {
                IpFilter = true,
                ExecuteMode = WsServerStartInfo.ServerMode.BridgeMaster,
                // The console start's list.
                PermissionList = new List<string> { "CheckNewVersion", "RsaSignedDataUseCn", "RsaSignedDataUserSelect", "RsaSignedDataP11", "RsaSignedDataP11NetForm", "SelectSmartCardP11" },
                Product = new WsServerStartInfo.ProductInfo
                {
                    ProductCompanyName = product[0],
                    ProductTitle = product[1],
                    ProductAuthirizedName = product[2],
                    ProductAuthirizedDescription = product[3],
                    ProductVersion = product[4]
                }
            };
            // ServiceBase.Run blocks until the service stops. It only works in a process started
            // by the service control manager.
            ServiceBase.Run(new JalterioApiService(wsPort, wssPort, startInfo));
        }
    }
}
