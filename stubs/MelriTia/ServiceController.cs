// Stand-in for System.ServiceProcess.ServiceController (the Windows service control manager, which Mono does not have).
// The controlled service runs as a process named after it (a copy of cat waiting on its input, so that it also ends
// with the process that started it); its status is whether such a process exists, so that killing the service's
// processes by name, as ServiceControlUtility does, stops it. ServiceControlUtility binds to it, being in the same namespace.
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace MelriTia.Components
{
    public class ServiceController
    {
        /// <summary>The service's process started last, kept so that its input stays open.</summary>
        private Process process;

        public ServiceController(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status { get; private set; } = ServiceControllerStatus.Stopped;

        /// <summary>Reads the status again: running while a process named after the service exists.</summary>
        public void Refresh()
        {
            Status = Process.GetProcessesByName(ServiceName).Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
        }

        /// <summary>Starts the service's process from a copy of cat named after the service, kept in the temp folder.</summary>
        public void Start()
        {
            string path = Path.Combine(Path.GetTempPath(), ServiceName);
            if (!File.Exists(path))
            {
                File.Copy("/bin/cat", path);
            }
            process = Process.Start(new ProcessStartInfo(path) { UseShellExecute = false, RedirectStandardInput = true });
        }

        public void Stop()
        {
            process?.Kill();
        }

        /// <summary>Reads the status again until it is the one desired, throwing a TimeoutException when the time is up.</summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            for (Refresh(); Status != desiredStatus; Refresh())
            {
                if (stopwatch.Elapsed > timeout)
                {
                    throw new System.ServiceProcess.TimeoutException();
                }
                Thread.Sleep(100);
            }
        }
    }
}
