// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Models;

namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>The systems: rows of the Systems table.</summary>
    public class SystemsAccessor
    {
        public SystemsAccessor(IDatabaseAccessor databaseAccessor)
        {
        }

        public string GetSystemProtocolBy(int systemId)
        {
            return JsonTableFile.Database.Rows<Systems>().First(system => system.Id == systemId).Protocol;
        }

        public IReadOnlyCollection<int> GetAllSystemIds()
        {
            return JsonTableFile.Database.Rows<Systems>().Select(system => system.Id).ToList().AsReadOnly();
        }
    }

    /// <summary>The web app service's settings: one row of the WebAppServiceConfig table.</summary>
    public class WebAppServiceConfigAccessor
    {
        public WebAppServiceConfigAccessor(IDatabaseAccessor databaseAccessor)
        {
        }

        public bool IsServiceMonitorEnabled()
        {
            return Config.ServiceMonitorEnabled;
        }

        public (bool productionError, bool debug) GetLogConfig()
        {
            var config = Config;
            return (config.ProductionErrorLogging, config.DebugLogging);
        }

        private static WebAppServiceConfig Config => JsonTableFile.Database.Rows<WebAppServiceConfig>().FirstOrDefault() ?? new WebAppServiceConfig();
    }
}
