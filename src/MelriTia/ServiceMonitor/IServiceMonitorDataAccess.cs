/*
 * Reads monitor input: system ids, each system's network protocol, the enabled flag, and a
 * refresh.
 */
using System.Collections.Generic;

namespace MelriTia.ServiceMonitor
{
    public interface IServiceMonitorDataAccess
    {
        IReadOnlyCollection<int> GetAllSysemIds();
        string GetSystemNetworkProtocolFor(int systemId); 
        bool IsServiceMonitorEnabled();
        void RefreshInput();
    }
}
