/*
 * Domain event carrying a system config's URL whitelist and whether URL filtering is enabled,
 * stamped with the local time at creation.
 */
using System;
using System.Collections.Generic;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class URLWhitelistChanged : DomainEvent
    {
        public URLWhitelistChanged(int systemConfigId, List<string> urlWhitelist, bool urlFilterEnabled) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            // The caller's list instance is stored, not a copy, so later edits to that list show
            // through this event.
            URLWhitelist = urlWhitelist;
            URLFilterEnabled = urlFilterEnabled;
        }

        public int SystemConfigId { get; }
        public List<string> URLWhitelist { get; }
        public bool URLFilterEnabled { get; }
    }
}
