/*
 * Asks the monitored service whether it can reach a system, given its id.
 */
namespace MelriTia.ServiceMonitor
{
    public interface IServiceBeingMonitored
    {
        bool CanServiceReachSystem(int systemId);
    }
}
