using System;
using System.Collections.Generic;
using System.Linq;
using RalveTra.DDD;
using RalveTra.Entity;
using RalveTra.Entity.Event;
using RalveTra.Utils;

namespace RalveTra.Adapter.ViewModel
{
    /// <summary>
    /// The URL white list and its filter switch: each change goes through SystemConfig, is saved
    /// and posted.
    /// </summary>
    class UcIPWhiteListViewModel : ViewModelBase
    {
        private readonly SystemConfigRepository _systemConfigRepository;
        private readonly DomainEventBus _domainEventBus;

        List<string> _urlWhitelist;
        public List<string> URLWhitelist
        {
            get => _urlWhitelist;
            private set => SetProperty(ref _urlWhitelist, value);
        }

        bool _urlFilterEnabled;
        public bool URLFilterEnabled
        {
            get => _urlFilterEnabled;
            private set => SetProperty(ref _urlFilterEnabled, value);
        }

        internal UcIPWhiteListViewModel() : this(new SystemConfigRepositoryImpl(), DomainEventBusFactory.Create()) { }

        internal UcIPWhiteListViewModel(SystemConfigRepository systemConfigRepository, DomainEventBus domainEventBus)
        {
            _systemConfigRepository = systemConfigRepository;
            _domainEventBus = domainEventBus;
            Reload();
        }

        /// <summary>
        /// Reads the stored list again, which the server's prompt may have grown.
        /// </summary>
        internal void Reload()
        {
            var config = _systemConfigRepository.get();
            URLWhitelist = config.URLWhitelist;
            URLFilterEnabled = config.URLFilterEnabled;
        }

        /// <summary>
        /// False, and nothing changes, for what isn't a URL or a host.
        /// </summary>
        internal bool Add(string url)
        {
            // Only the trimmed text is checked.
            if (!UrlUtils.IsValidUrl(url?.Trim()))
                return false;
            // A new list is built rather than changing the stored one in place.
            Change(config => config.ChangeURLWhitelist(config.URLWhitelist.Concat(new[] { url }).ToList()));
            return true;
        }

        /// <summary>
        /// Removes every entry equal to url. The match is exact and case-sensitive.
        /// </summary>
        internal void Remove(string url) => Change(config => config.ChangeURLWhitelist(config.URLWhitelist.Where(u => u != url).ToList()));

        internal void SetFilter(bool enabled) => Change(config => config.ChangeURLFilterEnabled(enabled));

        private void Change(Action<SystemConfig> change)
        {
            // The config is read fresh, so a list the server grew since the last Reload is kept.
            var config = _systemConfigRepository.get();
            change(config);
            _systemConfigRepository.Save(config);
            // Posted only after saving, so a listener that restarts the server reads the stored
            // list.
            _domainEventBus.PostAll(config);
            // Reloaded so the page shows what was actually stored.
            Reload();
        }

        public override void Save()
        {
            throw new NotSupportedException();
        }
    }
}
