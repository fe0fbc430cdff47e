

namespace Reliable.BusinessDomains.AlarmHistory.Cleanup
{
    public interface IAlarmHistoryDataAccessor
    {
        void CleanCompletedTaskReferences();
    }
}
