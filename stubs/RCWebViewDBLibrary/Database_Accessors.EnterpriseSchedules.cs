// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using System.Collections.Concurrent;
using System.Linq;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;

namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>A running enterprise schedule clean-up; deleted when it completes or is aborted.</summary>
    public class AsyncStatus
    {
        public string ProcessId { get; set; }
    }

    public static partial class GeneralDBAccessor
    {
        /// <summary>Throws when the clean-up process was aborted (its status deleted).</summary>
        public static void ExceptionIfAsyncStatusAborted(string processId)
        {
            if (JsonTableFile.Database.Rows<AsyncStatus>().All(status => status.ProcessId != processId))
            {
                throw new OperationCanceledException($"The clean up process {processId} was aborted.");
            }
        }
    }

    public static class EnterpriseSchedulesDBAccessor
    {
        public static ConcurrentDictionary<string, ScheduleUpdateResult> UpdateResultsInMemory { get; set; } = new ConcurrentDictionary<string, ScheduleUpdateResult>();

        public static EnterpriseSchedule GetEnterpriseScheduleByScheduleId(int scheduleId)
        {
            var schedule = JsonTableFile.Database.Rows<Schedule>().First(row => row.Id == scheduleId);
            return JsonTableFile.Database.Rows<EnterpriseSchedule>().First(row => row.Id == schedule.EnterpriseScheduleId);
        }
    }
}
