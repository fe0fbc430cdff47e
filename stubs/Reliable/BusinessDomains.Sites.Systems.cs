

namespace Reliable.BusinessDomains.Sites.Systems
{
    public interface ISitesSystemMapping
    {
    }

    public interface ISiteConfigurationAccessor
    {
    }

    public class SiteSystemMappingProvider : ISitesSystemMapping
    {
        public SiteSystemMappingProvider(ISiteConfigurationAccessor siteConfigurationAccessor)
        {
        }
    }
}
