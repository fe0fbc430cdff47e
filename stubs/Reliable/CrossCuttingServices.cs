// Stand-in for the maker's Reliable.CrossCuttingServices shared enums.

namespace Reliable.CrossCuttingServices
{
    /// <summary>How often an automatic backup runs: the AutoNetworkBackupPreference's Type column.</summary>
    public enum AutoBackupQueryType
    {
        Daily,
        Weekly,
        Monthly
    }
}
