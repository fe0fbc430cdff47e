// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule data access over the JSON stand-in database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules
{
    public enum EnterpriseSchedulerStatusEnum
    {
        Success,
        HasErrors
    }

    public class EnterpriseScheduleResult
    {
        public int SystemId { get; set; }
        public int Status { get; set; }
        public bool HasError { get; set; }
        public string Error { get; set; }
        public string ScheduleMne { get; set; }
        public string Label { get; set; }
        public int? BlockID { get; set; }
        public int? UserId { get; set; }
        public string IpAddress { get; set; }
        public string ChangeReason { get; set; }
        public JObject Data { get; set; }
    }

    public class ScheduleToCleanup
    {
        public int ScheduleId { get; set; }
        public int SystemId { get; set; }
        public string ScheduleMne { get; set; }
        public int EnterpriseScheduleId { get; set; }
        public string ProcessId { get; set; }
        public int TaskId { get; set; }
        public int DaysOfDormancy { get; set; }
        public int? UserId { get; set; }
        public string IpAddress { get; set; }
        public bool IsAutoCleanup { get; set; }
    }

    public static partial class EnterpriseSchedulerDBAccessor
    {
        public static List<EnterpriseScheduleResult> GetEnterpriseSchedTasks(string text, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static List<int> GetAllEnterpriseScheduleIds(IEnterpriseScheduleLogService logService)
        {
            return JsonTableFile.Database.Rows<EnterpriseSchedule>().Select(schedule => schedule.Id).ToList();
        }

        public static void ResetInvalidTimeValues(IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void UpdateLastCleaned(int id, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void UpdateControllerIndex(IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void CleanUpEmptyEvents(IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void CleanUpEmptyTimeEvents(IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static List<ScheduleToCleanup> PullSchedulesToCleanup(int id)
        {
            throw new NotImplementedException();
        }

        public static List<int> GetNonPendingESQueueItems(int id, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        /// <summary>The schedule ids in the enterprise schedule queue, grouped by enterprise schedule id.</summary>
        public static IEnumerable<IGrouping<int, int>> GetAllScheduleQueueItemsGroupedByEnterpriseScheduleId()
        {
            return JsonTableFile.Database.Rows<EnterpriseScheduleQueue>().GroupBy(item => item.EnterpriseScheduleId, item => item.ScheduleId).ToList();
        }

        public static List<CreateESSave> GetSchedulesInEnterprise(int id, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void AddSchedulesToCleanup(int id, string text, int id2, List<CreateESSave> items, int? id3, string text2, bool flag, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static int GetSystemIdFromSchedId(int id)
        {
            throw new NotImplementedException();
        }

        public static string GetScheduleMnemonicByScheduleId(int id)
        {
            throw new NotImplementedException();
        }

        public static List<int> GetScheduleIdsOnDevice(int id, string text)
        {
            throw new NotImplementedException();
        }

        public static List<CalendarsToDelete> GetCalendarsToDelete(int id)
        {
            throw new NotImplementedException();
        }

        public static void SetSchedulesPending(List<int> items, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static List<int> GetSystemIdsForEnterpriseSchedule(int id)
        {
            throw new NotImplementedException();
        }

        public static Schedule GetScheduleById(int id)
        {
            throw new NotImplementedException();
        }

        public static List<CalendarUpdateOperation> PullCalendarsToUpdate(int id)
        {
            throw new NotImplementedException();
        }

        public static void AssignCalendarMnemonics(string text, List<ScheduleEvent> items, int id, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static List<ScheduleEvent> GetCalendarEventsToCreateForSchedules(List<int> items, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static List<ScheduleEvent> GetCalendarEventsCreatedForSchedules(List<int> items, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void UpdateValidateSchedule(int id, EnterpriseScheduleResult enterpriseScheduleResult)
        {
            throw new NotImplementedException();
        }

        public static List<Events> GetEventsForSchedule(int id)
        {
            throw new NotImplementedException();
        }

        public static void DeleteCalendarForScheduleEvent(int id, int id2, int id3, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static void DeleteEvent(int id, int id2, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static void DeleteScheduleReportIfNotRun(int id, int id2, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static void RemoveDeletedCalendars(List<CalendarsToDelete> items)
        {
            throw new NotImplementedException();
        }

        public static bool ScheduleHasOldTerminatingRepeats(int id)
        {
            throw new NotImplementedException();
        }

        public static void SetEnterpriseScheduleQueueStatus(int id, int id2, int id3 = 0, int id4 = 0, StringBuilder stringBuilder = null)
        {
            throw new NotImplementedException();
        }

        public static void DeleteEnterpriseScheduleQueueEntry(int id, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static void NullCalendarsTerminatingRepeats(int id, int id2, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static ScheduleEvent GetScheduleEvent(int id, int id2, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static List<Calendar> GetCalendars(int id)
        {
            throw new NotImplementedException();
        }

        public static List<Calendar> GetNonProcessingCalendars(int id)
        {
            throw new NotImplementedException();
        }

        public static bool GetScheduleDateRangeSupport(int id)
        {
            throw new NotImplementedException();
        }

        public static void SetScheduleToPending(int id, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static void AddCalendarToUpdate(CalendarUpdateOperation calendarUpdateOperation, StringBuilder stringBuilder)
        {
            throw new NotImplementedException();
        }

        public static int GetEnterpriseScheduleDataType(int id)
        {
            throw new NotImplementedException();
        }

        public static EnterpriseSchedule GetEnterpriseScheduleById(int id)
        {
            throw new NotImplementedException();
        }
    }
}
