/*
 * Records monitor progress as named events with no message text: monitor start, disable and
 * turn-off, data reload, checks and waits for running or stopped status, service start and stop,
 * per-system ping results, and shutdown of the web app service. Methods that take a number receive
 * either a system id or a duration in seconds.
 */
namespace MelriTia.ServiceMonitor
{
    public interface IServiceMonitorInfoLogger
    {
        void CheckingForRunningStatus();
        void CheckingForStoppedStatus();
        void InitiatingPingForAllSystems();
        void InitiatingPingForSystem(int systemId);
        void MakingSureServiceIsResponsive();
        void MonitorDisabled();
        void MonitorStarting();
        void MonitorTurningOff();
        void ReloadingData();        
        void ServiceDoesNotHaveRunningStatus();
        void ServiceDoesNotHaveStoppedStatus();
        void ServiceHasRunningStatus();
        void ServiceHasStoppedStatus();
        void ServiceResponsiveForAllSystems(int nextCheckTimeInSeconds);
        void StartingService();
        void StoppingService();
        void SystemPingSuccessful(int systemId);
        void WaitingForServiceRunningStatus(int timeInSeconds);
        void WaitingExtraBeforeNextCycle(int timeInSeconds);
        void WebAppServiceShuttingDown();
    }
}
