using System;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic;

namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    public interface IAuditLogger
    {
        void Log(AuditLogEntry auditLogEntry);
    }

    public class AuditLoggerProvider
    {
        public IAuditLogger GetLogger(IDatabaseAccessor databaseAccessor)
        {
            throw new NotImplementedException();
        }
    }

    public class AuditLogBuilderFactoryProvider
    {
        public IAuditLogBuilderFactory Get()
        {
            throw new NotImplementedException();
        }
    }

    public interface IAuditLogBuilderFactory
    {
        IAutomaticCleanupLogBuilder GetAutomaticCleanupAlarmHistoryLogBuilder(IDatabaseAccessor databaseAccessor);
        IESCleanupLogBuilder GetESCleanupLogBuilder(IDatabaseAccessor databaseAccessor);
        IESCalendarLogBuilder GetESCalendarLogBuilder(IDatabaseAccessor databaseAccessor);
        IESLogBuilder GetESLogBuilder(IDatabaseAccessor databaseAccessor);
        IESUpdatedScheduleLogBuilder GetESScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor);
    }

    public interface IESCleanupLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string text, int? id);
        void AutoCleanupWithErrors(int id);
        void AutoCleanupSuccess(int id);
        void ManualCleanupWithErrors(int id, string text);
        void ManualCleanupSuccess(int id, string text);
    }

    public interface IESCalendarLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void WriteCalendarError(int id, string text, string text2);
        void DeleteCalendarError(int id, string text, string text2);
    }

    public interface IESLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string text, int? id);
        void EnterpriseScheduleSavedWithOutErrors(int id);
        void EnterpriseScheduleSyncronizationComplete(int id);
    }

    public interface IESUpdatedScheduleLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string text, int? id);
        void ScheduleAutoCleanupWithErrors(int id, string text, string text2);
        void ScheduleManualCleanupWithErrors(int id, string text, string text2);
        void UpdateEventsFromDatabaseError(int id, string text, string text2);
    }
}
