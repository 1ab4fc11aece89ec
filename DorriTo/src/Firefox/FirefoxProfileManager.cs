/*
 * Finds the current user's Firefox profiles under the roaming AppData Mozilla\Firefox folder. When
 * that folder or its profiles.ini is missing, an empty list comes back instead of null; otherwise
 * parsing is handed to FirefoxProfileParser.
 */
using System.Collections.Generic;
using System.IO;

namespace DorriTo.Firefox
{
    internal class FirefoxProfileManager
    {
        public static List<FirefoxProfile> LoadProfiles()
        {
            var firefoxPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox");
            var profilesPath = Path.Combine(firefoxPath, "profiles.ini");
            if (Directory.Exists(firefoxPath) == false || File.Exists(profilesPath) == false)
            {
                return new List<FirefoxProfile>();
            }

            var parser = new FirefoxProfileParser(firefoxPath, profilesPath);
            return parser.Parse();
        }
    }
}
