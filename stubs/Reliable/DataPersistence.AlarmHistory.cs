// Stand-in for the maker's Reliable.DataPersistence.AlarmHistory library over the JSON stand-in database.
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.AlarmHistory.Cleanup;
using AlarmHistoryRow = RCWebViewDBLibrary.Models.AlarmHistory;

namespace Reliable.DataPersistence.AlarmHistory
{
    public class AlarmHistoryDataAccessorFactory
    {
        public AlarmHistoryDataAccessorFactory(IDatabaseAccessor databaseAccessor)
        {
        }

        public IAlarmHistoryDataAccessor GetAccessor()
        {
            return new AlarmHistoryDataAccessor();
        }
    }

    /// <summary>The alarm history tables.</summary>
    public class AlarmHistoryDataAccessor : IAlarmHistoryDataAccessor
    {
        /// <summary>Removes the alarm history clean-up tasks that have completed.</summary>
        public void CleanCompletedTaskReferences()
        {
            JsonTableFile.Database.Change<AlarmHistoryCleanupTask>(tasks => tasks.RemoveAll(task => task.Completed));
        }

        public List<AlarmHistoryCleanupSetting> GetAutomaticCleanupSettings()
        {
            return JsonTableFile.Database.Rows<AlarmHistoryCleanupSetting>();
        }

        public int DeleteAlarmHistory(IReadOnlyCollection<int> systemIds, DateTime olderThan)
        {
            int deleted = 0;
            JsonTableFile.Database.Change<AlarmHistoryRow>(rows => deleted = rows.RemoveAll(row => row.Date < olderThan && systemIds.Contains(row.SystemId)));
            return deleted;
        }
    }

    public class AlarmHistoryCleanupTask
    {
        public int Id { get; set; }
        public bool Completed { get; set; }
    }
}
