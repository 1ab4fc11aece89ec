using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using IWshRuntimeLibrary;

namespace CyviTro
{
    public class StartmenuSettings
    {
        private const int CSIDL_COMMON_STARTUP = 0x0018;

        internal static class NativeMethods
        {
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            internal static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);
        }

        /// <summary>
        /// Create start menu shortcuts.
        /// </summary>
        /// <param name="shortcutName">Shortcut name</param>
        /// <param name="targetPath">Target file path</param>
        /// <param name="workingDirPath">Working folder path</param>
        /// <returns>Result</returns>
        internal static bool CreateStartupFolderShortcut(string shortcutName, string targetPath, string workingDirPath)
        {
            try
            {
                // StartMenu folder and file full path Add Shortcut File Extensions (* .lnk).
                string shortcutLocation = Path.Combine(GetStartUpFolder(), shortcutName + ".lnk");

                // An existing shortcut is never overwritten, so changed target or working folder
                // values are not applied to it.
                if (!System.IO.File.Exists(shortcutLocation))
                {
                    // Initialize object to use Windows Script Host Object Model API.
                    IWshShell shell = new WshShellClass();

                    // Create a lnk file (Shortcut).
                    IWshShortcut appShortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

                    // .lnk file target file (exe or bat, etc).
                    appShortcut.TargetPath = targetPath;

                    // .lnk File working folder.
                    appShortcut.WorkingDirectory = workingDirPath;

                    // .lnk File description.
                    appShortcut.Description = String.Format("Launch {0}", 
                        System.IO.Path.GetFileName(targetPath));
                    // ", 0" selects the first icon inside the target file.
                    appShortcut.IconLocation = String.Format("{0}, 0", targetPath);

                    appShortcut.Save();

                    return true;
                }
            }
            catch (Exception)
            {
                // Failures are swallowed and reported only through the false result, with no
                // logging.
                return false;
            }

            // Reached when the shortcut already exists, which also counts as success.
            return true;
        }

        /// <summary>
        /// Remove the Start menu shortcut.
        /// </summary>
        /// <param name="shortcutName">Shortcut name</param>
        /// <returns>Result</returns>
        internal static bool DeleteStartupFolderShortcuts(string shortcutName)
        {
            try
            {
                string shortcutLocation = Path.Combine(GetStartUpFolder(), shortcutName + ".lnk");

                // A missing shortcut is not an error; removal then returns true.
                if (System.IO.File.Exists(shortcutLocation))
                {
                    System.IO.File.Delete(shortcutLocation);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get common startup folder.
        /// </summary>
        /// <returns>Common startup folder</returns>
        private static String GetStartUpFolder()
        {
            // 260 characters matches the Windows MAX_PATH buffer that SHGetSpecialFolderPath
            // expects.
            StringBuilder startUpLocation = new StringBuilder(260);

            // The return value is ignored; on failure the builder stays empty and the shortcut
            // path becomes relative to the current directory.
            NativeMethods.SHGetSpecialFolderPath(IntPtr.Zero, startUpLocation, CSIDL_COMMON_STARTUP, false);

            return startUpLocation.ToString();
        }
    }
}
