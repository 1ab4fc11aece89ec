/*
 * Backs the settings page. License-driven flags and the product title are read once from Settings
 * and have private setters, while the editable values are loaded from the system config through
 * GetSystemConfigUseCase and are publicly settable. Save sends the current editable values back
 * through UpdateSystemConfigUseCase; nothing is written until it is called.
 */
using RalveTra.UseCase;

namespace RalveTra.Adapter.ViewModel
{
    class UcSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Used once in the constructor to load the editable values.
        /// </summary>
        readonly GetSystemConfigUseCase _getSystemConfigUseCase;
        /// <summary>
        /// Used only by Save.
        /// </summary>
        readonly UpdateSystemConfigUseCase _updateSystemConfigUseCase;

        string _productTitle;
        public string ProductTitle
        {
            get => _productTitle;
            private set => SetProperty(ref _productTitle, value);
        }

        /// <summary>
        /// Visibility flags for the two setting tabs, taken from the license and fixed after
        /// construction.
        /// </summary>
        bool _showSetting1TabInSettingPage;
        public bool ShowSetting1TabInSettingPage
        {
            get => _showSetting1TabInSettingPage;
            private set => SetProperty(ref _showSetting1TabInSettingPage, value);
        }

        bool _showSetting2TabInSettingPage;
        public bool ShowSetting2TabInSettingPage
        {
            get => _showSetting2TabInSettingPage;
            private set => SetProperty(ref _showSetting2TabInSettingPage, value);
        }

        /// <summary>
        /// Hide flags for the language choices EN, TW and CN, from the license.
        /// </summary>
        bool _hideLangEN;
        public bool HideLangEN
        {
            get => _hideLangEN;
            private set => SetProperty(ref _hideLangEN, value);
        }

        bool _hideLangTW;
        public bool HideLangTW
        {
            get => _hideLangTW;
            private set => SetProperty(ref _hideLangTW, value);
        }

        bool _hideLangCN;
        public bool HideLangCN
        {
            get => _hideLangCN;
            private set => SetProperty(ref _hideLangCN, value);
        }

        /// <summary>
        /// Editable values from here down are the ones Save writes back.
        /// </summary>
        bool _isDefaultLanguage;
        public bool IsDefaultLanguage
        {
            get => _isDefaultLanguage;
            set => SetProperty(ref _isDefaultLanguage, value);
        }

        LanguageType _language;
        public LanguageType Language
        {
            get => _language;
            set => SetProperty(ref _language, value);
        }

        /// <summary>
        /// AutoStartState has Undefined at 0, so the field reads Undefined until the constructor
        /// loads the stored value.
        /// </summary>
        AutoStartState _autoStart;
        public AutoStartState AutoStart
        {
            get => _autoStart;
            set => SetProperty(ref _autoStart, value);
        }

        bool _autoStartService;
        public bool AutoStartService
        {
            get => _autoStartService;
            set => SetProperty(ref _autoStartService, value);
        }

        bool _inSystemTrayWhenClosed;
        public bool InSystemTrayWhenClosed
        {
            get => _inSystemTrayWhenClosed;
            set => SetProperty(ref _inSystemTrayWhenClosed, value);
        }

        ConnectionModeType _connectionMode;
        public ConnectionModeType ConnectionMode
        {
            get => _connectionMode;
            set => SetProperty(ref _connectionMode, value);
        }

        /// <summary>
        /// AutoUpdateState starts at Daily (0), so an unloaded field reads Daily.
        /// </summary>
        AutoUpdateState _autoUpdate;
        public AutoUpdateState AutoUpdate
        {
            get => _autoUpdate;
            set => SetProperty(ref _autoUpdate, value);
        }

        /// <summary>
        /// ServerModeType values are persisted as numbers: Normal 0, BridgeMaster 1, BridgeSlave 2.
        /// </summary>
        ServerModeType _serverMode;
        public ServerModeType ServerMode
        {
            get => _serverMode;
            set => SetProperty(ref _serverMode, value);
        }

        string _toolXmlUrl;
        public string ToolXmlUrl
        {
            get => _toolXmlUrl;
            set => SetProperty(ref _toolXmlUrl, value);
        }

        /// <summary>
        /// The daily hour and minute and the hourly interval are passed through unchecked; no range
        /// is enforced here.
        /// </summary>
        int _autoUpdateDailyHour;
        public int AutoUpdateDailyHour
        {
            get => _autoUpdateDailyHour;
            set => SetProperty(ref _autoUpdateDailyHour, value);
        }

        int _autoUpdateDailyMinute;
        public int AutoUpdateDailyMinute
        {
            get => _autoUpdateDailyMinute;
            set => SetProperty(ref _autoUpdateDailyMinute, value);
        }

        int _autoUpdateEveryHour;
        public int AutoUpdateEveryHour
        {
            get => _autoUpdateEveryHour;
            set => SetProperty(ref _autoUpdateEveryHour, value);
        }

        /// <summary>
        /// Wires the default Settings and the Impl use cases, then runs the main constructor.
        /// </summary>
        internal UcSettingsViewModel()
            : this(SettingsManager.Resolve(), new GetSystemConfigUseCaseImpl(), new UpdateSystemConfigUseCaseImpl()) { }
        /// <summary>
        /// Settings supplies only the fixed license and product fields; the editable fields come
        /// from the use case output.
        /// </summary>
        internal UcSettingsViewModel(Settings settings, GetSystemConfigUseCase getSystemConfigUseCase, UpdateSystemConfigUseCase updateSystemConfigUseCase)
        {
            _getSystemConfigUseCase = getSystemConfigUseCase;
            _updateSystemConfigUseCase = updateSystemConfigUseCase;
            ProductTitle = settings.Product.Title;
            ShowSetting1TabInSettingPage = settings.License.ShowSetting1TabInSettingPage;
            ShowSetting2TabInSettingPage = settings.License.ShowSetting2TabInSettingPage;
            HideLangEN = settings.License.HideLangEN;
            HideLangTW = settings.License.HideLangTW;
            HideLangCN = settings.License.HideLangCN;
            // Executed synchronously, so the view model is fully loaded once the constructor
            // returns, and a throwing use case fails construction.
            GetSystemConfigOutput output = _getSystemConfigUseCase.Execute(new GetSystemConfigInput());
            IsDefaultLanguage = output.IsDefaultLanguage;
            Language = output.Language;
            AutoStart = output.AutoStart;
            AutoStartService = output.AutoStartService;
            InSystemTrayWhenClosed = output.InSystemTrayWhenClosed;
            ConnectionMode = output.ConnectionMode;
            AutoUpdate = output.AutoUpdate;
            ServerMode = output.ServerMode;
            ToolXmlUrl = output.ToolXmlUrl;
            AutoUpdateDailyHour = output.AutoUpdateDailyHour;
            AutoUpdateDailyMinute = output.AutoUpdateDailyMinute;
            AutoUpdateEveryHour = output.AutoUpdateEveryHour;
        }

        public override void Save()
        {
            // Arguments are positional and must follow UpdateSystemConfigInput's parameter order;
            // the sequence mirrors the property order of this class.
            _updateSystemConfigUseCase.Execute(new UpdateSystemConfigInput(IsDefaultLanguage, Language, AutoStart, AutoStartService, InSystemTrayWhenClosed, ConnectionMode, AutoUpdate, ServerMode, ToolXmlUrl, AutoUpdateDailyHour, AutoUpdateDailyMinute, AutoUpdateEveryHour));
        }
    }
}
