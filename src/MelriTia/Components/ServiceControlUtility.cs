/*
 * Wraps one named Windows service for a monitor. The status checks refresh the cached controller
 * state before comparing, and start and stop are passed straight to the controller. The wait
 * methods block for up to a timeout given in seconds and swallow the timeout, so callers must
 * check the status again themselves. Killing looks up processes whose process name equals the
 * service name and ignores any failure to kill each one.
 */
using System.Diagnostics;
using System.ServiceProcess;
using System;
using MelriTia.ServiceMonitor;

namespace MelriTia.Components
{
    public class ServiceControlUtility : IServiceController
    {
        readonly ServiceController serviceController;

        public ServiceControlUtility(string serviceName)
        {
            serviceController = new ServiceController(serviceName);
        }

        public bool IsServiceRunning()
        {
            // Refresh is needed because ServiceController caches Status; without it the check
            // would report the state from the last refresh.
            serviceController.Refresh();
            return serviceController.Status == ServiceControllerStatus.Running;
        }

        public bool IsServiceStopped()
        {
            serviceController.Refresh();
            return serviceController.Status == ServiceControllerStatus.Stopped;
        }

        public void KillService()
        {
            var processesByName = Process.GetProcessesByName(serviceController.ServiceName);
            if (processesByName == null)
            {
                return;
            }
            foreach (var process in processesByName)
            {
                try
                {
                    if (process != null)
                    {
                        process.Kill();
                    }
                }
                catch
                {
                    // ignored
                }
                finally
                {
                    // Each Process handle is disposed whether or not Kill succeeded.
                    process?.Dispose();
                }
            }
            // Refreshes so that a later status check sees the effect of the kill.
            serviceController.Refresh();
        }

        public void StartService()
        {
            serviceController.Start();
        }

        public void StopService()
        {
            serviceController.Stop();
        }

        /// <summary>
        /// The byte parameter caps the wait at 255 seconds. On timeout this returns normally, so
        /// the caller should query IsServiceRunning to learn the outcome.
        /// </summary>
        public void WaitForServiceRunningStatus(byte timeoutInSec)
        {
         try
			{
                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(timeoutInSec));
            }
         catch ( System.ServiceProcess.TimeoutException )
         {
			 }
        }

        public void WaitForServiceStoppedStatus(byte timeoutInSec)
        {
         try
         {
            serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(timeoutInSec));
         }
	      catch ( System.ServiceProcess.TimeoutException )
	      {
         }
        }
    }
}
