// Stand-in for the maker's Reliable.WebView.Core.Legacy data access over the JSON stand-in database.
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace Reliable.WebView.Core.Legacy
{
    public static class LegacyDataAccessor
    {
        public static void InsertException(Exception exception)
        {
            GeneralDBAccessor.InsertException(exception);
        }

        public static EnterpriseSchedule GetEnterpriseSchedule(int entId)
        {
            return JsonTableFile.Database.Rows<EnterpriseSchedule>().FirstOrDefault(row => row.Id == entId);
        }

        /// <summary>Deletes the status of a clean-up process (it completed or was aborted); false when it was gone already.</summary>
        public static bool DeleteAsyncStatus(string processId, IEnterpriseScheduleLogService logService)
        {
            var deleted = 0;
            JsonTableFile.Database.Change<AsyncStatus>(statuses => deleted = statuses.RemoveAll(status => status.ProcessId == processId));
            return deleted > 0;
        }

        /// <summary>Marks every schedule event as no longer being processed.</summary>
        public static void ResetAllProcessingScheduleEvents(IEnterpriseScheduleLogService logService)
        {
            JsonTableFile.Database.Change<ScheduleEvent>(events => events.ForEach(scheduleEvent => scheduleEvent.Processing = false));
        }

        /// <summary>Records a clean-up process and a waiting task for each of its schedules (the TaskId of each).</summary>
        public static void CreateAsynStatus(ref List<CreateESSave> schedules, string processId, int? userId, string ipAddress, string changeReason, IEnterpriseScheduleLogService logService)
        {
            JsonTableFile.Database.Insert(new AsyncStatus { ProcessId = processId });
            foreach (var schedule in schedules)
            {
                schedule.TaskId = JsonTableFile.Database.Insert(new EnterpriseScheduleResult
                {
                    ProcessId = processId,
                    SystemId = schedule.SystemId,
                    ScheduleMne = schedule.ScheduleMne,
                    Label = schedule.Label,
                    Status = 510,
                    UserId = userId,
                    IpAddress = ipAddress,
                    ChangeReason = changeReason
                });
            }
        }

        /// <summary>Marks schedule events as no longer being processed.</summary>
        public static void UpdateRemoveProcessingScheduleEvents(IEnumerable<ScheduleEvent> scheduleEvents, IEnterpriseScheduleLogService logService)
        {
            var ids = scheduleEvents.Select(scheduleEvent => scheduleEvent.Id).ToList();
            JsonTableFile.Database.Change<ScheduleEvent>(rows => rows.Where(row => ids.Contains(row.Id)).ToList().ForEach(row => row.Processing = false));
        }
    }
}
