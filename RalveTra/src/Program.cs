using System;

namespace RalveTra
{
    /// <summary>
    /// Holds the process entry point.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
        }
    }
}
