/*
 * Domain event carrying the error message from failed SSL certificate processing, stamped with the
 * local time at creation.
 */
using System;
using RalveTra.DDD;

namespace RalveTra.Entity.Event
{
    public class SslCertProcessingFailed : DomainEvent
    {
        public SslCertProcessingFailed(string errorMessage) : base(DateTime.Now)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
