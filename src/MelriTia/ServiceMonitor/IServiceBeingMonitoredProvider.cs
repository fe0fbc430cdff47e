/*
 * Hands out the monitored service instance through GetService.
 */
namespace MelriTia.ServiceMonitor
{
    public interface IServiceBeingMonitoredProvider
    {
        IServiceBeingMonitored GetService();
    }
}
