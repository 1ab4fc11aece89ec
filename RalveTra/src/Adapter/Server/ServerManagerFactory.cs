/*
 * Lazily creates a single ServerManagerImpl on the first Create call and returns that same
 * instance afterward.
 */
using RalveTra.UseCase;

namespace RalveTra.Adapter.Server
{
    public class ServerManagerFactory
    {
        static ServerManager _instance = null;
        public static ServerManager Create()
        {
            if (_instance == null)
            {
                _instance = new ServerManagerImpl();
            }
            return _instance;
        }
    }
}
