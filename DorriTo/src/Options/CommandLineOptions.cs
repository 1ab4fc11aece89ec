/*
 * Turns each verb's parsed options back into one argument string.
 */
namespace DorriTo.Options
{
    public interface CommandLineOptions
    {
        string GetCommandLineArgs();
    }
}
