/*
 * Routes per-system notifications to per-system workers that are created on first use and kept in
 * static maps, so every instance shares one cache and one lock. The first call for a system id
 * loads that system's job configuration from the database and builds a SystemDescriptorManager or
 * a FileSyncSystem. Later calls for the same id reuse that worker. Descriptor and points-report
 * calls log any exception to the database instead of throwing, while UpdateFileSyncFolder lets
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using Reliable.BusinessDomains.Systems;
using Reliable.WebApp.BootStrapper.SystemConfiguration;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.FileSync;

namespace MelriTia.DescriptorManager
{
    public class DescriptorManager : IDescriptorManager
    {
        /// <summary>
        /// A single lock guards both maps. Work for one system therefore blocks calls for all other
        /// systems while it runs, including the configuration load.
        /// </summary>
        static readonly object locker = new object();
        static readonly Dictionary<int, FileSyncSystem> systemMap = new Dictionary<int, FileSyncSystem>();
        static readonly Dictionary<int, SystemDescriptorManager> systemsDescriptorManagerMap = new Dictionary<int, SystemDescriptorManager>();

        public void DescriptorsChanged(int systemId)
        {
            try
            {
                lock (locker)
                {
                    if (!systemsDescriptorManagerMap.ContainsKey(systemId))
                    {
                        ISystemJobConfigurationFactory configFactory = new SystemJobConfigurationFactory( new DatabaseAccessProvider() );
                        // If loading the configuration or building the manager throws, nothing is
                        // added, so the next call for this system retries the load.
                        systemsDescriptorManagerMap.Add(systemId, new SystemDescriptorManager( configFactory.GetJobConfiguration(systemId) ));
                    }
                    systemsDescriptorManagerMap[systemId].DescriptorsChanged();
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        public void PointsReportChanged(int systemId)
        {
            try
            {
                lock (locker)
                {
                    if (!systemsDescriptorManagerMap.ContainsKey(systemId))
                    {
                        ISystemJobConfigurationFactory configFactory = new SystemJobConfigurationFactory( new DatabaseAccessProvider() );
                        systemsDescriptorManagerMap.Add(systemId, new SystemDescriptorManager( configFactory.GetJobConfiguration(systemId) ));
                    }
                    systemsDescriptorManagerMap[systemId].PointsReportChanged();
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        public void UpdateFileSyncFolder(int systemId, bool async = false)
        {
            lock (locker)
            {
                if (!systemMap.ContainsKey(systemId))
                {
                    ISystemJobConfigurationFactory configFactory = new SystemJobConfigurationFactory(new DatabaseAccessProvider());
                    systemMap[systemId] = new FileSyncSystem( configFactory.GetJobConfiguration(systemId) );
                }
                // The update runs while the shared lock is held; what async changes is decided
                // inside FileSyncSystem.
                systemMap[systemId].UpdateFileSync(async);
            }
        }
    }
}
