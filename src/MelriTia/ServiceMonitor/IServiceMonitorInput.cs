/*
 * Bundles what the monitor depends on: data access, loggers, service controller and target-service
 * provider, plus a CancellationTokenSource that any holder can cancel or read a token from.
 */
using System.Threading;

namespace MelriTia.ServiceMonitor
{
    public interface IServiceMonitorInput
    {
        IServiceMonitorDataAccess DataAccess { get; }
        IServiceMonitorLogger Logger { get; }
        IServiceController ServiceController { get; } 
        CancellationTokenSource ServiceShutdownToken { get; }
        IServiceBeingMonitoredProvider TargetServiceProvider { get; }
    }
}
