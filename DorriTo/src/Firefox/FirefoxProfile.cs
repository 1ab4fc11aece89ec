/*
 * Bundles a profile's folder name and profiles.ini section with its certificate stores, opened
 * from the folder on construction; Cert9 stays null when cert9.db is absent.
 */
namespace DorriTo.Firefox
{
    internal class FirefoxProfile
    {
        public string Name { get; }
        public string Section { get; }
        public FirefoxCertStore Cert8 { get; }
        public FirefoxCertStore Cert9 { get; }

        public FirefoxProfile(string name, string section, string path)
        {
            Name = name;
            Section = section;
            Cert8 = FirefoxCert8Store.Create(name, path);
            Cert9 = FirefoxCert9Store.Create(name, path);
        }
    }
}
