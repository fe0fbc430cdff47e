// Stand-in for System.ServiceProcess.ServiceController (the Windows service control manager, which Mono does not have):
// it keeps the state of the controlled service. ServiceControlUtility binds to it, being in the same namespace.
using System;
using System.ServiceProcess;

namespace MelriTia.Components
{
    public class ServiceController
    {
        public ServiceController(string serviceName)
        {
            ServiceName = serviceName;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status { get; private set; } = ServiceControllerStatus.Stopped;

        public void Refresh()
        {
        }

        public void Start()
        {
            Status = ServiceControllerStatus.Running;
        }

        public void Stop()
        {
            Status = ServiceControllerStatus.Stopped;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
            {
                throw new System.ServiceProcess.TimeoutException();
            }
        }
    }
}
