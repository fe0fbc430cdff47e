

namespace Reliable.CrossCuttingServices
{
    public enum AutoBackupQueryType
    {
        Daily,
        Weekly,
        Monthly
    }
}
