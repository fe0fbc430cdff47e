/*
 * Fills in time entries for one schedule report from one event's time values.
 * CreateCompletedEventReports sorts the event's times, walks today and then yesterday, and asks
 * the event's date rule for the last start date relative to each day. For each date found,
 * IterateEventsForDay turns consecutive start/end pairs into blocks. CreateTimeEntry stores a
 * block only if it is not already recorded and does not begin before the report's creation date,
 * pricing it with GetScheduleReportCost. Failures are written to the exception log and swallowed
 * at each level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;

namespace MelriTia.ES_Manager_Classes
{
    public class ScheduleReportCreation
    {
        readonly int eventId;
        readonly int scheduleReportId;

        public ScheduleReportCreation(int eventId, int scheduleReportId)
        {
            this.scheduleReportId = scheduleReportId;
            this.eventId = eventId;
        }

        public void CreateCompletedEventReports(AdminConfigDataContext db)
        {
            try
            {
                var scheduleEvent = db.Events.FirstOrDefault(evt => evt.Id == eventId);
                // Times are read as start/end pairs, so at least two values are needed; an event
                // with a single value produces no entries.
                if (scheduleEvent != null && scheduleEvent.Tvs.List.Count > 1)
                {
                    CBACnetTimeValues tvs = new CBACnetTimeValues(scheduleEvent.Tvs);
                    tvs.List.Sort(CBACnetTimeValues.TimeValueCompare);
                    // Starts at midnight today. The cutoff one day earlier makes the loop run
                    // exactly twice, once for today and once for yesterday.
                    DateTime iteratorDay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    DateTime anaylitcsCutoff = iteratorDay.AddDays(-1.0);
                    while (iteratorDay >= anaylitcsCutoff)
                    {
                        // Both reference days can map to the same start date; the existence check
                        // in CreateTimeEntry skips the repeated blocks.
                        DateTime? lastRunTime = GetLastScheduleReportStartTime(scheduleEvent, iteratorDay);
                        if (lastRunTime.HasValue)
                        {
                            IterateEventsForDay(lastRunTime.Value, db, tvs);
                        }

                        iteratorDay = iteratorDay.AddDays(-1);
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        private void CreateTimeEntry(AdminConfigDataContext db, DateTime day, TimeSpan startTime, TimeSpan endTime)
        {
            try
            {
                // Matching on report, date, start and end makes repeated runs idempotent, because
                // a block already stored is skipped.
                var timeEntryExists = db.ScheduleReportTimeEntries.Any(scheduleReportTimeEntry =>
                    scheduleReportTimeEntry.ScheduleReportId == scheduleReportId &&
                    scheduleReportTimeEntry.EventDate == day && scheduleReportTimeEntry.EventStartTime == startTime &&
                    scheduleReportTimeEntry.EventEndTime == endTime);
                if (!timeEntryExists)
                {
                    var scheduleReport =
                        db.ScheduleReports.FirstOrDefault(sr => sr.Id == scheduleReportId);
                    // Example: an 08:00 block on a day before the report was created gives a time
                    // earlier than CreationDate, so it is not stored.
                    var timeToInsert = day + startTime;
                    if (scheduleReport != null && timeToInsert >= scheduleReport.CreationDate)
                    {
                        // Example: 08:00 to 17:30 gives 9.5 hours.
                        var totalHours = endTime - startTime;
                        var entry = new ScheduleReportTimeEntry
                        {
                            ScheduleReportId = scheduleReportId,
                            EventDate = day,
                            EventStartTime = startTime,
                            EventEndTime = endTime,
                            TotalHours = totalHours.TotalHours,
                            Cost = GetScheduleReportCost(scheduleReport, startTime)
                        };
                        db.ScheduleReportTimeEntries.InsertOnSubmit(entry);
                        // Changes are submitted for each entry, so entries saved before a later
                        // failure stay saved.
                        db.ScheduleReportTimeEntries.Context.SubmitChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }

        private DateTime? GetLastScheduleReportStartTime(Events evt, DateTime reference)
        {
            DateTime? dt = null;
            // EventType is cast to the date-rule kind. A value outside the four cases leaves the
            // result null, and that day is skipped.
            var dateType = (CRepeat.BACNET_DATE_TYPE)evt.EventType;
            switch (dateType)
            {
                case CRepeat.BACNET_DATE_TYPE.SINGLE:
                    var singleDate = new CBACnetDate(evt);
                    dt = singleDate.GetLastStartDateFrom(reference);
                    break;
                case CRepeat.BACNET_DATE_TYPE.RANGE:
                    var range = new CBACnetDateRange(evt);
                    dt = range.GetLastStartDateFrom(reference);
                    break;
                case CRepeat.BACNET_DATE_TYPE.WEEK_N_DAY:
                    var weeknday = new CBACnetWeekNDay(evt);
                    dt = weeknday.GetLastStartDateFrom(reference);
                    break;
                case CRepeat.BACNET_DATE_TYPE.CALENDAR:
                    var calendar = new CBACnetCalendar(evt, false);
                    dt = calendar.GetLastStartDateFrom(reference);
                    break;
            }

            return dt;
        }


        /// <summary>
        /// Prices one block. It sums the hours of every time-value pair whose start matches
        /// blockStart to the minute, then multiplies by the report rate. It opens its own database
        /// context instead of using the caller's.
        /// </summary>
        private double? GetScheduleReportCost(ScheduleReport schedReport, TimeSpan blockStart)
        {
            double? cost = 0.0;
            double? totalHours = 0.0;
            using (var db = new DatabaseAccessProvider().Get().Database)
            {
                var scheduleEvent = db.Events.Where(evt => evt.Id == schedReport.EventId).FirstOrDefault();
                var dataType = db.EnterpriseSchedules.Where(enterpriseSchedule =>
                    enterpriseSchedule.Id == schedReport.EnterpriseScheduleId).Select(enterpriseSchedule => enterpriseSchedule.DataType).FirstOrDefault() ?? 0;
                if (scheduleEvent != null)
                {
                    var tvs = scheduleEvent.EventTimeValues.ToList();
                    tvs.Sort((tv1, tv2) => CBACnetTimeValues.TimeValueCompare(new CBACnetTimeValue(tv1), new CBACnetTimeValue(tv2)));
                    EventTimeValue start = null, end = null;
                    var startArray = new string[] { };
                    var endArray = new string[] { };
                    TimeSpan startTime = new TimeSpan(0, 0, 0);
                    TimeSpan endTime = new TimeSpan(0, 0, 0);
                    // Even indexes are read as starts and the next index as the end. When the data
                    // type is 9, a pair whose start value is 0 is skipped.
                    for (var i = 0; i < tvs.Count; i = i + 2)
                    {
                        if (dataType == 9)
                        {
                            if ((Convert.ToInt32(tvs[i].Value) == 0))
                            {
                                continue;
                            }
                        }
                        start = tvs[i];
                        end = tvs[i + 1];
                        // Only hours and minutes are parsed here, so any seconds in the stored
                        // time are ignored.
                        startArray = start.Time.Split(':');
                        endArray = end.Time.Split(':');
                        startTime = new TimeSpan(Convert.ToInt32(startArray[0]), Convert.ToInt32(startArray[1]), 0);
                        endTime = new TimeSpan(Convert.ToInt32(endArray[0]), Convert.ToInt32(endArray[1]), 0);
                        // Example: blockStart 08:00:30 is compared as 08:00, so a pair 08:00–12:00
                        // matches and adds 4 hours, while a pair 13:00–17:00 is skipped.
                        if (startTime != new TimeSpan(blockStart.Hours, blockStart.Minutes, 0))
                        {
                            continue;
                        }
                        totalHours = totalHours + (endTime - startTime).TotalHours;
                    }

                    // Example: 4 hours at a rate of 2.5 gives 10.0. A null rate makes the cost
                    // null.
                    cost = cost + totalHours * schedReport.Rate;
                }
            }
            return cost;
        }

        private void IterateEventsForDay(DateTime day, AdminConfigDataContext db, CBACnetTimeValues tvs)
        {
            try
            {
                // Walks the pairs backwards from the last end, with index i as the end and i-1 as
                // the start. Time strings may carry an optional seconds part.
                for (var i = tvs.List.Count - 1; i >= 0; i = i - 2)
                {
                    var startArray = tvs.List[i - 1].Time.Split(':');
                    var endArray = tvs.List[i].Time.Split(':');
                    var startTimeSec = startArray.Length == 2 ? 0 : Convert.ToInt32(startArray[2]);
                    var endTimeSec = endArray.Length == 2 ? 0 : Convert.ToInt32(endArray[2]);
                    var startTime = new TimeSpan(Convert.ToInt32(startArray[0]), Convert.ToInt32(startArray[1]),
                        startTimeSec);
                    var endTime = new TimeSpan(Convert.ToInt32(endArray[0]), Convert.ToInt32(endArray[1]), endTimeSec);
                    var blockTime = day + endTime;
                    // Only blocks whose end has already passed on the given day are recorded, so a
                    // block still running today is left for a later run.
                    if (DateTime.Now >= blockTime)
                    {
                        CreateTimeEntry(db, day, startTime, endTime);
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
            }
        }
    }
}
