/*
 * Hosts the given MelriTia service, itself a ServiceBase, with the service control manager instead
 * of this wrapper; Run blocks until the service stops.
 */
using System.ServiceProcess;

namespace MelriTia.Service_Base
{
    public class MelriTiaBase: ServiceBase
    {
        private readonly MelriTia service;

        public MelriTiaBase( MelriTia service )
        {
            this.service = service;
        }

        public void Run()
        {
            System.ServiceProcess.ServiceBase[] servicesToRun;
            servicesToRun = new System.ServiceProcess.ServiceBase[] { service };
            ServiceBase.Run( servicesToRun );
        }
    }
}
