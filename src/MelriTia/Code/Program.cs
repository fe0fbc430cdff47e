using Autofac;

using Reliable.WebApp.BootStrapper.SystemConfiguration;
using Reliable.BusinessDomains.Animations;
using Reliable.BusinessDomains.Animations.AnimationDetails;
using Reliable.BusinessDomains.Descriptors;
using Reliable.BusinessDomains.ExceptionLogging;
using Reliable.BusinessDomains.NavigationGroupLiveData.DataCollection;
using Reliable.BusinessDomains.NavigationGroupLiveData.DataConsumption;
using Reliable.BusinessDomains.NavigationGroups;
using Reliable.BusinessDomains.NavigationGroups.RenderingService;
using Reliable.BusinessDomains.NavigationTrees;
using Reliable.BusinessDomains.NavigationTrees.TreeBuildingService;
using Reliable.BusinessDomains.Sites.Systems;
using Reliable.BusinessDomains.SystemObjectProperties.MnemonicParsing;
using Reliable.BusinessDomains.SystemObjectProperties.ValueReading;
using Reliable.BusinessDomains.Systems;
using Reliable.BusinessDomains.Users;
using Reliable.Communications.WCF.NavigationGroups.RenderingService;
using Reliable.Communications.WCF.NavigationTrees.TreeBuildingService;
using Reliable.Communications.WCF.Proxies.NavigationGroups;
using Reliable.Communications.WCF.Services;
using Reliable.CrossCuttingServices.FileSystemUtilities;
using Reliable.CrossCuttingServices.HexColours;
using Reliable.CrossCuttingServices.Json;
using Reliable.DataPersistence.Animations;
using Reliable.DataPersistence.Descriptors;
using Reliable.DataPersistence.NavigationGroups;
using Reliable.DataPersistence.NavigationTrees;
using Reliable.DataPersistence.Sites.Systems;
using Reliable.WebApp.BootStrapper.Users;
using Reliable.WebView.DataPersistence.Logs;

using MelriTia.Service_Base;

using RCWebViewDBLibrary.Database_Accessors;

using System;
using System.IO;

namespace MelriTia
{
    public static class Program
    {
        public static void Main()
        {
            IContainer container = BuildContainer();

            MelriTiaBase rcWebServices = container.Resolve<MelriTiaBase>();
            rcWebServices.Run();
        }

        private static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<MelriTiaBase>();
            builder.RegisterType<MelriTia>();

            builder.RegisterType<DatabaseAccessor>().As<IDatabaseAccessor>().InstancePerDependency();
            builder.RegisterType<DatabaseAccessProvider>().As<IDatabaseAccessorProvider>().InstancePerDependency();

            builder.RegisterType<SystemJobConfigurationFactory>().As<ISystemJobConfigurationFactory>().InstancePerDependency();
            builder.RegisterType<UserInfoFactory>().As<IUserInfoFactory>().InstancePerDependency();

            RegisterAnimationDependencies(builder);
            RegisterDescriptorsDataPersistenceDependencies(builder);
            RegisterExceptionLoggingDependencies(builder);
            RegisterNavigationGroupDataPersistenceDependencies(builder);
            RegisterNavigationGroupLiveDataServiceDependencies(builder);
            RegisterNavigationGroupRenderingServiceDependencies(builder);
            RegisterNavigationTreeDependencies(builder);

            return builder.Build();
        }

        private static void RegisterAnimationDependencies(ContainerBuilder builder)
        {
            string animationDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uploads", "Animations");
            builder.Register(app => new AnimationPathProvider(animationDirectory)).As<IAnimationPathProvider>().SingleInstance();

            builder.RegisterType<AnimationDetailsProvider>().As<IAnimationDetailsProvider>().InstancePerDependency();
            builder.RegisterType<AnimationFileReader>().As<IAnimationModificationDetailsProvider>().InstancePerDependency();
            builder.RegisterType<FileSystemAccessor>().As<IFileSystemReader>().InstancePerDependency();
            builder.RegisterType<Reliable.BusinessDomains.ExceptionLogging.ExceptionLogger>().As<Reliable.BusinessDomains.Animations.IExceptionLogger>().InstancePerDependency();

            builder.RegisterType<JsonConverter>().As<IJsonDeserializer>().InstancePerDependency();
            builder.RegisterType<JsonConverter>().As<IJsonConverter>().InstancePerDependency();
        }

        private static void RegisterDescriptorsDataPersistenceDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<DescriptorsContextProvider>().InstancePerDependency();
            builder.RegisterType<DescriptorsAccessor>().As<IDescriptorsAccessor>().InstancePerDependency();
            builder.RegisterType<DescriptorsContext>().InstancePerDependency();
        }

        private static void RegisterExceptionLoggingDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<ExceptionLogAccessor>().As<IExceptionLogDataAccessor>().InstancePerDependency();
            builder.RegisterType<ExceptionLogContext>().InstancePerDependency();
        }

        private static void RegisterNavigationGroupDataPersistenceDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<NavigationGroupDatabaseContextProvider>().As<INavigationGroupDatabaseContextProvider>().InstancePerDependency();
            builder.RegisterType<NavigationGroupIdsProvider>().As<INavigationGroupIdsProvider>().InstancePerDependency();
            builder.RegisterType<AnimationNodeQueries>().As<IAnimationNodeConfigurationProvider>().InstancePerDependency();
            builder.RegisterType<TextNodeQueries>().As<ITextNodeConfigurationProvider>().InstancePerDependency();
            builder.RegisterType<HexColourFormatter>().As<IHexColourFormatter>().InstancePerDependency();
        }

        private static void RegisterNavigationGroupLiveDataServiceDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<NavigationGroupsLiveDataServiceHost>().InstancePerDependency();
            builder.RegisterType<NavigationGroupsLiveDataService>().InstancePerDependency();

            builder.RegisterType<NavigationGroupLiveDataServiceManager>().InstancePerDependency();
            builder.RegisterType<NavigationGroupLiveDataManagerFactory>().As<INavigationGroupLiveDataManagerFactory>().InstancePerDependency();
            builder.RegisterType<SystemObjectRegistrar>().As<ISystemObjectRegistrar>().InstancePerDependency();
            builder.RegisterType<ObjectSupportsValuesProvider>().As<IObjectSupportsValuesProvider>().InstancePerDependency();
            builder.RegisterType<MnemonicParser>().As<IMnemonicParser>().InstancePerDependency();

            builder.RegisterType<RendererLiveDataProvider>().As<IRendererLiveDataProvider>().InstancePerDependency();
            builder.RegisterType<NavigationGroupsLiveDataClientFactory>().As<INavigationGroupsLiveDataClientFactory>().InstancePerDependency();
        }

        private static void RegisterNavigationGroupRenderingServiceDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<RenderingServiceHost>().InstancePerDependency();
            builder.RegisterType<RenderingService>().InstancePerDependency();
            builder.RegisterType<RendererManager>().InstancePerDependency();
            builder.RegisterType<GroupRendererFactory>().As<IGroupRendererFactory>().InstancePerDependency();

            builder.RegisterType<NavigationGroupIdsProvider>().As<INavigationGroupIdsProvider>().InstancePerDependency();
            builder.RegisterType<RendererLiveDataProvider>().As<IRendererLiveDataProvider>().InstancePerDependency();
            builder.RegisterType<DescriptorsProvider>().As<INavigationGroupDescriptorsProvider>().InstancePerDependency();
            builder.RegisterType<Reliable.BusinessDomains.ExceptionLogging.ExceptionLogger>().As<Reliable.BusinessDomains.NavigationGroups.IExceptionLogger>().InstancePerDependency();
        }

        private static void RegisterNavigationTreeDependencies(ContainerBuilder builder)
        {
            builder.RegisterType<TreeBuildingService>().InstancePerDependency();
            builder.RegisterType<TreeBuildingServiceHost>().InstancePerDependency();
            builder.RegisterType<TreeBuilderManager>().InstancePerDependency();
            builder.RegisterType<SitesSystemContext>().InstancePerDependency();
            builder.RegisterType<NavigationTreesDatabaseContextProvider>().As<INavigationTreesDatabaseContextProvider>().InstancePerDependency();
            builder.RegisterType<GetSystemIdsOnSite>().As<ISitePathProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MasterBuilderSessionFactory>().As<IMasterBuilderSessionFactory>().InstancePerDependency();
            builder.RegisterType<NavigationTreeUpdater>().As<INavigationTreeUpdater>().InstancePerLifetimeScope();
            builder.RegisterType<NavigationTreesQueries>().As<ICachedNavigationTreeAccessor>().InstancePerLifetimeScope();
            builder.RegisterType<NavigationTreesQueries>().As<INavigationTreeItemsProvider>().InstancePerDependency();
            builder.RegisterType<NavigationTreesQueries>().As<INavigationTreeIdsProvider>().InstancePerDependency();

            builder.RegisterType<CachedClientTreeBuildingItemsSource>().As<IClientTreeBuildingItemsSource>().InstancePerDependency();
            builder.RegisterType<TreeBuildingServiceClientFactory>().As<ITreeBuildingServiceClientFactory>().InstancePerDependency();
            builder.RegisterType<CachedTreeFactory>().As<ICachedTreeFactory>().InstancePerDependency();
        }
    }
}
