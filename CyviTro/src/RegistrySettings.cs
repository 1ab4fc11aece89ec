/*
 * Reads and writes a product's entry under the Windows Run registry key, which starts a program at
 * logon. SetRegistAutoStart picks the current-user or the machine-wide key by install mode and
 * reports 0 or 1 as a process exit code, while IsAutoStart reads only the machine-wide key. Both
 * log any exception through Logger instead of throwing it.
 */
using System;
using Microsoft.Win32;
using  FenroBex;
using System.IO;

namespace CyviTro
{
    public class RegistrySettings
    {
        /// <summary>
        /// Determine if it is automatically activated.
        /// </summary>
        /// <returns>True if activated.</returns>
        internal static bool IsAutoStart(string productTitle)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run"))
                {
                    if (regKey != null)
                    {
                        var value = regKey.GetValue(productTitle);
                        if (value == null)
                            return false;

                        var regString = value.ToString().Split('-');
                        // The value counts as enabled only when splitting on '-' gives exactly two
                        // parts and the second is s, so "x-s" gives true while "x-s-y" or a bare
                        // path gives false.
                        if (regString.Length == 2 && regString[1].Equals("s"))
                            return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to get auto start settings.", e, typeof(RegistrySettings), "IsAutoStart").ToError();
            }

            return false;
        }

        /// <summary>
        /// Sets autostart using the registry.
        /// </summary>
        /// <param name="isAutoStart">Whether to set autostart or not.</param>
        /// <returns>Error.</returns>
        internal static int SetRegistAutoStart(bool isAutoStart, string productTitle, string appStartupPath, int installMode)
        {
            try
            {
                // Mode 0 writes under the current user's Run key; any other number, including
                // negatives, writes under the machine-wide key.
                if (installMode == 0)
                {
                    using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (regKey != null)
                        {
                            // Enabling stores the quoted exe path, so C:\App and Foo give
                            // "C:\App\Foo.exe"; disabling keeps the value but sets its text to
                            // empty instead of deleting it.
                            if (isAutoStart)
                                regKey.SetValue(productTitle, "\"" + Path.Combine(appStartupPath, productTitle) + ".exe\"", RegistryValueKind.String);
                            else
                                regKey.SetValue(productTitle, string.Empty, RegistryValueKind.String);
                        }
                    }
                }
                else
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (regKey != null)
                        {
                            if (isAutoStart)
                                regKey.SetValue(productTitle, "\"" + Path.Combine(appStartupPath, productTitle) + ".exe\"", RegistryValueKind.String);
                            else
                                regKey.SetValue(productTitle, string.Empty, RegistryValueKind.String);
                        }
                    }
                }
                // 0 is returned even when the key could not be opened and nothing was written.
                return 0;
            }
            catch (Exception e)
            {
                Logger.Printer("Failed to set auto start.", e, typeof(RegistrySettings), "SetRegistAutoStart").ToError();
            }

            return 1;
        }
    }
}
