using MelriTia.Alarm_Email;
using MelriTia.AppPoolInterface;
using MelriTia.DescriptorManager;
using MelriTia.ES_Interface;
using MelriTia.ES_Manager_Classes;
using MelriTia.PanelFileInterface;
using MelriTia.ServiceCordinators;
using MelriTia.ServiceMonitor;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models.FileSync;
using Reliable.BusinessDomains.Systems;
using Reliable.BusinessDomains.Users;
using Reliable.Communications.WCF.NavigationGroups.RenderingService;
using Reliable.Communications.WCF.NavigationTrees.TreeBuildingService;
using Reliable.Communications.WCF.Services;
using Reliable.CrossCuttingServices.Logging;
using Reliable.WebAppService.AlarmHistoryCleanup;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Reliable.WebView.Core.Legacy.PanelFile;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace MelriTia
{
    public class MelriTia : System.ServiceProcess.ServiceBase
    {
        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory = null;
        private readonly IUserInfoFactory userInfoFactory;

        private NavigationGroupsLiveDataServiceHost svcHostLiveDataNavGroups;
        private RenderingServiceHost svcHostGroupRendering;
        private TreeBuildingServiceHost svcHostTreeBuilding;

        private AlarmEmailManager alarmEmailManager;
        private AlarmHistoryCleanupManager alarmHistoryCleanupManager;
        private AutoBackupManager autoBackupManager;
        private ScheduledCleanupManager cleanupManager;
        private FileSyncManager fileSyncUpdate;
        private ScheduleReportManger scheduleReportManager;
        private CancellationTokenSource webAppTokenSource;
        private ServiceHost svcHost;
        private ServiceHost svcHostAppPool;
        private ServiceHost svcHostDescriptorManager;
        private ServiceMonitor.ServiceMonitor webViewServiceMonitor;

        private System.ComponentModel.IContainer components;
        private System.Diagnostics.EventLog eventLog1;

        public MelriTia
            (
            NavigationGroupsLiveDataServiceHost navigationGroupsLiveDataServiceHost,
            RenderingServiceHost groupRenderingServiceHost,
            TreeBuildingServiceHost treeBuildingServiceHost,
            ISystemJobConfigurationFactory systemJobConfigurationFactory,
            IUserInfoFactory userInfoFactory
            )
        {
            this.webAppTokenSource = new CancellationTokenSource();
            this.svcHost = null;
            this.autoBackupManager = null;
            this.cleanupManager = null;
            this.scheduleReportManager = null;
            this.webViewServiceMonitor = null;

            this.svcHostLiveDataNavGroups = navigationGroupsLiveDataServiceHost;
            this.svcHostGroupRendering = groupRenderingServiceHost;
            this.svcHostTreeBuilding = treeBuildingServiceHost;
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
            this.userInfoFactory = userInfoFactory;

            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            this.webAppTokenSource = new CancellationTokenSource();

            this.StartService();
        }

        protected override void OnStop()
        {
            webAppTokenSource.Cancel();
            if (this.svcHost != null)
            {
                this.svcHost.Close();
                this.svcHost = null;
            }

            if (this.svcHostAppPool != null)
            {
                this.svcHostAppPool.Close();
                this.svcHostAppPool = null;
            }

            if (this.svcHostDescriptorManager != null)
            {
                this.svcHostDescriptorManager.Close();
                this.svcHostDescriptorManager = null;
            }

            if (this.svcHostLiveDataNavGroups != null)
            {
                this.svcHostLiveDataNavGroups.Close();
                this.svcHostLiveDataNavGroups = null;
            }

            if (this.svcHostGroupRendering != null)
            {
                this.svcHostGroupRendering.Close();
                this.svcHostGroupRendering = null;
            }

            if (this.svcHostTreeBuilding != null)
            {
                this.svcHostTreeBuilding.Close();
                this.svcHostTreeBuilding = null;
            }

            if (this.autoBackupManager != null)
            {
                this.autoBackupManager.Close();
                this.autoBackupManager = null;
            }

            if (this.fileSyncUpdate != null)
            {
                this.fileSyncUpdate.Shutdown();
                this.fileSyncUpdate = null;
            }

            if (this.cleanupManager != null)
            {
                this.cleanupManager.Close();
                this.cleanupManager = null;
            }

            if (this.alarmEmailManager != null)
            {
                this.alarmEmailManager.Close();
                this.alarmEmailManager = null;
            }

            if (this.alarmHistoryCleanupManager != null)
            {
                this.alarmHistoryCleanupManager.Close();
                this.alarmHistoryCleanupManager = null;
            }
        }

        protected void StartService()
        {
            if (this.svcHost != null)
                this.svcHost.Close();

            this.svcHost = new ServiceHost(typeof(ESUtilities));
            this.svcHost.CloseTimeout = TimeSpan.FromSeconds(50);
            this.svcHost.Open();

            try
            {
                var directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                Task.Run(() => BugSplatReporter.SetUpBugSplat(Properties.Resource.BugSplatDatabase ?? "YOUR_BUGSPLAT_DATABASE", Properties.Resource.BugSplatVersion, directory)).ConfigureAwait(false);
            }
            catch (Exception) { }


            this.EventLog.EnableRaisingEvents = true;

            EnterpriseScheduleLogService enterpriseScheduleLogger = new EnterpriseScheduleLogService(this.EventLog);
            this.cleanupManager = new ScheduledCleanupManager(enterpriseScheduleLogger);
            this.scheduleReportManager = new ScheduleReportManger();

            if (this.svcHostAppPool != null)
                this.svcHostAppPool.Close();

            this.svcHostAppPool = new ServiceHost(typeof(AppPoolService));
            this.svcHostAppPool.CloseTimeout = TimeSpan.FromSeconds(50);
            this.svcHostAppPool.Open();

            this.svcHostDescriptorManager = new ServiceHost(typeof(DescriptorManager.DescriptorManager));
            this.svcHostDescriptorManager.CloseTimeout = TimeSpan.FromSeconds(50);
            this.svcHostDescriptorManager.Open();

            this.svcHostLiveDataNavGroups.Open();
            this.svcHostGroupRendering.Open();
            this.svcHostTreeBuilding.Open();

            this.autoBackupManager = new AutoBackupManager(new PanelFileUtilites(), systemJobConfigurationFactory);

            this.fileSyncUpdate = new FileSyncManager(systemJobConfigurationFactory, userInfoFactory);

            this.alarmEmailManager = new AlarmEmailManager(userInfoFactory);

            this.alarmHistoryCleanupManager = new AlarmHistoryCleanupManager();

            this.LaunchCommunicationServiceMonitor();
        }

        private void LaunchCommunicationServiceMonitor()
        {
            IServiceMonitorInput monitorInput = new WebViewServiceMonitorInput(this.EventLog, this.webAppTokenSource);

            this.webViewServiceMonitor = new ServiceMonitor.ServiceMonitor(monitorInput);
            this.webViewServiceMonitor.StartMonitoring();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.eventLog1 = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).BeginInit();
            this.ServiceName = "MelriTia";
            this.eventLog1.Log = "Application";
            this.eventLog1.Source = "MelriTia";
            ((System.ComponentModel.ISupportInitialize)(this.eventLog1)).EndInit();
        }
    }
}
