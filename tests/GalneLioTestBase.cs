using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GalneLio;
using RalveTra.Adapter;
using RalveTra.Adapter.Server;
using RalveTra.Adapter.ViewModel;
using RalveTra.DDD;
using RalveTra.UseCase;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What the GUI's tests share: GalneLio's settings, the stored configuration, a domain event
    /// bus of the test's own, the logger GalneLio starts, the home page and a WebSocket request.
    /// </summary>
    public abstract class GalneLioTestBase
    {
        private protected readonly BelderelSettings _product = new BelderelSettings(false);
        protected readonly SystemConfigRepositoryImpl _repository = new SystemConfigRepositoryImpl();
        protected readonly DomainEventBus _bus = new DomainEventBusFactory.DomainEventBusImpl();

        protected GalneLioTestBase()
        {
            new LoggerConfigurationImpl(_product);
        }

        internal UcMainViewModel HomePage(Settings settings, ServerManagerImpl manager = null) =>
            new UcMainViewModel(settings, new ServerUseCaseImpl(settings, _repository, manager ?? new ServerManagerImpl(), _bus), _repository, _bus);

        /// <summary>
        /// One request to GalneLio's ws port through AlteVia's WsClient; the answer's JSON.
        /// </summary>
        protected static string Request(string json)
        {
            var client = new AlteVia.Client.WsClient("ws://127.0.0.1:17222");
            var answer = new TaskCompletionSource<string>();
            client.MessageReceived += (sender, message, session) => answer.TrySetResult(message);
            client.Send(json);
            Assert.True(answer.Task.Wait(10000), "no answer");
            client.Dispose();
            return answer.Task.Result;
        }

        internal static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
