using System;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.Sites.Systems;

namespace Reliable.DataPersistence.Sites.Systems
{
    public class SitesSystemDataPersistenceFactory
    {
        public ISiteConfigurationAccessor GetSiteConfigurationAccessor(IDatabaseAccessor databaseAccessor)
        {
            throw new NotImplementedException();
        }
    }
}
