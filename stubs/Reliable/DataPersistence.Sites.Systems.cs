// Stand-in for the maker's Reliable.DataPersistence.Sites.Systems library: the site configuration over the Systems table.
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.Sites.Systems;

namespace Reliable.DataPersistence.Sites.Systems
{
    public class SitesSystemDataPersistenceFactory
    {
        public ISiteConfigurationAccessor GetSiteConfigurationAccessor(IDatabaseAccessor databaseAccessor)
        {
            return new SiteConfigurationAccessor();
        }
    }

    /// <summary>The site configuration: the SiteId of each row of the Systems table.</summary>
    public class SiteConfigurationAccessor : ISiteConfigurationAccessor
    {
        public IReadOnlyDictionary<int, int> GetSystemSites()
        {
            return JsonTableFile.Database.Rows<RCWebViewDBLibrary.Models.Systems>().ToDictionary(system => system.Id, system => system.SiteId);
        }
    }
}
