/*
 * Opens a profile's SQLite certificate database: Create returns null when cert9.db is absent,
 * otherwise a store whose certutil calls put the "sql:" prefix before the profile folder.
 */
using System.IO;

namespace DorriTo.Firefox
{
    internal class FirefoxCert9Store : FirefoxCertStore
    {
        private FirefoxCert9Store(string profileName, string dbName, string dbPath) : base(profileName, dbName, dbPath, "sql:") { }

        internal static FirefoxCert9Store Create(string profileName, string profilePath)
        {
            var dbName = "cert9.db";
            var dbPath = Path.Combine(profilePath, dbName);
            if (!File.Exists(dbPath)) return null;

            return new FirefoxCert9Store(profileName, dbName, profilePath);
        }
    }
}
