// Stand-in for the maker's RCWebViewDBLibrary audit log: one row of the AuditLogEntry table of the JSON stand-in database.
using System;

namespace RCWebViewDBLibrary.Components.Audit_Log
{
    /// <summary>An entry of the audit log (AuditLogEntry table): what was done, by whom, from where.</summary>
    public class AuditLogEntry
    {
        public int Id { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
        public string Action { get; set; }
        public string Details { get; set; }
        public int? UserId { get; set; }
        public string IpAddress { get; set; }
    }
}
