

namespace Reliable.BusinessDomains.Systems
{
    public class SystemJobConfiguration
    {
    }

    public interface ISystemJobConfigurationFactory
    {
        SystemJobConfiguration GetJobConfiguration(int id);
    }
}
