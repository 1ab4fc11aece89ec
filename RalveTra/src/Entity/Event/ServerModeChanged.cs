/*
 * Domain event announcing the server mode set on the system config with the given id, stamped with
 * the local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ServerModeChanged : DomainEvent
    {
        public ServerModeChanged(int systemConfigId, ServerModeType serverMode) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            ServerMode = serverMode;
        }

        public int SystemConfigId { get; }
        public ServerModeType ServerMode { get; }
    }
}
