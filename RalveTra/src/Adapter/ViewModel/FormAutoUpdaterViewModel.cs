using System;
using System.Collections.Generic;
using System.IO;
using RalveTra.UseCase;

namespace RalveTra.Adapter.ViewModel
{
    /// <summary>
    /// What the update check found: a newer version to download, or the message to show.
    /// </summary>
    class FormAutoUpdaterViewModel : ViewModelBase
    {
        private readonly VersionUpdateUseCase _versionUpdateUseCase;

        public string ProductTitle { get; }

        string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        string _version;
        public string Version
        {
            get => _version;
            private set => SetProperty(ref _version, value);
        }

        public List<string> DownloadUrls { get; private set; } = new List<string>();

        public string CheckSum { get; private set; }

        /// <summary>
        /// Where the installer is downloaded to.
        /// </summary>
        public string FilePath { get; private set; }

        internal FormAutoUpdaterViewModel() : this(SettingsManager.Resolve(), new VersionUpdateUseCaseImpl()) { }

        internal FormAutoUpdaterViewModel(Settings settings, VersionUpdateUseCase versionUpdateUseCase)
        {
            ProductTitle = settings.Product.Title;
            _versionUpdateUseCase = versionUpdateUseCase;
        }

        internal void VersionUpdate(string metaInfo)
        {
            var output = _versionUpdateUseCase.Execute(new VersionUpdateInput(metaInfo));
            // On error, the download fields keep their previous values.
            if (output.ErrorMessage != null)
            {
                ErrorMessage = output.ErrorMessage;
                return;
            }
            DownloadUrls = output.DownloadUrls;
            CheckSum = output.CheckSum;
            // The installer goes to the temp folder under the file name the description gives.
            FilePath = Path.Combine(Path.GetTempPath(), output.FileName);
            // Each check tells its version, the same one again too.
            _version = null;
            Version = output.Version;
        }

        public override void Save()
        {
            // This model holds nothing to store.
            throw new NotSupportedException();
        }
    }
}
