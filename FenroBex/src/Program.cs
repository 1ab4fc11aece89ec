/*
 * Starts logging under the application-data folder, then logs a caught exception at error level.
 */
using System;
namespace FenroBex
{
    class Program
    {
        static void Main(string[] args)
        {
            Logger.InitLogger(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalterio", "FenroBex", "Log"), "JalterioLog");
            int[] array = new int[5];

            try
            {
                // The last valid index of this five-element array is 4, so index 5 throws and the
                // catch logs the exception.
                array[5] = 8;
            }
            catch (Exception ex)
            {
                Logger.Printer("System.IndexOutOfRangeException", ex, typeof(Program), "Main").ToError();
            }
        }
    }
}
