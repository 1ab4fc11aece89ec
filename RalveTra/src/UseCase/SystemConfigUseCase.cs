using RalveTra.Adapter;
using RalveTra.DDD;

namespace RalveTra.UseCase
{
    /// <summary>
    /// Carries nothing. The output is always the whole stored configuration.
    /// </summary>
    public class GetSystemConfigInput
    {
    }

    public class GetSystemConfigOutput
    {
        /// <summary>
        /// Copies each value when built. Later changes to the entity don't show in this output.
        /// </summary>
        internal GetSystemConfigOutput(Entity.SystemConfig config)
        {
            IsDefaultLanguage = config.IsDefaultLanguage;
            Language = config.Language;
            AutoStart = config.AutoStart;
            AutoStartService = config.AutoStartService;
            InSystemTrayWhenClosed = config.InSystemTrayWhenClosed;
            ConnectionMode = config.ConnectionMode;
            AutoUpdate = config.AutoUpdate;
            ServerMode = config.ServerMode;
            ToolXmlUrl = config.ToolXmlUrl;
            AutoUpdateDailyHour = config.AutoUpdateDailyHour;
            AutoUpdateDailyMinute = config.AutoUpdateDailyMinute;
            AutoUpdateEveryHour = config.AutoUpdateEveryHour;
        }

        public bool IsDefaultLanguage { get; }
        public LanguageType Language { get; }
        public AutoStartState AutoStart { get; }
        public bool AutoStartService { get; }
        public bool InSystemTrayWhenClosed { get; }
        public ConnectionModeType ConnectionMode { get; }
        public AutoUpdateState AutoUpdate { get; }
        public ServerModeType ServerMode { get; }
        public string ToolXmlUrl { get; }
        public int AutoUpdateDailyHour { get; }
        public int AutoUpdateDailyMinute { get; }
        public int AutoUpdateEveryHour { get; }
    }

    public interface GetSystemConfigUseCase : UseCase<GetSystemConfigInput, GetSystemConfigOutput>
    {
    }

    public class GetSystemConfigUseCaseImpl : GetSystemConfigUseCase
    {
        private readonly SystemConfigRepository _systemConfigRepository;

        public GetSystemConfigUseCaseImpl() : this(new SystemConfigRepositoryImpl())
        {
        }

        public GetSystemConfigUseCaseImpl(SystemConfigRepository systemConfigRepository)
        {
            _systemConfigRepository = systemConfigRepository;
        }

        /// <summary>
        /// Each call reads the repository again.
        /// </summary>
        public GetSystemConfigOutput Execute(GetSystemConfigInput input) => new GetSystemConfigOutput(_systemConfigRepository.get());
    }

    public class UpdateSystemConfigInput
    {
        /// <summary>
        /// Hours and minutes are kept as given. Nothing here checks their range.
        /// </summary>
        public UpdateSystemConfigInput(bool isDefaultLanguage, LanguageType language, AutoStartState autoStart, bool autoStartService, bool inSystemTrayWhenClosed,
            ConnectionModeType connectionMode, AutoUpdateState autoUpdate, ServerModeType serverMode, string toolXmlUrl,
            int autoUpdateDailyHour, int autoUpdateDailyMinute, int autoUpdateEveryHour)
        {
            IsDefaultLanguage = isDefaultLanguage;
            Language = language;
            AutoStart = autoStart;
            AutoStartService = autoStartService;
            InSystemTrayWhenClosed = inSystemTrayWhenClosed;
            ConnectionMode = connectionMode;
            AutoUpdate = autoUpdate;
            ServerMode = serverMode;
            ToolXmlUrl = toolXmlUrl;
            AutoUpdateDailyHour = autoUpdateDailyHour;
            AutoUpdateDailyMinute = autoUpdateDailyMinute;
            AutoUpdateEveryHour = autoUpdateEveryHour;
        }

        public bool IsDefaultLanguage { get; }
        public LanguageType Language { get; }
        public AutoStartState AutoStart { get; }
        public bool AutoStartService { get; }
        public bool InSystemTrayWhenClosed { get; }
        public ConnectionModeType ConnectionMode { get; }
        public AutoUpdateState AutoUpdate { get; }
        public ServerModeType ServerMode { get; }
        public string ToolXmlUrl { get; }
        public int AutoUpdateDailyHour { get; }
        public int AutoUpdateDailyMinute { get; }
        public int AutoUpdateEveryHour { get; }
    }

    public interface UpdateSystemConfigUseCase
    {
        void Execute(UpdateSystemConfigInput input);
    }

    /// <summary>
    /// Changes what differs, saves, and posts the changes' domain events.
    /// </summary>
    public class UpdateSystemConfigUseCaseImpl : UpdateSystemConfigUseCase
    {
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly DomainEventBus _domainEventBus;

        public UpdateSystemConfigUseCaseImpl() : this(new SystemConfigRepositoryImpl(), DomainEventBusFactory.Create())
        {
        }

        public UpdateSystemConfigUseCaseImpl(SystemConfigRepository systemConfigRepository, DomainEventBus domainEventBus)
        {
            _systemConfigRepository = systemConfigRepository;
            _domainEventBus = domainEventBus;
        }

        public void Execute(UpdateSystemConfigInput input)
        {
            // Works on a freshly loaded configuration. Each Change method runs only for a value
            // that differs, so an input equal to the stored values calls none of them.
            var config = _systemConfigRepository.get();
            if (config.IsDefaultLanguage != input.IsDefaultLanguage) config.ChangeIsDefaultLanguage(input.IsDefaultLanguage);
            if (config.Language != input.Language) config.ChangeLanguage(input.Language);
            if (config.AutoStart != input.AutoStart) config.ChangeAutoStart(input.AutoStart);
            if (config.AutoStartService != input.AutoStartService) config.ChangeAutoStartService(input.AutoStartService);
            if (config.InSystemTrayWhenClosed != input.InSystemTrayWhenClosed) config.ChangeInSystemTrayWhenClosed(input.InSystemTrayWhenClosed);
            if (config.ConnectionMode != input.ConnectionMode) config.ChangeConnectionMode(input.ConnectionMode);
            if (config.AutoUpdate != input.AutoUpdate) config.ChangeAutoUpdate(input.AutoUpdate);
            if (config.ServerMode != input.ServerMode) config.ChangeServerMode(input.ServerMode);
            // A string compares by value. Null and empty differ, so switching between them counts
            // as a change.
            if (config.ToolXmlUrl != input.ToolXmlUrl) config.ChangeToolXmlUrl(input.ToolXmlUrl);
            if (config.AutoUpdateDailyHour != input.AutoUpdateDailyHour) config.ChangeAutoUpdateDailyHour(input.AutoUpdateDailyHour);
            if (config.AutoUpdateDailyMinute != input.AutoUpdateDailyMinute) config.ChangeAutoUpdateDailyMinute(input.AutoUpdateDailyMinute);
            if (config.AutoUpdateEveryHour != input.AutoUpdateEveryHour) config.ChangeAutoUpdateEveryHour(input.AutoUpdateEveryHour);
            // Saves before posting. If Save throws, no events are posted.
            _systemConfigRepository.Save(config);
            // PostAll takes the events out of the aggregate as it posts them. With the default
            // bus, every handler runs before Execute returns.
            _domainEventBus.PostAll(config);
        }
    }
}
