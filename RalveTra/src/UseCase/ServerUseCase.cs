using System;
using System.Globalization;
using FenroBex;
using RalveTra.Adapter;
using RalveTra.Adapter.Server;
using RalveTra.DDD;
using RalveTra.Entity;
using RalveTra.Entity.Event;

namespace RalveTra.UseCase
{
    public interface ServerUseCase
    {
        void Start(ServerEventHandlers eventHandlers);
        void Stop();
        bool IsRunning();
    }

    /// <summary>
    /// Starts and stops the API server with the stored settings and tells the outcome as domain
    /// events. Past the licence's LimitDate, or with one that isn't a date, nothing starts; only an
    /// empty LimitDate means no limit.
    /// </summary>
    public class ServerUseCaseImpl : ServerUseCase
    {
        private readonly Settings _settings;
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly ServerManager _serverManager;
        private readonly DomainEventBus _domainEventBus;

        public ServerUseCaseImpl() : this(SettingsManager.Resolve(), new SystemConfigRepositoryImpl(), ServerManagerFactory.Create(), DomainEventBusFactory.Create())
        {
        }

        public ServerUseCaseImpl(Settings settings, SystemConfigRepository systemConfigRepository, ServerManager serverManager, DomainEventBus domainEventBus)
        {
            _settings = settings;
            _systemConfigRepository = systemConfigRepository;
            _serverManager = serverManager;
            _domainEventBus = domainEventBus;
        }

        /// <summary>
        /// The licence's last day, when it has one.
        /// </summary>
        public static DateTime? LimitDate(Settings settings) =>
            DateTime.TryParse(settings.License.LimitDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.Date : (DateTime?)null;

        public bool IsRunning() => _serverManager.IsRunning();

        public void Start(ServerEventHandlers eventHandlers)
        {
            var limitDate = LimitDate(_settings);
            // A LimitDate that doesn't parse counts as expired unless it is null or empty. A
            // parsed date expires only once today is after it, so the limit day itself still
            // starts the server.
            if (limitDate == null ? !string.IsNullOrEmpty(_settings.License.LimitDate) : DateTime.Now.Date > limitDate)
            {
                // Stops a server that may already be running before telling of the expiry.
                _serverManager.Stop();
                _domainEventBus.Post(new LimitDateExpired());
                return;
            }

            // The configuration is read again on each start, so the latest saved modes, language
            // and whitelist apply.
            var context = CreateContext(_systemConfigRepository.get());
            try
            {
                _serverManager.Start(context, eventHandlers);
                // Posted only when Start returned without throwing.
                _domainEventBus.Post(new ServerStarted());
            }
            catch (CertificateProcessingException e)
            {
                // Without its certificates the secure server can't run; the plain one still serves.
                Logger.Printer("Failed to process the SSL certificates.", e, typeof(ServerUseCaseImpl), nameof(Start)).ToError();
                try
                {
                    var network = context.Network;
                    // Same ports and server mode, but plain WS only. SslCertProcessingFailed is
                    // posted only once this start succeeds. If it throws, ServerStartFailed is
                    // posted instead.
                    _serverManager.Start(new ServerStartupContext(new ServerStartupContext.NetworkInfo(network.WsPort, network.WssPort, ConnectionModeType.WS, network.ServerMode), context.Product, context.Access), eventHandlers);
                    _domainEventBus.Post(new SslCertProcessingFailed(e.Message));
                }
                catch (Exception ex)
                {
                    Logger.Printer("Failed to start the server.", ex, typeof(ServerUseCaseImpl), nameof(Start)).ToError();
                    _domainEventBus.Post(new ServerStartFailed(ex.Message));
                }
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to start the server.", e, typeof(ServerUseCaseImpl), nameof(Start)).ToError();
                _domainEventBus.Post(new ServerStartFailed(e.Message));
            }
        }

        public void Stop()
        {
            try
            {
                _serverManager.Stop();
                // Posted only when Stop returned without throwing.
                _domainEventBus.Post(new ServerStopped());
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to stop the server.", e, typeof(ServerUseCaseImpl), nameof(Stop)).ToError();
                _domainEventBus.Post(new ServerStopFailed(e.Message));
            }
        }

        /// <summary>
        /// The ports and product texts come from the settings. The modes, language, tool URL and
        /// URL filter come from the stored configuration. The permissions come from the licence.
        /// </summary>
        private ServerStartupContext CreateContext(SystemConfig config) => new ServerStartupContext(
            new ServerStartupContext.NetworkInfo(_settings.Server.WsPort, _settings.Server.WssPort, config.ConnectionMode, config.ServerMode),
            new ServerStartupContext.ProductContext(_settings.Product.Title, _settings.Product.Version, config.ToolXmlUrl,
                _settings.Product.AuthorizedName, _settings.Product.AuthorizedDescription, config.Language),
            new ServerStartupContext.AccessInfo(config.URLFilterEnabled, config.URLWhitelist, _settings.License.PermissionList));
    }
}
