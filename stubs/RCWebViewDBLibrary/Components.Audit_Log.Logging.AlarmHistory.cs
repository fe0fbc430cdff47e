// Stand-in for the maker's RCWebViewDBLibrary audit logging of the automatic alarm history clean-up.
using Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic;

namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    /// <summary>Describes the audit log entries of the automatic alarm history clean-up.</summary>
    public class AutomaticCleanupLogBuilder : AuditLogBuilder, IAutomaticCleanupLogBuilder
    {
        public void AutomaticCleanup(int siteId, int deletedCount, int daysToKeep)
        {
            Describe("Alarm history automatic clean-up", $"Site {siteId}: {deletedCount} alarm history entries older than {daysToKeep} days were deleted.");
        }
    }
}
