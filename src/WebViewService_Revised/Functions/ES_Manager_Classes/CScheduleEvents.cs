using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DaldaTo;
using Newtonsoft.Json;
using Reliable.CrossCuttingUtilities.Extensions;
using Reliable.WebView.Core.Legacy;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Calendar = RCWebViewDBLibrary.Models.Calendar;
using DailyEvent = RCWebViewDBLibrary.Models.Events;
using DateRange = RCWebViewDBLibrary.Models.CBACnetDateRange;
using EventTypes = RCWebViewDBLibrary.Models.CEventTypes;
using RC = RCWebViewDBLibrary.Models.RC_DT_VALTAGS;
using TimeVal = RCWebViewDBLibrary.Models.CBACnetTimeValues;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>The weekly and special events of one schedule, from the controller or from the database, for comparing the two.</summary>
    public class CScheduleEvents
    {
        /// <summary>The most bytes of a label the controller takes.</summary>
        private const int MaxLabelSize = 20;

        /// <summary>The special events, each described by its label, priority, time values and dates.</summary>
        private readonly List<string> specialEvents = new List<string>();

        /// <summary>Reads the events of a schedule as the controller holds them.</summary>
        /// <param name="schedule">The schedule read from the controller.</param>
        /// <param name="entId">The enterprise schedule identification number.</param>
        public CScheduleEvents(ref BACnetSched schedule, int entId)
        {
            WeeklyEvents = new CWeeklyEvents(schedule.WeeklyEvents, entId);
            var dataType = (RC)(LegacyDataAccessor.GetEnterpriseSchedule(entId).DataType ?? 0);

            foreach (var specialEvent in schedule.SpecialEvents ?? new SEventCollection())
            {
                var timeValues = specialEvent.TimeValues;
                specialEvents.Add(Describe(null, specialEvent.EventPriority, new TimeVal(ref timeValues, dataType), specialEvent.CalendarEntry,
                    specialEvent.CalendarReference, default(RC_BACNET_DATERANGE)));
            }

            foreach (var specialEvent in schedule.EnhancedSpecialEvents ?? new ESEventCollection())
            {
                var timeValues = specialEvent.TimeValues;
                specialEvents.Add(Describe(specialEvent.Label, specialEvent.EventPriority, new TimeVal(ref timeValues, dataType), specialEvent.CalendarEntry,
                    specialEvent.CalendarReference, specialEvent.DateRange));
            }
        }

        /// <summary>Reads the events of a schedule as the database holds them, as they are written to the controller: as
        /// enhanced special events (labelled, with date ranges where the controller takes them) unless its device is a
        /// third party (29) or offline (65535) one.</summary>
        /// <param name="eventsFromDatabase">The events of the schedule.</param>
        /// <param name="entId">The enterprise schedule identification number.</param>
        /// <param name="supportsDateRange">Whether the controller takes date range events.</param>
        /// <param name="scheduleId">The schedule identification number.</param>
        public CScheduleEvents(List<DailyEvent> eventsFromDatabase, int entId, bool supportsDateRange, int scheduleId)
        {
            WeeklyEvents = new CWeeklyEvents(eventsFromDatabase, entId);
            var dataType = (RC)(LegacyDataAccessor.GetEnterpriseSchedule(entId).DataType ?? 0);
            var schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);
            var deviceType = new Webview().GetBACnetDevice(schedule.SystemId.Value, int.Parse(Regex.Match(schedule.ScheduleBacnetMne, @"\d+").Value)).DeviceType;
            var enhanced = deviceType != 29 && deviceType != 65535;

            foreach (var singleEvent in eventsFromDatabase.Where(singleEvent => singleEvent.EventType != (int)EventTypes.Default))
            {
                var scheduleEvent = EnterpriseSchedulerDBAccessor.GetScheduleEvent(singleEvent.Id, scheduleId, null);
                var label = enhanced ? ("#" + singleEvent.Label).UTF8LimitLength(MaxLabelSize) : null;
                var priority = (byte)scheduleEvent.EventPriority;
                var timeValues = new TimeVal(singleEvent.Tvs, dataType);

                if (singleEvent.EventType != (int)EventTypes.DateRanges)
                {
                    specialEvents.Add(Describe(label, priority, timeValues, Entry(singleEvent), null, default(RC_BACNET_DATERANGE)));
                }
                else if (enhanced && supportsDateRange)
                {
                    var range = new DateRange(singleEvent.StartDate, singleEvent.EndDate, new StringBuilder()).DateRange;
                    foreach (var calendar in EnterpriseSchedulerDBAccessor.GetCalendars(scheduleEvent.Id))
                    {
                        specialEvents.Add(Describe(label, priority, timeValues, Entry(calendar), null, range));
                    }
                }
                else if (!string.IsNullOrEmpty(scheduleEvent.CalendarMne) && scheduleEvent.CalendarMne != "Processing")
                {
                    specialEvents.Add(Describe(label, priority, timeValues, null, scheduleEvent.CalendarMne, default(RC_BACNET_DATERANGE)));
                }
            }
        }

        /// <summary>The weekly events, Monday to Sunday.</summary>
        public CWeeklyEvents WeeklyEvents { get; }

        /// <summary>Whether both hold the same weekly events and the same special events in the same order.</summary>
        public bool Equals(CScheduleEvents events)
        {
            return WeeklyEvents.Equals(events.WeeklyEvents) && specialEvents.SequenceEqual(events.specialEvents);
        }

        private static string Describe(string label, byte priority, TimeVal timeValues, CalendarEntry entry, string calendarReference, RC_BACNET_DATERANGE dateRange)
        {
            return JsonConvert.SerializeObject(new
            {
                label,
                priority,
                timeValues = timeValues.List.Select(timeValue => timeValue.Time + "=" + timeValue.Value),
                entry,
                calendarReference,
                dateRange
            });
        }

        /// <summary>The calendar entry of a single date, date range or week and day event.</summary>
        private static CalendarEntry Entry(DailyEvent singleEvent)
        {
            switch (singleEvent.EventType)
            {
                case (int)EventTypes.Date:
                    return new CalendarEntry { Type = (byte)ECalendarTypes.Date, Date = Date(singleEvent.DateYear, singleEvent.DateMonth, singleEvent.DateDOM, singleEvent.DateDOW) };
                case (int)EventTypes.DateRange:
                    return new CalendarEntry
                    {
                        Type = (byte)ECalendarTypes.DateRange,
                        DateRange = new RC_BACNET_DATERANGE
                        {
                            StartDate = Date(singleEvent.DateRangeStartYear, singleEvent.DateRangeStartMonth, singleEvent.DateRangeStartDOM, singleEvent.DateRangeStartDOW),
                            EndDate = Date(singleEvent.DateRangeEndYear, singleEvent.DateRangeEndMonth, singleEvent.DateRangeEndDOM, singleEvent.DateRangeEndDOW)
                        }
                    };
                default:
                    return new CalendarEntry { Type = (byte)ECalendarTypes.WeekNDay, WeekNDay = WeekNDay(singleEvent.WeekNDayDOW, singleEvent.WeekNDayMonth, singleEvent.WeekNDayWOM) };
            }
        }

        /// <summary>The calendar entry of one date pattern of an event repeating over a date range.</summary>
        private static CalendarEntry Entry(Calendar calendar)
        {
            return calendar.EventType == (int)EventTypes.Date
                ? new CalendarEntry { Type = (byte)ECalendarTypes.Date, Date = Date(calendar.DateYear, calendar.DateMonth, calendar.DateDOM, calendar.DateDOW) }
                : new CalendarEntry { Type = (byte)ECalendarTypes.WeekNDay, WeekNDay = WeekNDay(calendar.WeekNDayDOW, calendar.WeekNDayMonth, calendar.WeekNDayWOM) };
        }

        private static RC_BACNET_DATE Date(int? year, int? month, int? dayOfMonth, int? dayOfWeek)
        {
            return new RC_BACNET_DATE { year = (byte)year, month = (byte)month, day_of_month = (byte)dayOfMonth, day_of_week = (byte)dayOfWeek };
        }

        private static RC_BACNET_WEEKNDAY WeekNDay(int? dayOfWeek, int? month, int? weekOfMonth)
        {
            return new RC_BACNET_WEEKNDAY { day_of_week = (byte)dayOfWeek, month = (byte)month, week_of_month = (byte)weekOfMonth };
        }
    }
}
