// Stand-in for the maker's navigation-group, rendering, tree-building, animation and descriptor libraries:
// types that Program.cs only registers with Autofac. Nothing calls their members.

namespace Reliable.WebView.DataPersistence.Logs
{
    public class ExceptionLogContext
    {
    }
}

namespace Reliable.WebApp.BootStrapper.Users
{
    using Reliable.BusinessDomains.Users;

    public class UserInfoFactory : IUserInfoFactory
    {
    }
}

namespace Reliable.BusinessDomains.Sites.Systems
{
    public interface ISitePathProvider
    {
    }
}

namespace Reliable.DataPersistence.Sites.Systems
{
    using Reliable.BusinessDomains.Sites.Systems;

    public class SitesSystemContext
    {
    }

    public class GetSystemIdsOnSite : ISitePathProvider
    {
    }
}

namespace Reliable.BusinessDomains.Animations
{
    public interface IAnimationPathProvider
    {
    }

    public interface IExceptionLogger
    {
    }
}

namespace Reliable.DataPersistence.Animations
{
    using Reliable.BusinessDomains.Animations;
    using Reliable.BusinessDomains.Animations.AnimationDetails;

    public class AnimationPathProvider : IAnimationPathProvider
    {
        public AnimationPathProvider(string animationDirectory)
        {
        }
    }

    public class AnimationFileReader : IAnimationModificationDetailsProvider
    {
    }
}

namespace Reliable.BusinessDomains.Animations.AnimationDetails
{
    public interface IAnimationDetailsProvider
    {
    }

    public interface IAnimationModificationDetailsProvider
    {
    }

    public class AnimationDetailsProvider : IAnimationDetailsProvider
    {
    }
}

namespace Reliable.CrossCuttingServices.FileSystemUtilities
{
    public interface IFileSystemReader
    {
    }

    public class FileSystemAccessor : IFileSystemReader
    {
    }
}

namespace Reliable.CrossCuttingServices.Json
{
    public interface IJsonDeserializer
    {
    }

    public interface IJsonConverter
    {
    }

    public class JsonConverter : IJsonDeserializer, IJsonConverter
    {
    }
}

namespace Reliable.CrossCuttingServices.HexColours
{
    public interface IHexColourFormatter
    {
    }

    public class HexColourFormatter : IHexColourFormatter
    {
    }
}

namespace Reliable.BusinessDomains.Descriptors
{
    using Reliable.BusinessDomains.NavigationGroups;

    public interface IDescriptorsAccessor
    {
    }

    public class DescriptorsProvider : INavigationGroupDescriptorsProvider
    {
    }
}

namespace Reliable.DataPersistence.Descriptors
{
    using Reliable.BusinessDomains.Descriptors;

    public class DescriptorsContextProvider
    {
    }

    public class DescriptorsContext
    {
    }

    public class DescriptorsAccessor : IDescriptorsAccessor
    {
    }
}

namespace Reliable.BusinessDomains.NavigationGroups
{
    public interface IExceptionLogger
    {
    }

    public interface INavigationGroupIdsProvider
    {
    }

    public interface IAnimationNodeConfigurationProvider
    {
    }

    public interface ITextNodeConfigurationProvider
    {
    }

    public interface INavigationGroupDescriptorsProvider
    {
    }
}

namespace Reliable.DataPersistence.NavigationGroups
{
    using Reliable.BusinessDomains.NavigationGroups;

    public interface INavigationGroupDatabaseContextProvider
    {
    }

    public class NavigationGroupDatabaseContextProvider : INavigationGroupDatabaseContextProvider
    {
    }

    public class NavigationGroupIdsProvider : INavigationGroupIdsProvider
    {
    }

    public class AnimationNodeQueries : IAnimationNodeConfigurationProvider
    {
    }

    public class TextNodeQueries : ITextNodeConfigurationProvider
    {
    }
}

namespace Reliable.BusinessDomains.NavigationGroupLiveData.DataCollection
{
    public class NavigationGroupLiveDataServiceManager
    {
    }

    public interface INavigationGroupLiveDataManagerFactory
    {
    }

    public class NavigationGroupLiveDataManagerFactory : INavigationGroupLiveDataManagerFactory
    {
    }

    public interface ISystemObjectRegistrar
    {
    }

    public class SystemObjectRegistrar : ISystemObjectRegistrar
    {
    }
}

namespace Reliable.BusinessDomains.NavigationGroupLiveData.DataConsumption
{
    public interface IRendererLiveDataProvider
    {
    }

    public class RendererLiveDataProvider : IRendererLiveDataProvider
    {
    }
}

namespace Reliable.BusinessDomains.SystemObjectProperties.ValueReading
{
    public interface IObjectSupportsValuesProvider
    {
    }

    public class ObjectSupportsValuesProvider : IObjectSupportsValuesProvider
    {
    }
}

namespace Reliable.BusinessDomains.SystemObjectProperties.MnemonicParsing
{
    public interface IMnemonicParser
    {
    }

    public class MnemonicParser : IMnemonicParser
    {
    }
}

namespace Reliable.BusinessDomains.NavigationGroups.RenderingService
{
    public class RendererManager
    {
    }

    public interface IGroupRendererFactory
    {
    }

    public class GroupRendererFactory : IGroupRendererFactory
    {
    }
}

namespace Reliable.Communications.WCF.Services
{
    public class NavigationGroupsLiveDataService
    {
    }
}

namespace Reliable.Communications.WCF.Proxies.NavigationGroups
{
    public interface INavigationGroupsLiveDataClientFactory
    {
    }

    public class NavigationGroupsLiveDataClientFactory : INavigationGroupsLiveDataClientFactory
    {
    }
}

namespace Reliable.Communications.WCF.NavigationGroups.RenderingService
{
    public class RenderingService
    {
    }
}

namespace Reliable.Communications.WCF.NavigationTrees.TreeBuildingService
{
    public class TreeBuildingService
    {
    }

    public interface ITreeBuildingServiceClientFactory
    {
    }

    public class TreeBuildingServiceClientFactory : ITreeBuildingServiceClientFactory
    {
    }
}

namespace Reliable.BusinessDomains.NavigationTrees
{
    public interface INavigationTreeUpdater
    {
    }

    public class NavigationTreeUpdater : INavigationTreeUpdater
    {
    }

    public interface ICachedNavigationTreeAccessor
    {
    }

    public interface INavigationTreeItemsProvider
    {
    }

    public interface INavigationTreeIdsProvider
    {
    }

    public interface ICachedTreeFactory
    {
    }

    public class CachedTreeFactory : ICachedTreeFactory
    {
    }
}

namespace Reliable.BusinessDomains.NavigationTrees.TreeBuildingService
{
    public class TreeBuilderManager
    {
    }

    public interface IMasterBuilderSessionFactory
    {
    }

    public class MasterBuilderSessionFactory : IMasterBuilderSessionFactory
    {
    }

    public interface IClientTreeBuildingItemsSource
    {
    }

    public class CachedClientTreeBuildingItemsSource : IClientTreeBuildingItemsSource
    {
    }
}

namespace Reliable.DataPersistence.NavigationTrees
{
    using Reliable.BusinessDomains.NavigationTrees;

    public interface INavigationTreesDatabaseContextProvider
    {
    }

    public class NavigationTreesDatabaseContextProvider : INavigationTreesDatabaseContextProvider
    {
    }

    public class NavigationTreesQueries : ICachedNavigationTreeAccessor, INavigationTreeItemsProvider, INavigationTreeIdsProvider
    {
    }
}
