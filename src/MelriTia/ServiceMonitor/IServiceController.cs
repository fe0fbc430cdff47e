/*
 * Starts, kills and checks the status of the monitored service; wait timeouts are bytes, so they
 * cap at 255 seconds.
 */
namespace MelriTia.ServiceMonitor
{
    public interface IServiceController
    {
        bool IsServiceRunning();
        bool IsServiceStopped();
        void KillService();
        void StartService();
        void WaitForServiceRunningStatus(byte timeoutInSec);
        void WaitForServiceStoppedStatus(byte timeoutInSec);
    }
}
