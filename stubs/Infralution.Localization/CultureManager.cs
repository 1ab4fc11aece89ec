// Stand-in for Infralution.Localization (a UI localisation library that is not served): only the
// ApplicationUICulture setter, which sets the UI culture of the application's threads.
using System.Globalization;
using System.Threading;

namespace Infralution.Localization
{
    public static class CultureManager
    {
        public static CultureInfo ApplicationUICulture
        {
            set
            {
                CultureInfo.DefaultThreadCurrentUICulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }
    }
}
