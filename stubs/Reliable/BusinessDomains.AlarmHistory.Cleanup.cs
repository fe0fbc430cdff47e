// Stand-in for the maker's Reliable.BusinessDomains.AlarmHistory.Cleanup library: the alarm history data access.
using System;
using System.Collections.Generic;

namespace Reliable.BusinessDomains.AlarmHistory.Cleanup
{
    public interface IAlarmHistoryDataAccessor
    {
        void CleanCompletedTaskReferences();

        /// <summary>The sites whose alarm history is cleaned up automatically.</summary>
        List<AlarmHistoryCleanupSetting> GetAutomaticCleanupSettings();

        /// <summary>Deletes the alarm history of the systems from before a time; returns how many rows went.</summary>
        int DeleteAlarmHistory(IReadOnlyCollection<int> systemIds, DateTime olderThan);
    }

    /// <summary>A site's automatic alarm history clean-up (AlarmHistoryCleanupSetting table): keeps DaysToKeep days.</summary>
    public class AlarmHistoryCleanupSetting
    {
        public int SiteId { get; set; }
        public int DaysToKeep { get; set; }
    }
}
