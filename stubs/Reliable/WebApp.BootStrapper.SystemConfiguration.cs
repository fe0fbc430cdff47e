using System;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.Systems;

namespace Reliable.WebApp.BootStrapper.SystemConfiguration
{
    public class SystemJobConfigurationFactory : ISystemJobConfigurationFactory
    {
        public SystemJobConfigurationFactory(IDatabaseAccessorProvider databaseAccessorProvider)
        {
        }

        public SystemJobConfiguration GetJobConfiguration(int id)
        {
            throw new NotImplementedException();
        }
    }
}
