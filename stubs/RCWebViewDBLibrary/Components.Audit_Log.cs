

namespace RCWebViewDBLibrary.Components.Audit_Log
{
    public class AuditLogEntry
    {
    }
}
