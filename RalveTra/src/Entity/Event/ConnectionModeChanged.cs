/*
 * Domain event announcing the connection mode chosen for the system config with the given id; its
 * timestamp is the local time at construction.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ConnectionModeChanged : DomainEvent
    {
        public ConnectionModeChanged(int systemConfigId, ConnectionModeType connectionMode) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            ConnectionMode = connectionMode;
        }

        public int SystemConfigId { get; }
        public ConnectionModeType ConnectionMode { get; }
    }
}
