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
    /// <summary>The result of sending a schedule to its controller; the values are those of ScheduleManager.SaveTypes.</summary>
    public enum EnterpriseSchedulerStatusEnum
    {
        HasErrors = 0,
        Success = 1
    }

    /// <summary>The task that cleans up one schedule of a clean-up process (Status 510 while it waits).</summary>
    public class EnterpriseScheduleResult
    {
        public int Id { get; set; }
        public string ProcessId { get; set; }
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

    /// <summary>A schedule queued for clean-up.</summary>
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
        /// <summary>The status a queued schedule has while it is being sent.</summary>
        private const int PendingStatus = 202;

        private static JsonTableFile Db => JsonTableFile.Database;

        /// <summary>The tasks of a clean-up process; null for an unknown process.</summary>
        public static List<EnterpriseScheduleResult> GetEnterpriseSchedTasks(string processId, IEnterpriseScheduleLogService logService)
        {
            var tasks = Db.Rows<EnterpriseScheduleResult>().Where(task => task.ProcessId == processId).ToList();
            return tasks.Any() ? tasks : null;
        }

        public static List<int> GetAllEnterpriseScheduleIds(IEnterpriseScheduleLogService logService)
        {
            return Db.Rows<EnterpriseSchedule>().Select(schedule => schedule.Id).ToList();
        }

        /// <summary>Removes the time values whose time is no time of day.</summary>
        public static void ResetInvalidTimeValues(IEnterpriseScheduleLogService logService)
        {
            Db.Change<Events>(events => events.ForEach(row => row.EventTimeValues.RemoveAll(timeValue =>
                !TimeSpan.TryParse(timeValue.Time, out var time) || time < TimeSpan.Zero || time.Days > 0)));
        }

        public static void UpdateLastCleaned(int entId, IEnterpriseScheduleLogService logService)
        {
            Db.Change<EnterpriseSchedule>(schedules => schedules.Where(row => row.Id == entId).ToList().ForEach(row => row.LastCleaned = DateTime.Now));
        }

        /// <summary>Numbers the events of each schedule again from 0, in their order.</summary>
        public static void UpdateControllerIndex(IEnterpriseScheduleLogService logService)
        {
            Db.Change<ScheduleEvent>(rows =>
            {
                foreach (var schedule in rows.GroupBy(row => row.ScheduleId))
                {
                    var index = 0;
                    schedule.OrderBy(row => row.ControllerIndex).ThenBy(row => row.Id).ToList().ForEach(row => row.ControllerIndex = index++);
                }
            });
        }

        /// <summary>Deletes the events that no schedule holds any more.</summary>
        public static void CleanUpEmptyEvents(IEnterpriseScheduleLogService logService)
        {
            var held = Db.Rows<ScheduleEvent>().Select(row => row.EventId).ToList();
            Db.Change<Events>(events => events.RemoveAll(row => !held.Contains(row.Id)));
        }

        /// <summary>Deletes the time values that have no time.</summary>
        public static void CleanUpEmptyTimeEvents(IEnterpriseScheduleLogService logService)
        {
            Db.Change<Events>(events => events.ForEach(row => row.EventTimeValues.RemoveAll(timeValue => string.IsNullOrEmpty(timeValue.Time))));
        }

        /// <summary>Takes the first 20 schedules queued for clean-up of an enterprise schedule out of the queue.</summary>
        public static List<ScheduleToCleanup> PullSchedulesToCleanup(int entId)
        {
            return Pull<ScheduleToCleanup>(row => row.EnterpriseScheduleId == entId, 20);
        }

        /// <summary>The queued schedules of an enterprise schedule that are not being sent.</summary>
        public static List<int> GetNonPendingESQueueItems(int entId, IEnterpriseScheduleLogService logService)
        {
            return Db.Rows<EnterpriseScheduleQueue>().Where(item => item.EnterpriseScheduleId == entId && item.Status != PendingStatus)
                .Select(item => item.ScheduleId).Distinct().ToList();
        }

        /// <summary>The schedule ids in the enterprise schedule queue, grouped by enterprise schedule id.</summary>
        public static IEnumerable<IGrouping<int, int>> GetAllScheduleQueueItemsGroupedByEnterpriseScheduleId()
        {
            return Db.Rows<EnterpriseScheduleQueue>().GroupBy(item => item.EnterpriseScheduleId, item => item.ScheduleId).ToList();
        }

        public static List<CreateESSave> GetSchedulesInEnterprise(int entId, IEnterpriseScheduleLogService logService)
        {
            return Db.Rows<Schedule>().Where(row => row.EnterpriseScheduleId == entId).Select(row => new CreateESSave
            {
                ScheduleId = row.Id,
                SystemId = row.SystemId ?? 0,
                ScheduleMne = row.ScheduleBacnetMne,
                Label = row.Label
            }).ToList();
        }

        public static void AddSchedulesToCleanup(int entId, string processId, int daysOfDormancy, List<CreateESSave> schedules, int? userId, string ipAddress, bool isAutoCleanup, IEnterpriseScheduleLogService logService)
        {
            Db.Change<ScheduleToCleanup>(rows => rows.AddRange(schedules.Select(schedule => new ScheduleToCleanup
            {
                ScheduleId = schedule.ScheduleId,
                SystemId = schedule.SystemId,
                ScheduleMne = schedule.ScheduleMne,
                EnterpriseScheduleId = entId,
                ProcessId = processId,
                TaskId = schedule.TaskId,
                DaysOfDormancy = daysOfDormancy,
                UserId = userId,
                IpAddress = ipAddress,
                IsAutoCleanup = isAutoCleanup
            })));
        }

        public static int GetSystemIdFromSchedId(int scheduleId)
        {
            return GetScheduleById(scheduleId).SystemId.Value;
        }

        public static string GetScheduleMnemonicByScheduleId(int scheduleId)
        {
            return GetScheduleById(scheduleId).ScheduleBacnetMne;
        }

        /// <summary>The schedules of a system whose mnemonic starts with the device's schedule prefix (e.g. "1SCHED").</summary>
        public static List<int> GetScheduleIdsOnDevice(int systemId, string scheduleMnePrefix)
        {
            return Db.Rows<Schedule>().Where(row => row.SystemId == systemId && row.ScheduleBacnetMne.StartsWith(scheduleMnePrefix)).Select(row => row.Id).ToList();
        }

        public static List<CalendarsToDelete> GetCalendarsToDelete(int systemId)
        {
            return Db.Rows<CalendarsToDelete>().Where(row => row.SystemId == systemId).ToList();
        }

        public static void SetSchedulesPending(List<int> scheduleIds, IEnterpriseScheduleLogService logService)
        {
            SetQueueStatus(scheduleIds, PendingStatus, 0, 0);
        }

        public static List<int> GetSystemIdsForEnterpriseSchedule(int entId)
        {
            return Db.Rows<Schedule>().Where(row => row.EnterpriseScheduleId == entId && row.SystemId != null).Select(row => row.SystemId.Value).Distinct().ToList();
        }

        public static Schedule GetScheduleById(int scheduleId)
        {
            return Db.Rows<Schedule>().First(row => row.Id == scheduleId);
        }

        /// <summary>Takes the calendars of an enterprise schedule waiting to be written out of the table.</summary>
        public static List<CalendarUpdateOperation> PullCalendarsToUpdate(int entId)
        {
            return Pull<CalendarUpdateOperation>(row => row.EnterpriseScheduleId == entId, int.MaxValue);
        }

        public static void AssignCalendarMnemonics(string calendarMne, List<ScheduleEvent> scheduleEvents, int deviceInstance, IEnterpriseScheduleLogService logService)
        {
            var ids = scheduleEvents.Select(row => row.Id).ToList();
            Db.Change<ScheduleEvent>(rows => rows.Where(row => ids.Contains(row.Id)).ToList().ForEach(row => row.CalendarMne = calendarMne));
        }

        /// <summary>The schedule events that need a calendar object and have none, oldest first; they are marked as processing.</summary>
        public static List<ScheduleEvent> GetCalendarEventsToCreateForSchedules(List<int> scheduleIds, IEnterpriseScheduleLogService logService)
        {
            var events = CalendarEvents(scheduleIds).Where(pair => string.IsNullOrEmpty(pair.Item1.CalendarMne) && !pair.Item1.Processing
                && (pair.Item2.EndDate == null || pair.Item2.EndDate >= DateTime.Today)).OrderBy(pair => pair.Item2.StartDate).Select(pair => pair.Item1).ToList();
            var ids = events.Select(row => row.Id).ToList();
            Db.Change<ScheduleEvent>(rows => rows.Where(row => ids.Contains(row.Id)).ToList().ForEach(row => row.Processing = true));
            return events;
        }

        /// <summary>The schedule events whose calendar object was created.</summary>
        public static List<ScheduleEvent> GetCalendarEventsCreatedForSchedules(List<int> scheduleIds, IEnterpriseScheduleLogService logService)
        {
            return CalendarEvents(scheduleIds).Select(pair => pair.Item1).Where(row => HasCalendar(row.CalendarMne)).ToList();
        }

        /// <summary>Records the result of a clean-up task.</summary>
        public static void UpdateValidateSchedule(int taskId, EnterpriseScheduleResult result)
        {
            Db.Change<EnterpriseScheduleResult>(rows => rows.Where(row => row.Id == taskId).ToList().ForEach(row =>
            {
                row.SystemId = result.SystemId;
                row.Status = result.Status;
                row.HasError = result.HasError;
                row.Error = result.Error;
                row.Data = result.Data;
            }));
        }

        /// <summary>The events of a schedule, in the order of their controller index.</summary>
        public static List<Events> GetEventsForSchedule(int scheduleId)
        {
            var events = Db.Rows<Events>();
            return Db.Rows<ScheduleEvent>().Where(row => row.ScheduleId == scheduleId).OrderBy(row => row.ControllerIndex).ThenBy(row => row.Id)
                .Select(row => events.FirstOrDefault(singleEvent => singleEvent.Id == row.EventId)).Where(singleEvent => singleEvent != null).ToList();
        }

        /// <summary>Queues the calendar object of a schedule event for deletion.</summary>
        public static void DeleteCalendarForScheduleEvent(int systemId, int eventId, int scheduleId, StringBuilder logDetails)
        {
            var calendarMne = GetScheduleEvent(eventId, scheduleId, null)?.CalendarMne;
            if (HasCalendar(calendarMne))
            {
                Db.Insert(new CalendarsToDelete { CalendarMnemonic = calendarMne, SystemId = systemId });
                logDetails?.AppendLine($"Calendar {calendarMne} waits to be deleted.");
            }
        }

        /// <summary>Takes an event off a schedule, with its calendar entries; the event goes when no schedule holds it.</summary>
        public static void DeleteEvent(int scheduleId, int eventId, StringBuilder logDetails)
        {
            var scheduleEvent = GetScheduleEvent(eventId, scheduleId, null);
            Db.Change<Calendar>(rows => rows.RemoveAll(row => row.ScheduleEventId == scheduleEvent?.Id));
            Db.Change<ScheduleEvent>(rows => rows.RemoveAll(row => row.Id == scheduleEvent?.Id));
            if (Db.Rows<ScheduleEvent>().All(row => row.EventId != eventId))
            {
                Db.Change<Events>(rows => rows.RemoveAll(row => row.Id == eventId));
            }
            logDetails?.AppendLine($"Event {eventId} was deleted from schedule {scheduleId}.");
        }

        /// <summary>Deletes the reports of a deleted event that have no time entries yet.</summary>
        public static void DeleteScheduleReportIfNotRun(int scheduleId, int eventId, StringBuilder logDetails)
        {
            if (Db.Rows<Events>().All(row => row.Id != eventId))
            {
                var run = Db.Rows<ScheduleReportTimeEntry>().Select(entry => entry.ScheduleReportId).ToList();
                Db.Change<ScheduleReport>(rows => rows.RemoveAll(row => row.EventId == eventId && !run.Contains(row.Id)));
            }
        }

        public static void RemoveDeletedCalendars(List<CalendarsToDelete> calendars)
        {
            Db.Change<CalendarsToDelete>(rows => rows.RemoveAll(row => calendars.Any(calendar => calendar.SystemId == row.SystemId && calendar.CalendarMnemonic == row.CalendarMnemonic)));
        }

        /// <summary>Whether the schedule has events repeating over a date range that still use a calendar object.</summary>
        public static bool ScheduleHasOldTerminatingRepeats(int scheduleId)
        {
            return CalendarEvents(new List<int> { scheduleId }, true).Any(pair => HasCalendar(pair.Item1.CalendarMne));
        }

        public static void SetEnterpriseScheduleQueueStatus(int scheduleId, int status, int errorClass = 0, int errorReason = 0, StringBuilder logDetails = null)
        {
            SetQueueStatus(new List<int> { scheduleId }, status, errorClass, errorReason);
            logDetails?.AppendLine($"Enterprise schedule queue status of schedule {scheduleId} set to {status}.");
        }

        public static void DeleteEnterpriseScheduleQueueEntry(int scheduleId, StringBuilder logDetails)
        {
            Db.Change<EnterpriseScheduleQueue>(rows => rows.RemoveAll(row => row.ScheduleId == scheduleId));
            logDetails?.AppendLine($"Schedule {scheduleId} was removed from the enterprise schedule queue.");
        }

        /// <summary>Stops the schedule's events repeating over a date range from using calendar objects, which are queued for deletion.</summary>
        public static void NullCalendarsTerminatingRepeats(int scheduleId, int systemId, StringBuilder logDetails)
        {
            var ids = CalendarEvents(new List<int> { scheduleId }, true).Select(pair => pair.Item1).Where(row => HasCalendar(row.CalendarMne)).ToList();
            ids.Select(row => row.CalendarMne).Distinct().ToList().ForEach(mne => Db.Insert(new CalendarsToDelete { CalendarMnemonic = mne, SystemId = systemId }));
            Db.Change<ScheduleEvent>(rows => rows.Where(row => ids.Any(old => old.Id == row.Id)).ToList().ForEach(row => row.CalendarMne = null));
        }

        public static ScheduleEvent GetScheduleEvent(int eventId, int scheduleId, StringBuilder logDetails)
        {
            return Db.Rows<ScheduleEvent>().FirstOrDefault(row => row.EventId == eventId && row.ScheduleId == scheduleId);
        }

        public static List<Calendar> GetCalendars(int scheduleEventId)
        {
            return Db.Rows<Calendar>().Where(row => row.ScheduleEventId == scheduleEventId).ToList();
        }

        /// <summary>The calendar entries of a schedule event whose calendar object is not being created.</summary>
        public static List<Calendar> GetNonProcessingCalendars(int scheduleEventId)
        {
            var processing = Db.Rows<ScheduleEvent>().Any(row => row.Id == scheduleEventId && row.Processing);
            return processing ? new List<Calendar>() : GetCalendars(scheduleEventId);
        }

        public static bool GetScheduleDateRangeSupport(int scheduleId)
        {
            return GetScheduleById(scheduleId).SupportDateRange;
        }

        public static void SetScheduleToPending(int scheduleId, StringBuilder logDetails)
        {
            SetQueueStatus(new List<int> { scheduleId }, PendingStatus, 0, 0);
        }

        public static void AddCalendarToUpdate(CalendarUpdateOperation calendar, StringBuilder logDetails)
        {
            Db.Insert(calendar);
        }

        public static int GetEnterpriseScheduleDataType(int entId)
        {
            return GetEnterpriseScheduleById(entId).DataType ?? 0;
        }

        public static EnterpriseSchedule GetEnterpriseScheduleById(int entId)
        {
            return Db.Rows<EnterpriseSchedule>().First(row => row.Id == entId);
        }

        private static bool HasCalendar(string calendarMne)
        {
            return !string.IsNullOrEmpty(calendarMne) && calendarMne != "Processing";
        }

        /// <summary>The schedule events (with their events) of the schedules that repeat over a date range, of schedules
        /// that write them with calendar objects (or, with <paramref name="dateRangeSupport"/>, of those that no longer need to).</summary>
        private static List<Tuple<ScheduleEvent, Events>> CalendarEvents(List<int> scheduleIds, bool dateRangeSupport = false)
        {
            var schedules = Db.Rows<Schedule>().Where(row => scheduleIds.Contains(row.Id) && row.SupportDateRange == dateRangeSupport).Select(row => row.Id).ToList();
            var events = Db.Rows<Events>().Where(row => row.EventType == (int)CEventTypes.DateRanges).ToList();
            return Db.Rows<ScheduleEvent>().Where(row => schedules.Contains(row.ScheduleId))
                .Select(row => Tuple.Create(row, events.FirstOrDefault(singleEvent => singleEvent.Id == row.EventId))).Where(pair => pair.Item2 != null).ToList();
        }

        /// <summary>Takes up to <paramref name="count"/> matching rows out of their table; the file is written only when there are some.</summary>
        private static List<T> Pull<T>(Func<T, bool> match, int count)
        {
            var pulled = new List<T>();
            if (Db.Rows<T>().Any(match))
            {
                Db.Change<T>(rows =>
                {
                    pulled = rows.Where(match).Take(count).ToList();
                    rows.RemoveAll(pulled.Contains);
                });
            }
            return pulled;
        }

        private static void SetQueueStatus(List<int> scheduleIds, int status, int errorClass, int errorReason)
        {
            Db.Change<EnterpriseScheduleQueue>(rows => rows.Where(row => scheduleIds.Contains(row.ScheduleId)).ToList().ForEach(row =>
            {
                row.Status = status;
                row.ErrorClass = errorClass;
                row.ErrorReason = errorReason;
            }));
        }
    }
}
