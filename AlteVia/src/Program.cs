/*
 * Sets up a logger and then either runs the API service from the console or hands control to
 * ServiceLaunch. In an interactive session it builds a JalterioApiService with an IP-filtered
 * BridgeMaster configuration and a fixed permission list. It starts that service, waits for a line
 * of input, then stops it. Otherwise ServiceLaunch.Launch receives the same two numbers and a
 * five-element string array. The two static handlers only echo their message to the console.
 */
namespace AlteVia
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Security.Authentication;

    using DorriTo;

    using SuperSocket.ClientEngine;

    using WebSocket4Net;

    using SuperSocket.WebSocket;
    using FenroBex;
    using AlteVia.Service;
    using AlteVia.Server;

    /// <summary>
    /// The program.
    /// </summary>
    internal class Program
    {
        #region Methods

        /// <summary>
        /// The main.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        [STAThread]
        private static void Main(string[] args)
        {
            // The log path is built by plain concatenation under the roaming application-data
            // folder, so it depends on the account the program runs as, in either branch.
            Logger.InitLogger(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Jrsys" + @"\RalveTra FENROBEX Admin" + @"\" + "Log" + @"\" + "Service", "JalterioLog"
            );
            // UserInteractive is false when the process runs as a Windows service, so that case
            // takes the ServiceLaunch branch.
            if (Environment.UserInteractive)
            {
                // The object initializer runs after the WsServerStartInfo constructor. It
                // therefore replaces its defaults: IpFilter false, an empty PermissionList and
                // ExecuteMode None. The numbers 1104 and 2012 also go to ServiceLaunch.Launch
                // below.
                JalterioApiService jalterioApiService = new JalterioApiService(
                    1104, 2012, new WsServerStartInfo()
                    {
                        IpFilter = true,
                        ExecuteMode = WsServerStartInfo.ServerMode.BridgeMaster,
                        PermissionList = new List<string>()
                        {
                            "CheckNewVersion",
                            "RsaSignedDataUseCn",
                            "RsaSignedDataUserSelect",
                            "RsaSignedDataP11",
                            "RsaSignedDataP11NetForm",
                            "SelectSmartCardP11"
                        }
                    });
                // Start is given null here.
                jalterioApiService.Start(null);

                Console.WriteLine("服務已啟動，請按下 Enter 鍵關閉服務...");
                // The service runs until Enter is pressed, and Stop is reached only after that.
                Console.ReadLine();
                jalterioApiService.Stop();
                Console.WriteLine("服務已關閉");
                // Keeps the console open after the closing message until any key is pressed.
                Console.ReadKey();
            }
            else
            {
                // This branch writes nothing to the console and does not wait for input.
                ServiceLaunch.Launch(
                 1104,
                 2012,
                 new[]
                    {
                        "Jalterio",
                        "RalveTra FENROBEX Admin",
                        "Example Agency",
                        "FENROBEX Admin",
                        "1.0.0.48"
                    }
             );
            }
        }

        #endregion

        private static void WsServer_EventMessageReceived(string message)
        {
            Console.WriteLine(message);
        }

        private static void WsServer_IpWhiteListChanged(string message)
        {
            Console.WriteLine(message);
        }
    }
}
