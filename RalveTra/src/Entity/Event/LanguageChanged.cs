/*
 * Domain event carrying a system config's selected language and whether that language counts as
 * the default, both stored as given and stamped with the local clock reading at construction.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class LanguageChanged : DomainEvent
    {
        public LanguageChanged(int systemConfigId, LanguageType language, bool isDefaultLanguage) : base(DateTime.Now)
        {
            SystemConfigId = systemConfigId;
            Language = language;
            IsDefaultLanguage = isDefaultLanguage;
        }
         
        public int SystemConfigId { get; }
        public LanguageType Language { get; }
        public bool IsDefaultLanguage { get; }
    }
}
