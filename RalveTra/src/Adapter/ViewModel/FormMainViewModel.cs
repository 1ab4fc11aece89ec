using System;
using System.Globalization;
using System.IO;
using System.Threading;
using AlteVia.Common;
using DorriTo;
using Infralution.Localization;
using RalveTra.DDD;
using RalveTra.Entity.Event;
using RalveTra.UseCase;
using RalveTra.View.Event;

namespace RalveTra.Adapter.ViewModel
{
    /// <summary>
    /// Launches the program (LaunchUseCase) and follows the settings that change the whole
    /// program: tray icon, language, start with the system.
    /// </summary>
    class FormMainViewModel : ViewModelBase
    {
        private readonly Settings _settings;
        private readonly VersionCheckSchedule _versionCheckSchedule;

        string _productTitle;
        public string ProductTitle
        {
            get => _productTitle;
            private set => SetProperty(ref _productTitle, value);
        }

        bool _inSystemTrayWhenClosed;
        public bool InSystemTrayWhenClosed
        {
            get => _inSystemTrayWhenClosed;
            private set => SetProperty(ref _inSystemTrayWhenClosed, value);
        }

        LanguageType _language;
        public LanguageType Language
        {
            get => _language;
            private set => SetProperty(ref _language, value);
        }

        bool _isDefaultLanguage;
        public bool IsDefaultLanguage
        {
            get => _isDefaultLanguage;
            private set => SetProperty(ref _isDefaultLanguage, value);
        }

        bool _showIPWhitelistPage;
        public bool ShowIPWhitelistPage
        {
            get => _showIPWhitelistPage;
            private set => SetProperty(ref _showIPWhitelistPage, value);
        }

        internal FormMainViewModel() : this(SettingsManager.Resolve(), new LaunchUseCaseImpl(), DomainEventBusFactory.Create()) { }

        internal FormMainViewModel(Settings settings, LaunchUseCase launchUseCase, DomainEventBus domainEventBus)
        {
            _settings = settings;
            // Subscribed before the launch use case runs, so events posted during the launch are
            // not missed.
            domainEventBus.Subscribe<InSystemTrayWhenClosedChanged>(e => InSystemTrayWhenClosed = e.InSystemTrayWhenClosed);
            domainEventBus.Subscribe<LanguageChanged>(e => ApplyLanguage(e.Language, e.IsDefaultLanguage));
            domainEventBus.Subscribe<AutoStartChanged>(e => SetAutoStart(e.AutoStart == AutoStartState.Always));

            var output = launchUseCase.Execute(new LaunchInput(settings));
            // Built on the window's thread, so SynchronizationContext.Current is the context the
            // update window is posted to. On a thread without a context it is null.
            _versionCheckSchedule = new VersionCheckSchedule(new SystemConfigRepositoryImpl(), domainEventBus, ViewEventBusFactory.Create(), SynchronizationContext.Current);
            ProductTitle = output.ProductTitle;
            InSystemTrayWhenClosed = output.InSystemTrayWhenClosed;
            // The culture is applied at start as well as on each LanguageChanged event.
            ApplyLanguage(output.Language, output.IsDefaultLanguage);
            ShowIPWhitelistPage = output.ShowIPWhitelistPage;
        }

        /// <summary>
        /// The messages and the UI follow the chosen language; the default one is the system's.
        /// </summary>
        private void ApplyLanguage(LanguageType language, bool isDefaultLanguage)
        {
            Language = language;
            IsDefaultLanguage = isDefaultLanguage;
            // The default language follows the operating system's installed UI culture, not the
            // current user's.
            var culture = isDefaultLanguage ? CultureInfo.InstalledUICulture
                : new CultureInfo(language == LanguageType.ZH_TW ? "zh-TW" : language == LanguageType.ZH_CN ? "zh-CN" : "");
            // Both the server's messages and the window resources switch to the same culture.
            Helper.ServerLanguage = culture;
            CultureManager.ApplicationUICulture = culture;
        }

        /// <summary>
        /// CyviTro.exe, beside the program, sets or clears its Run value for this user.
        /// </summary>
        private void SetAutoStart(bool isAutoStart)
        {
            // BaseDirectory ends with a separator. Trimming it keeps the quoted argument from
            // ending in a backslash, which would escape its closing quote on the command line.
            var folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            // The title and folder are quoted because they may contain spaces.
            SystemUtil.RunExternalProgram(Path.Combine(folder, "CyviTro.exe"), $"{(isAutoStart ? "-true" : "-false")} \"{_settings.Product.Title}\" \"{folder}\" 0", false, out _);
        }

        public override void Save()
        {
            throw new NotSupportedException();
        }
    }
}
