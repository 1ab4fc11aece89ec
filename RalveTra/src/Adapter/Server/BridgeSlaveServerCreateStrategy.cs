/*
 * Starts this process as a bridge slave: it asks a master, over a local WebSocket on the
 * configured WS port, for a pair of distributed ports, then builds ordinary servers on those ports
 * by handing a cloned startup context to NormalServerCreateStrategy. A failed attempt runs the
 * master's batch file and retries. RegisterToMaster turns the master's single reply into a Ports
 * value through a TaskCompletionSource that the message callback completes and the calling thread
 * waits on.
 */
using AlteVia.Client;
using AlteVia.JsonPara;
using RalveTra.Config;
using RalveTra.UseCase;
using RalveTra.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace RalveTra.Adapter.Server
{
    class BridgeSlaveServerCreateStrategy : ServerCreateStrategy
    {
        private ServerCreateStrategy _normalStartupStrategy = null;

        public ServerContext Create(ServerStartupContext startContext)
        {
            ServerContext serverContext = new ServerContext();

            // Counts failures: attempts 1 to 3 that fail restart the master and loop again, and
            // the fourth failure breaks out, so at most four attempts run and the returned context
            // then holds no servers.
            int retryCount = 0;
            while (true)
            {
                try
                {
                    // The master is reached on this process's own configured WS port, and its
                    // reply supplies the ports this instance serves on.
                    var ports = RegisterToMaster(startContext.Network.WsPort, TimeSpan.FromSeconds(5));
                    var newArgs = startContext.CloneWithNewPorts(ports.DistributeWsPort, ports.DistributeWssPort);

                    _normalStartupStrategy = new NormalServerCreateStrategy();
                    serverContext = _normalStartupStrategy.Create(newArgs);
                }
                catch
                {
                    // The bare catch covers every failure, including certificate errors from the
                    // normal strategy; an exception thrown by RestartMaster itself leaves the loop
                    // and Create.
                    RestartMaster();

                    retryCount++;
                    if (retryCount > 3) { break; }
                    continue;
                }

                break;
            }

            return serverContext;
        }

        private void RestartMaster()
        {
            string batchFilePath = GlobalConfig.MasterBatchPath;
            if (!File.Exists(batchFilePath))
            {
                throw new FileNotFoundException("Master batch file not found.");
            }

            var output = string.Empty;
            int exitCode = DorriTo.SystemUtil.RunExternalProgram(batchFilePath, "", true, out output);
            if (exitCode != 0)
            {
                throw new InvalidOperationException("Failed to restart master service." +
                    Environment.NewLine + output);
            }
        }

        /// <summary>
        /// Blocks up to the timeout for the master's reply; a fault set by the callback surfaces
        /// from Wait as an AggregateException, and no reply at all throws TimeoutException.
        /// </summary>
        private Ports RegisterToMaster(int wsPort, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<Ports>();
            var client = new AlteVia.Client.WsClient($"ws://127.0.0.1:{wsPort}");
            client.MessageReceived += (object sender, string message, object session) =>
            {
                try
                {
                    var response = (ApiPara)client.JsonDeserialize(message, typeof(ApiPara));
                    // A reply such as "8001,8002" yields WS port 8001 and WSS port 8002; any other
                    // number of comma-separated values fails the task.
                    string[] values = response.Message.Split(',');
                    if (values.Length != 2)
                    {
                        tcs.TrySetException(new InvalidDataException("Invalid ports received from master."));
                        return;
                    }

                    int distributeWsPort = Convert.ToInt32(values[0]);
                    int distributeWssPort = Convert.ToInt32(values[1]);
                    // complete the task and get the distribute port number
                    tcs.TrySetResult(new Ports(distributeWsPort, distributeWssPort));
                }
                catch (Exception e)
                {
                    // if error, mark the task failed
                    tcs.TrySetException(e);
                }
                finally
                {
                    client?.Dispose();
                }
            };

            // send a message to register with the master
            client.Send(client.JsonSerialize(new ApiPara
            {
                MethodSelect = "RegisterOwner",
                WsSessionPara = new WsSessionPara()
                {
                    UserKey = $"{Environment.UserDomainName}/{Environment.UserName}#{Process.GetCurrentProcess().SessionId}"
                }
            }));

            // wait for message received
            if (!tcs.Task.Wait(timeout)) throw new TimeoutException("Timeout while waiting for port assignment from master.");

            // return port numbers
            return tcs.Task.Result;
        }

        private class Ports
        {
            public Ports(int distributeWsPort, int distributeWssPort)
            {
                DistributeWsPort = distributeWsPort;
                DistributeWssPort = distributeWssPort;
            }
            public int DistributeWsPort { get; }
            public int DistributeWssPort { get; }
        }
    }
}
