// Stand-in for the maker's Reliable.WebApp.BootStrapper.SystemConfiguration library: job settings read from the Systems table.
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.Systems;

namespace Reliable.WebApp.BootStrapper.SystemConfiguration
{
    /// <summary>Makes a system's job configuration from its row in the Systems table.</summary>
    public class SystemJobConfigurationFactory : ISystemJobConfigurationFactory
    {
        public SystemJobConfigurationFactory(IDatabaseAccessorProvider databaseAccessorProvider)
        {
        }

        /// <summary>Throws KeyNotFoundException when no system has that id.</summary>
        public SystemJobConfiguration GetJobConfiguration(int systemId)
        {
            var system = JsonTableFile.Database.Rows<Systems>().FirstOrDefault(row => row.Id == systemId)
                ?? throw new KeyNotFoundException("There is no system " + systemId + ".");
            return new SystemJobConfiguration
            {
                SystemId = system.Id,
                ImagesPath = system.ImagesPath,
                DescriptorsPath = system.DescriptorsPath,
                PointsReportsPath = system.PointsReportsPath,
                FileSyncPath = system.FileSyncPath,
            };
        }
    }
}
