using System;
using System.Linq;
using System.Threading;
using RalveTra.DDD;
using RalveTra.Entity;
using RalveTra.Entity.Event;
using RalveTra.UseCase;
using RalveTra.View.Event;

namespace RalveTra.Adapter.ViewModel
{
    /// <summary>
    /// The home page: the server's status from the domain events of ServerUseCase, its switch,
    /// and what the running server tells.
    /// </summary>
    class UcMainViewModel : ViewModelBase
    {
        private readonly ServerUseCase _serverUseCase;
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly DomainEventBus _domainEventBus;
        /// <summary>
        /// Captured while this model is built on the window's thread. Server handlers use it to
        /// reach the window.
        /// </summary>
        private readonly SynchronizationContext _windowContext = SynchronizationContext.Current;

        ServerStatus? _serverStatusChanged;
        /// <summary>
        /// The status after its last change.
        /// </summary>
        public ServerStatus? ServerStatusChanged
        {
            get => _serverStatusChanged;
            private set => SetProperty(ref _serverStatusChanged, value);
        }

        /// <summary>
        /// No status change yet counts as Offline.
        /// </summary>
        public ServerStatus ServerStatus => ServerStatusChanged ?? ServerStatus.Offline;

        public DateTime? LimitDate { get; }

        ServerModeType _serverMode;
        public ServerModeType ServerMode
        {
            get => _serverMode;
            private set => SetProperty(ref _serverMode, value);
        }

        ConnectionModeType _connectionMode;
        public ConnectionModeType ConnectionMode
        {
            get => _connectionMode;
            private set => SetProperty(ref _connectionMode, value);
        }

        bool _isDataReceiving;
        public bool IsDataReceiving
        {
            get => _isDataReceiving;
            private set => SetProperty(ref _isDataReceiving, value);
        }

        public string ProductTitle { get; }

        public string ProductCompanyName { get; }

        /// <summary>
        /// Read from the store on each access, not cached.
        /// </summary>
        public bool AutoStartService => _systemConfigRepository.get().AutoStartService;

        internal UcMainViewModel() : this(SettingsManager.Resolve(), new ServerUseCaseImpl(), new SystemConfigRepositoryImpl(), DomainEventBusFactory.Create()) { }

        internal UcMainViewModel(Settings settings, ServerUseCase serverUseCase, SystemConfigRepository systemConfigRepository, DomainEventBus domainEventBus)
        {
            _serverUseCase = serverUseCase;
            _systemConfigRepository = systemConfigRepository;
            _domainEventBus = domainEventBus;
            ProductTitle = settings.Product.Title;
            ProductCompanyName = settings.Product.CompanyName;
            // Fixed when the model is built.
            LimitDate = ServerUseCaseImpl.LimitDate(settings);
            var config = systemConfigRepository.get();
            ServerMode = config.ServerMode;
            ConnectionMode = config.ConnectionMode;

            // A restart goes from Online to Online and is told too, so the page shows what the server now serves.
            domainEventBus.Subscribe<ServerStarted>(e => { _serverStatusChanged = ServerStatus.Online; OnPropertyChanged(nameof(ServerStatusChanged)); });
            domainEventBus.Subscribe<ServerStopped>(e => ServerStatusChanged = ServerStatus.Offline);
            domainEventBus.Subscribe<ServerStartFailed>(e => ServerStatusChanged = ServerStatus.Error);
            domainEventBus.Subscribe<ServerStopFailed>(e => ServerStatusChanged = ServerStatus.Error);
            domainEventBus.Subscribe<SslCertProcessingFailed>(e => ServerStatusChanged = ServerStatus.CertError);
            domainEventBus.Subscribe<LimitDateExpired>(e => ServerStatusChanged = ServerStatus.Expired);
            domainEventBus.Subscribe<ServerDataStartReceived>(e => IsDataReceiving = true);
            domainEventBus.Subscribe<ServerDataEndReceived>(e => IsDataReceiving = false);
            // A running server takes the settings it serves with again.
            domainEventBus.Subscribe<ConnectionModeChanged>(e => { ConnectionMode = e.ConnectionMode; RestartIfRunning(); });
            domainEventBus.Subscribe<ServerModeChanged>(e => { ServerMode = e.ServerMode; RestartIfRunning(); });
            domainEventBus.Subscribe<URLWhitelistChanged>(e => RestartIfRunning());
        }

        private void RestartIfRunning()
        {
            // Only Online and CertError restart. Offline, Error and Expired stay as they are, so a
            // settings change never starts a stopped server.
            if (ServerStatus == ServerStatus.Online || ServerStatus == ServerStatus.CertError)
                StartServer();
        }

        internal void StartServer()
        {
            _serverUseCase.Start(new ServerEventHandlers
            {
                DataStartReceived = message => _domainEventBus.Post(new ServerDataStartReceived()),
                DataEndReceived = message => _domainEventBus.Post(new ServerDataEndReceived()),
                EventMessageReceived = message => _domainEventBus.PostAll(new SystemLog(message)),
                URLWhitelistChanged = SaveURLWhitelist,
                AutoUpdateChecked = metaInfo => ViewEventBusFactory.Create().Post(new VersionUpdateTriggered(metaInfo), _windowContext)
            });
        }

        internal void StopServer() => _serverUseCase.Stop();

        /// <summary>
        /// The server's own white-list change (AlwaysAllowed at its prompt) is stored; the running
        /// server has it already.
        /// </summary>
        private void SaveURLWhitelist(string whitelist)
        {
            var config = _systemConfigRepository.get();
            // Empty entries are kept here but dropped when the list is read back.
            config.ChangeURLWhitelist(whitelist.Split(',').ToList());
            // Saved without posting, so no URLWhitelistChanged fires and no restart follows. The
            // white-list page shows the new list only after its Reload.
            _systemConfigRepository.Save(config);
        }

        public override void Save()
        {
            throw new NotSupportedException();
        }
    }
}
