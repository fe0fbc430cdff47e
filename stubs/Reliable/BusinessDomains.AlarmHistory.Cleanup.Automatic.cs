// Stand-in for the maker's Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic library: the automatic alarm history clean-up.
using System;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using Reliable.BusinessDomains.AlarmHistory.Cleanup;
using Reliable.BusinessDomains.Sites.Systems;

namespace Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic
{
    public interface IAutomaticCleanupLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void AutomaticCleanup(int siteId, int deletedCount, int daysToKeep);
    }

    /// <summary>Writes an audit log entry for each automatic clean-up.</summary>
    public class AutomaticCleanupAuditLogger
    {
        private readonly IAuditLogger auditLogger;
        private readonly IAutomaticCleanupLogBuilder logBuilder;

        public AutomaticCleanupAuditLogger(IAuditLogger auditLogger, IAutomaticCleanupLogBuilder logBuilder)
        {
            this.auditLogger = auditLogger;
            this.logBuilder = logBuilder;
        }

        public void LogCleanup(int siteId, int deletedCount, int daysToKeep)
        {
            logBuilder.AutomaticCleanup(siteId, deletedCount, daysToKeep);
            auditLogger.Log(logBuilder.LogEntry);
        }
    }

    /// <summary>Deletes, for each site with automatic clean-up, the alarm history of its systems older than its setting.</summary>
    public class AutomaticCleanupExecuter
    {
        private readonly IAlarmHistoryDataAccessor alarmHistoryDataAccessor;
        private readonly ISitesSystemMapping sitesSystemMapping;
        private readonly AutomaticCleanupAuditLogger auditLogger;

        public AutomaticCleanupExecuter(IAlarmHistoryDataAccessor alarmHistoryDataAccessor, ISitesSystemMapping sitesSystemMapping, AutomaticCleanupAuditLogger auditLogger)
        {
            this.alarmHistoryDataAccessor = alarmHistoryDataAccessor;
            this.sitesSystemMapping = sitesSystemMapping;
            this.auditLogger = auditLogger;
        }

        public void PerformAutomaticCleanup()
        {
            foreach (var setting in alarmHistoryDataAccessor.GetAutomaticCleanupSettings())
            {
                int deleted = alarmHistoryDataAccessor.DeleteAlarmHistory(sitesSystemMapping.GetSystemIds(setting.SiteId), DateTime.Now.AddDays(-setting.DaysToKeep));
                if (deleted > 0)
                {
                    auditLogger.LogCleanup(setting.SiteId, deleted, setting.DaysToKeep);
                }
            }
        }
    }
}
