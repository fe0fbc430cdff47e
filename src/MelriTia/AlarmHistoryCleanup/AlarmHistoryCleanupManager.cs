using Reliable.BusinessDomains.AlarmHistory.Cleanup;
using Reliable.BusinessDomains.AlarmHistory.Cleanup.Automatic;
using Reliable.BusinessDomains.ExceptionLogging;
using Reliable.BusinessDomains.Sites.Systems;
using Reliable.DataPersistence.AlarmHistory;
using Reliable.DataPersistence.Sites.Systems;
using Reliable.WebView.DataPersistence.Logs;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;

using System;
using System.Timers;

namespace Reliable.WebAppService.AlarmHistoryCleanup
{
    public class AlarmHistoryCleanupManager
    {
        private readonly Timer runTaskTimer;

        public AlarmHistoryCleanupManager()
        {
            runTaskTimer = new Timer();
            runTaskTimer.Interval = 60000; // 1 Minute

            runTaskTimer.Elapsed += new ElapsedEventHandler(OnTimer);
            runTaskTimer.Start();

            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                AlarmHistoryDataAccessorFactory alarmHistoryAccessor = new AlarmHistoryDataAccessorFactory(databaseAccessor);
                alarmHistoryAccessor.GetAccessor().CleanCompletedTaskReferences();
            }
        }

        public void Close()
        {
            runTaskTimer.Stop();
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                if (runTaskTimer.Enabled)
                {
                    runTaskTimer.Enabled = false;
                    try
                    {
                        SitesSystemDataPersistenceFactory sitesSystemDataPersistenceFactory = new SitesSystemDataPersistenceFactory();
                        ISitesSystemMapping siteSystemMapping = new SiteSystemMappingProvider(sitesSystemDataPersistenceFactory.GetSiteConfigurationAccessor(databaseAccessor));

                        AlarmHistoryDataAccessorFactory alarmHistoryAccessor = new AlarmHistoryDataAccessorFactory(databaseAccessor);

                        IAuditLogger logger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                        IAutomaticCleanupLogBuilder logBuilder = new AuditLogBuilderFactoryProvider().Get().GetAutomaticCleanupAlarmHistoryLogBuilder(databaseAccessor);

                        AutomaticCleanupAuditLogger cleanupAuditLogger = new AutomaticCleanupAuditLogger(logger, logBuilder);

                        AutomaticCleanupExecuter cleanupExecuter = new AutomaticCleanupExecuter(
                            alarmHistoryAccessor.GetAccessor(),
                            siteSystemMapping,
                            cleanupAuditLogger);
                        cleanupExecuter.PerformAutomaticCleanup();
                    }
                    catch (Exception exception)
                    {
                        ExceptionLoggerFactory exceptionLoggerFactory = new ExceptionLoggerFactory(databaseAccessor);
                        IExceptionLogDataAccessor exceptionLogDataAccessor = exceptionLoggerFactory.GetExceptionLogAccessor();

                        ExceptionLogger exceptionLogger = new ExceptionLogger(exceptionLogDataAccessor);
                        exceptionLogger.Log(exception);
                    }
                    runTaskTimer.Enabled = true;
                }
            }
        }
    }
}
