using System.IO;

namespace DorriTo.Firefox
{
    internal class FirefoxCert8Store : FirefoxCertStore
    {
        /// <summary>
        /// The "dbm:" prefix tells certutil to open the older Berkeley DB format.
        /// </summary>
        private FirefoxCert8Store(string profileName, string dbName, string dbPath) : base(profileName, dbName, dbPath, "dbm:") { }

        /// <summary>
        /// Returns null when the profile has no cert8.db, so callers must check for null.
        /// </summary>
        internal static FirefoxCert8Store Create(string profileName, string profilePath)
        {
            var dbName = "cert8.db";
            var dbPath = Path.Combine(profilePath, dbName);
            if (!File.Exists(dbPath)) return null;

            return new FirefoxCert8Store(profileName, dbName, profilePath);
        }
    }
}
