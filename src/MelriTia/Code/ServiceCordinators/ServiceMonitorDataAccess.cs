using RCWebViewDBLibrary.Database_Accessors;

using System;
using System.Collections.Generic;

namespace MelriTia.ServiceCordinators
{
    public class ServiceMonitorDataAccess : global::MelriTia.ServiceMonitor.IServiceMonitorDataAccess
    {
        private bool isServiceMonitorEnabled;
        private IReadOnlyCollection<int> systemIds;

        public IReadOnlyCollection<int> GetAllSysemIds()
        {
            return systemIds;
        }

        public string GetSystemNetworkProtocolFor(int systemId)
        {
            try
            {
                DatabaseAccessProvider accessProvider = new DatabaseAccessProvider();
                IDatabaseAccessor accessor = accessProvider.Get();

                SystemsAccessor systemsAccessor = new SystemsAccessor(accessor);
                return systemsAccessor.GetSystemProtocolBy(systemId);
            }
            catch (Exception)
            {
                return "dual";
            }
        }

        public bool IsServiceMonitorEnabled()
        {
            return isServiceMonitorEnabled;
        }

        public void RefreshInput()
        {
            DatabaseAccessProvider accessProvider = new DatabaseAccessProvider();
            IDatabaseAccessor accessor = accessProvider.Get();

            var webAppServiceConfigAccessor = new WebAppServiceConfigAccessor(accessor);
            var systemsAccessor = new SystemsAccessor(accessor);

            isServiceMonitorEnabled = webAppServiceConfigAccessor.IsServiceMonitorEnabled();
            systemIds = systemsAccessor.GetAllSystemIds();
        }
    }
}
