/*
 * Builds the collaborators a service monitor uses to watch one Windows service: a controller bound
 * to the service name, database access, a provider for the monitored service, the caller's
 * shutdown token and a logger. The logger's makeup is fixed once, during construction, from two
 * logging flags read from the database.
 */
using Reliable.CrossCuttingServices.Logging;
using System.Diagnostics;
using System.Threading;
using MelriTia.Components;
using MelriTia.ServiceMonitor;
using RCWebViewDBLibrary.Database_Accessors;

namespace MelriTia.ServiceCordinators
{
    public class WebViewServiceMonitorInput : IServiceMonitorInput
    {
        private const string ServiceName = "RCWEBVIEWSERVICE";

        public WebViewServiceMonitorInput(EventLog windowsEventLog, CancellationTokenSource serviceShutdownToken)
        {
            ServiceController = new ServiceControlUtility(ServiceName);
            ServiceShutdownToken = serviceShutdownToken;
            DataAccess = new ServiceMonitorDataAccess();
            TargetServiceProvider = new ServiceBeingMonitoredProvider();
            // Building the logger reads the log configuration from the database, so that read
            // happens inside this constructor.
            Logger = GetLogger(windowsEventLog);
        }

        public IServiceMonitorDataAccess DataAccess { get; private set; }
        public IServiceMonitorLogger Logger { get; private set; }
        public IServiceController ServiceController { get; private set; }
        public CancellationTokenSource ServiceShutdownToken { get; private set; }
        public IServiceBeingMonitoredProvider TargetServiceProvider { get; private set; }

        private IServiceMonitorLogger GetLogger(EventLog windowsEventLog) {
            IServiceMonitorLogger serviceMonitorLogger;
            ILogWriter errorLogWriter;
            var logConfig = GetLogConfig();

            // When productionError is false, errors go to a FakeLogWriter instead of the event
            // log.
            if(logConfig.productionError) {
                errorLogWriter = new WindowsEventLogWriter(windowsEventLog, EventLogEntryType.Error);
            } else {
                errorLogWriter = new FakeLogWriter();
            }

            IServiceMonitorErrorLogger errorLogger = new ServiceMonitorErrorLogger(errorLogWriter);

            serviceMonitorLogger = new ProductionServiceMonitorLogger(errorLogger);

            // With debug set, the production logger is replaced by a debug logger that reuses the
            // same errorLogger and adds Information entries on the same event log; for example,
            // flags (false, true) send info entries to the event log but errors to the
            // FakeLogWriter.
            if(logConfig.debug) {
                ILogWriter infoLogWriter = new WindowsEventLogWriter(windowsEventLog, EventLogEntryType.Information);
                IServiceMonitorInfoLogger monitorInfoLogger = new ServiceMonitorInfoLogger(infoLogWriter);
                serviceMonitorLogger = new DebugServiceMonitorLogger(errorLogger, monitorInfoLogger);
            }

            return serviceMonitorLogger;
        }

        /// <summary>
        /// A new database accessor is created on each call; only GetLogger calls this.
        /// </summary>
        private (bool productionError, bool debug) GetLogConfig()
        {
            var accessorProvider = new DatabaseAccessProvider();
            var accessor = accessorProvider.Get();
            var configAccessor = new WebAppServiceConfigAccessor(accessor);
            return configAccessor.GetLogConfig();
        }


    }
}
