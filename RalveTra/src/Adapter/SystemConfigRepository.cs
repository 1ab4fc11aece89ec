using RalveTra.DDD;
using RalveTra.Entity;

namespace RalveTra.Adapter
{
    /// <summary>
    /// SystemConfig aggregate repository
    /// </summary>
    public interface SystemConfigRepository : Repository<SystemConfig, int>
    {
        /// <summary>
        /// Use default SystemConfig.id to find data.
        /// </summary>
        /// <returns>SystemConfig</returns>
        SystemConfig @get();

        /// <summary>
        /// Upgrade the system config schema and data
        /// </summary>
        void Upgrade();
    }
}
