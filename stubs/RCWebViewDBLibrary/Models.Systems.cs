// Stand-in for the maker's RCWebViewDBLibrary models: systems, devices, users, backup preferences and service settings rows of the JSON stand-in database.
using System;
using Reliable.WebView.Core.Legacy.SystemTree;

namespace RCWebViewDBLibrary.Models
{
    /// <summary>An automatic backup of a system's panel files; Type is an AutoBackupQueryType.</summary>
    public class AutoNetworkBackupPreference
    {
        public int Id { get; set; }
        public int SystemId { get; set; }
        public bool Enabled { get; set; }
        public int Type { get; set; }
        public TimeSpan Time { get; set; }
        public DateTime? LastRan { get; set; }
        public int DayOfMonth { get; set; }
        public int DayOfWeek { get; set; }
        public string FilenamePrefix { get; set; }
    }

    /// <summary>A controller of a system, with the panel file type the system tree knows it by.</summary>
    public class Device
    {
        public int SystemId { get; set; }
        public int? BACnetDeviceNumber { get; set; }
        public PanelFileCompatibilityTypes PanelType { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public bool IsAdmin { get; set; }
    }

    /// <summary>A system (one network of controllers) and the folders of its files.</summary>
    public class Systems
    {
        public int Id { get; set; }
        public int SiteId { get; set; }
        public string Protocol { get; set; }
        public string ImagesPath { get; set; }
        public string DescriptorsPath { get; set; }
        public string PointsReportsPath { get; set; }
        public string FileSyncPath { get; set; }
    }

    /// <summary>The web app service's settings: whether the service monitor runs and which of its entries are logged.</summary>
    public class WebAppServiceConfig
    {
        public bool ServiceMonitorEnabled { get; set; }
        public bool ProductionErrorLogging { get; set; }
        public bool DebugLogging { get; set; }
    }
}
