/*
 * Reads profiles.ini through the Win32 GetPrivateProfileString call, walking sections Profile0,
 * Profile1 and onward and turning each existing profile folder into a FirefoxProfile named after
 * that folder. The walk stops at the first section with no Path value, so a gap in the numbering
 * ends it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DorriTo.Firefox
{
    internal class FirefoxProfileParser
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        internal static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        private readonly string _baseFolder;
        private readonly string _configPath;

        public FirefoxProfileParser(string baseFolder, string configPath)
        {
            _baseFolder = baseFolder;
            _configPath = configPath;
        }

        public List<FirefoxProfile> Parse()
        {
            var profiles = new List<FirefoxProfile>();
            // One 255-character buffer is shared by every read, and longer values come back cut
            // short.
            var sb = new StringBuilder(255);
            var index = 0;

            while (true)
            {
                var section = $"Profile{index}";
                var isRelative = GetValue(section, "IsRelative", sb) == "1";
                var path = GetValue(section, "Path", sb);

                // 檢查是否結束
                if (string.IsNullOrEmpty(path)) 
                    break;
                
                // Relative paths use forward slashes and are converted before joining:
                // IsRelative=1 with Profiles/ab.default becomes the base folder plus
                // Profiles\ab.default, named ab.default.
                var fullPath = isRelative ? Path.Combine(_baseFolder, path.Replace("/", "\\")) : path;
                // A missing folder skips the profile but still advances the index, so later
                // sections are read.
                if (Directory.Exists(fullPath))
                {
                    // 使用資料夾名稱當 Profile Name
                    var profileName = Path.GetFileName(fullPath);
                    profiles.Add(new FirefoxProfile(profileName, section, fullPath));
                }

                index++;
            }
            return profiles;
        }

        private string GetValue(string section, string key, StringBuilder sb)
        {
            sb.Clear();
            // The empty default makes a missing section or key read as an empty string, which is
            // what ends the loop in Parse.
            GetPrivateProfileString(section, key, "", sb, (uint)sb.Capacity, _configPath);
            return sb.ToString();
        }
    }
}
