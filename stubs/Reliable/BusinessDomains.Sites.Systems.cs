// Stand-in for the maker's Reliable.BusinessDomains.Sites.Systems library: which systems belong to which site.
using System.Collections.Generic;
using System.Linq;

namespace Reliable.BusinessDomains.Sites.Systems
{
    public interface ISitesSystemMapping
    {
        IReadOnlyCollection<int> GetSystemIds(int siteId);
    }

    public interface ISiteConfigurationAccessor
    {
        /// <summary>The site of each system, by system id.</summary>
        IReadOnlyDictionary<int, int> GetSystemSites();
    }

    /// <summary>The systems of each site, from the site configuration.</summary>
    public class SiteSystemMappingProvider : ISitesSystemMapping
    {
        private readonly ISiteConfigurationAccessor siteConfigurationAccessor;

        public SiteSystemMappingProvider(ISiteConfigurationAccessor siteConfigurationAccessor)
        {
            this.siteConfigurationAccessor = siteConfigurationAccessor;
        }

        public IReadOnlyCollection<int> GetSystemIds(int siteId)
        {
            return siteConfigurationAccessor.GetSystemSites().Where(system => system.Value == siteId).Select(system => system.Key).ToList();
        }
    }
}
