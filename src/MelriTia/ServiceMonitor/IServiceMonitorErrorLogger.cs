/*
 * Reports monitor failures as named events: errors starting, killing or interfacing with the
 * service, per-system ping failures and timeouts, stale data per system and protocol, and raw
 * exceptions. Timeouts are passed as whole seconds in an int.
 */
using System;

namespace MelriTia.ServiceMonitor
{
    public interface IServiceMonitorErrorLogger
    {
        void ErrorInteractingWithService(int systemId, string networkProtocol);
        void ErrorWhileKillingService();
        void ErrorWhileStartingService();
        void KillServiceCommandIssued();
        void LogException(Exception exception);
        void PingFailedForSystem(int systemId);
        void PingTimedoutForSystem(int systemId, int timeoutInSeconds);   
        void ServiceHasOutdatedDataFor(int systemId, string networkProtocol);
        void ServiceInterfaceTimeout(int timeoutInSeconds);
        void ServiceNotResponsive();
        void UnableToInterfaceWithService();
    }
}
