// Stand-in for the maker's Reliable.BusinessDomains.Systems library: what a job needs to know about one system.

namespace Reliable.BusinessDomains.Systems
{
    /// <summary>One system's settings for the jobs run on it: its id and folders (from its Systems row).</summary>
    public class SystemJobConfiguration
    {
        public int SystemId { get; set; }
        public string ImagesPath { get; set; }
        public string DescriptorsPath { get; set; }
        public string PointsReportsPath { get; set; }
        public string FileSyncPath { get; set; }
    }

    public interface ISystemJobConfigurationFactory
    {
        SystemJobConfiguration GetJobConfiguration(int systemId);
    }
}
