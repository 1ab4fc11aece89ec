/*
 * Starts the program as a single instance. A named mutex detects a copy that is already running,
 * which is asked to show its window. Otherwise the settings are registered and the main form runs
 * until it closes.
 */
using RalveTra;
using System;
using System.Threading;
using System.Windows.Forms;

namespace GalneLio
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            // The mutex name is AssemblyInfo.Guid. The using block keeps the mutex for as long as
            // Application.Run lasts, so later launches see firstInstance as false.
            using (Mutex mutex = new Mutex(true, AssemblyInfo.Guid, out Boolean firstInstance))
            {
                NativeMethods.SetFirstInstanceHandle($"WM_SHOWFIRSTINSTANCE|{AssemblyInfo.Guid}");
                if (!firstInstance)
                {
                    // Posts the message to the window whose title is AssemblyInfo.Title, then
                    // exits without showing a window.
                    NativeMethods.PostMessage(NativeMethods.FindWindow(null, AssemblyInfo.Title), NativeMethods.WM_FIRSTINSTANCE, IntPtr.Zero, IntPtr.Zero);
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Boolean isDebugMode = false;
                if (args.Length != 0)
                {
                    // Only an exact first argument of "-debug" turns debug mode on. Any other
                    // arguments are ignored.
                    isDebugMode = args[0] == "-debug";
                }
                // Registration happens before FormMain is constructed.
                SettingsManager.Register(new BelderelSettings(isDebugMode));
                Application.Run(new FormMain());
            }
        }
    }
}
