using System;

namespace RalveTra.Utils
{
    public static class UrlUtils
    {
        /// <summary>
        /// An http(s) URL, or a host name or address (taken as http).
        /// </summary>
        public static bool IsValidUrl(string url) =>
            !string.IsNullOrWhiteSpace(url) && url.IndexOf(' ') < 0
            && Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.Host.Length > 0;
    }
}
