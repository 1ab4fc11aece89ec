/*
 * Domain event carrying the tool XML URL newly set on the given system config, stamped with the
 * local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class ToolXmlUrlChanged : DomainEvent
    {
        public ToolXmlUrlChanged(int systemConfigId, string toolXmlUrl) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            ToolXmlUrl = toolXmlUrl;
        }
         
        public int SystemConfigId { get; }
        public string ToolXmlUrl { get; }
    }
}
