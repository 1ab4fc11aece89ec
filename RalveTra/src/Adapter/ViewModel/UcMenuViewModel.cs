/*
 * Exposes which menu pages are visible and whether debug mode is on, copied once from Settings at
 * construction; the private setters go through SetProperty, so the values stay fixed afterwards.
 */
using RalveTra.UseCase;

namespace RalveTra.Adapter.ViewModel
{
    class UcMenuViewModel : ViewModelBase
    {
        bool _showCardReaderPage;
        public bool ShowCardReaderPage
        {
            get => _showCardReaderPage;
            private set => SetProperty(ref _showCardReaderPage, value);
        }

        bool _showSettingPage;
        public bool ShowSettingPage
        {
            get => _showSettingPage;
            private set => SetProperty(ref _showSettingPage, value);
        }

        bool _showAboutPage;
        public bool ShowAboutPage
        {
            get => _showAboutPage;
            private set => SetProperty(ref _showAboutPage, value);
        }

        bool _showURLWhitelistPage;
        public bool ShowURLWhitelistPage
        {
            get => _showURLWhitelistPage;
            private set => SetProperty(ref _showURLWhitelistPage, value);
        }

        bool _showSysLogPage;
        public bool ShowSysLogPage
        {
            get => _showSysLogPage;
            private set => SetProperty(ref _showSysLogPage, value);
        }

        bool _isDebugMode;
        public bool IsDebugMode
        {
            get => _isDebugMode;
            private set => SetProperty(ref _isDebugMode, value);
        }

        /// <summary>
        /// Resolves Settings through SettingsManager and delegates to the constructor that takes
        /// them.
        /// </summary>
        internal UcMenuViewModel() : this(SettingsManager.Resolve()) { }
        internal UcMenuViewModel(Settings settings)
        {
            // Page flags come from License, while debug mode comes from Option.
            ShowCardReaderPage = settings.License.ShowCardReaderPage;
            ShowSettingPage = settings.License.ShowSettingTabPage;
            ShowAboutPage = settings.License.ShowAboutPage;
            ShowURLWhitelistPage = settings.License.ShowURLWhitelistPage;
            ShowSysLogPage = settings.License.ShowSysLogPage;
            IsDebugMode = settings.Option.IsDebugMode;
        }

        /// <summary>
        /// The menu is read-only, so Save always throws NotSupportedException.
        /// </summary>
        public override void Save()
        {
            throw new System.NotSupportedException();
        }
    }
}
