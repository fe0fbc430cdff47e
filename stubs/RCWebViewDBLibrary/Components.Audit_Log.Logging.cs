// Stand-in for the maker's RCWebViewDBLibrary audit logging: builders describe an audit log entry and the
// logger adds it to the AuditLogEntry table of the JSON stand-in database.
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic;

namespace RCWebViewDBLibrary.Components.Audit_Log.Logging
{
    public interface IAuditLogger
    {
        void Log(AuditLogEntry entry);
    }

    public class AuditLogger : IAuditLogger
    {
        public void Log(AuditLogEntry entry)
        {
            JsonTableFile.Database.Insert(entry);
        }
    }

    public class AuditLoggerProvider
    {
        public IAuditLogger GetLogger(IDatabaseAccessor databaseAccessor)
        {
            return new AuditLogger();
        }
    }

    public class AuditLogBuilderFactoryProvider
    {
        public IAuditLogBuilderFactory Get()
        {
            return new AuditLogBuilderFactory();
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

    public class AuditLogBuilderFactory : IAuditLogBuilderFactory
    {
        public IAutomaticCleanupLogBuilder GetAutomaticCleanupAlarmHistoryLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new AutomaticCleanupLogBuilder();
        }

        public IESCleanupLogBuilder GetESCleanupLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new EnterpriseScheduleLogBuilder();
        }

        public IESCalendarLogBuilder GetESCalendarLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new EnterpriseScheduleLogBuilder();
        }

        public IESLogBuilder GetESLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new EnterpriseScheduleLogBuilder();
        }

        public IESUpdatedScheduleLogBuilder GetESScheduleUpdateLogBuilder(IDatabaseAccessor databaseAccessor)
        {
            return new EnterpriseScheduleLogBuilder();
        }
    }

    /// <summary>Describes one audit log entry.</summary>
    public abstract class AuditLogBuilder
    {
        public AuditLogEntry LogEntry { get; } = new AuditLogEntry();

        public void SetRequestInfo(string ipAddress, int? userId)
        {
            LogEntry.IpAddress = ipAddress;
            LogEntry.UserId = userId;
        }

        protected void Describe(string action, string details)
        {
            LogEntry.Action = action;
            LogEntry.Details = details;
        }
    }

    public interface IESCleanupLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string ipAddress, int? userId);
        void AutoCleanupWithErrors(int enterpriseScheduleId);
        void AutoCleanupSuccess(int enterpriseScheduleId);
        void ManualCleanupWithErrors(int enterpriseScheduleId, string changeReason);
        void ManualCleanupSuccess(int enterpriseScheduleId, string changeReason);
    }

    public interface IESCalendarLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void WriteCalendarError(int systemId, string calendarMnemonic, string reason);
        void DeleteCalendarError(int systemId, string calendarMnemonic, string reason);
    }

    public interface IESLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string ipAddress, int? userId);
        void EnterpriseScheduleSavedWithOutErrors(int enterpriseScheduleId);
        void EnterpriseScheduleSyncronizationComplete(int enterpriseScheduleId);
    }

    public interface IESUpdatedScheduleLogBuilder
    {
        AuditLogEntry LogEntry { get; }
        void SetRequestInfo(string ipAddress, int? userId);
        void ScheduleAutoCleanupWithErrors(int systemId, string scheduleMnemonic, string reason);
        void ScheduleManualCleanupWithErrors(int systemId, string scheduleMnemonic, string reason);
        void UpdateEventsFromDatabaseError(int systemId, string scheduleMnemonic, string reason);
    }

    /// <summary>Describes the audit log entries of enterprise schedules.</summary>
    public class EnterpriseScheduleLogBuilder : AuditLogBuilder, IESCleanupLogBuilder, IESCalendarLogBuilder, IESLogBuilder, IESUpdatedScheduleLogBuilder
    {
        public void AutoCleanupWithErrors(int enterpriseScheduleId)
        {
            Describe("Enterprise schedule automatic clean-up", $"Enterprise schedule {enterpriseScheduleId} was cleaned up automatically with errors.");
        }

        public void AutoCleanupSuccess(int enterpriseScheduleId)
        {
            Describe("Enterprise schedule automatic clean-up", $"Enterprise schedule {enterpriseScheduleId} was cleaned up automatically.");
        }

        public void ManualCleanupWithErrors(int enterpriseScheduleId, string changeReason)
        {
            Describe("Enterprise schedule manual clean-up", $"Enterprise schedule {enterpriseScheduleId} was cleaned up with errors. Reason: {changeReason}");
        }

        public void ManualCleanupSuccess(int enterpriseScheduleId, string changeReason)
        {
            Describe("Enterprise schedule manual clean-up", $"Enterprise schedule {enterpriseScheduleId} was cleaned up. Reason: {changeReason}");
        }

        public void WriteCalendarError(int systemId, string calendarMnemonic, string reason)
        {
            Describe("Enterprise schedule calendar write error", $"Calendar {calendarMnemonic} of system {systemId} could not be written: {reason}");
        }

        public void DeleteCalendarError(int systemId, string calendarMnemonic, string reason)
        {
            Describe("Enterprise schedule calendar delete error", $"Calendar {calendarMnemonic} of system {systemId} could not be deleted: {reason}");
        }

        public void EnterpriseScheduleSavedWithOutErrors(int enterpriseScheduleId)
        {
            Describe("Enterprise schedule saved", $"Enterprise schedule {enterpriseScheduleId} was saved to the controllers without errors.");
        }

        public void EnterpriseScheduleSyncronizationComplete(int enterpriseScheduleId)
        {
            Describe("Enterprise schedule synchronized", $"Enterprise schedule {enterpriseScheduleId} was synchronized with the controllers.");
        }

        public void ScheduleAutoCleanupWithErrors(int systemId, string scheduleMnemonic, string reason)
        {
            Describe("Schedule automatic clean-up error", $"Schedule {scheduleMnemonic} of system {systemId} was not cleaned up automatically: {reason}");
        }

        public void ScheduleManualCleanupWithErrors(int systemId, string scheduleMnemonic, string reason)
        {
            Describe("Schedule manual clean-up error", $"Schedule {scheduleMnemonic} of system {systemId} was not cleaned up: {reason}");
        }

        public void UpdateEventsFromDatabaseError(int systemId, string scheduleMnemonic, string reason)
        {
            Describe("Schedule update error", $"Schedule {scheduleMnemonic} of system {systemId} was not updated from the database: {reason}");
        }
    }
}
