using System;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using Reliable.BusinessDomains.AlarmHistory.Cleanup;
using Reliable.BusinessDomains.Sites.Systems;

namespace Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    public interface IAutomaticCleanupLogBuilder
    {
    }

    public class AutomaticCleanupAuditLogger
    {
        public AutomaticCleanupAuditLogger(IAuditLogger auditLogger, IAutomaticCleanupLogBuilder automaticCleanupLogBuilder)
        {
        }
    }

    public class AutomaticCleanupExecuter
    {
        public AutomaticCleanupExecuter(IAlarmHistoryDataAccessor alarmHistoryDataAccessor, ISitesSystemMapping sitesSystemMapping, AutomaticCleanupAuditLogger automaticCleanupAuditLogger)
        {
        }

        public void PerformAutomaticCleanup()
        {
            throw new NotImplementedException();
        }
    }
}
