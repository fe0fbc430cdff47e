// Stand-in for the maker's RCWebViewDBLibrary models: the BACnet date patterns of events (single date, date range, week-n-day, calendar).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaldaTo;

namespace RCWebViewDBLibrary.Models
{
    /// <summary>The repetition of an event, by the date pattern of its EventType.</summary>
    public class CRepeat
    {
        private readonly Func<DateTime, DateTime?> lastStartDateFrom;

        public CRepeat(Events events)
        {
            switch ((BACNET_DATE_TYPE)events.EventType)
            {
                case BACNET_DATE_TYPE.SINGLE:
                    lastStartDateFrom = new CBACnetDate(events).GetLastStartDateFrom;
                    break;
                case BACNET_DATE_TYPE.RANGE:
                    lastStartDateFrom = new CBACnetDateRange(events).GetLastStartDateFrom;
                    break;
                case BACNET_DATE_TYPE.WEEK_N_DAY:
                    lastStartDateFrom = new CBACnetWeekNDay(events).GetLastStartDateFrom;
                    break;
                case BACNET_DATE_TYPE.CALENDAR:
                    lastStartDateFrom = new CBACnetCalendar(events, true).GetLastStartDateFrom;
                    break;
            }
        }

        /// <summary>Whether the event falls on a day from start to end; weekly (default) events always do.</summary>
        public bool EventInViewRange(DateTime start, DateTime end)
        {
            return lastStartDateFrom == null || lastStartDateFrom(end) >= start.Date;
        }

        /// <summary>The date patterns, numbered as CEventTypes in Events.EventType (0, the weekly default events, has none).</summary>
        public enum BACNET_DATE_TYPE
        {
            SINGLE = 1,
            RANGE = 2,
            CALENDAR = 3,
            WEEK_N_DAY = 4
        }
    }

    /// <summary>A single BACnet date (year since 1900, month, day of month, day of week 1 = Monday; 255 for any).</summary>
    public class CBACnetDate
    {
        private readonly RC_BACNET_DATE date;

        public CBACnetDate(Events events)
        {
            date = BACnetDays.Date(events.DateYear, events.DateMonth, events.DateDOM, events.DateDOW);
        }

        /// <summary>The last day on or before the reference that the date matches.</summary>
        public DateTime? GetLastStartDateFrom(DateTime reference)
        {
            return BACnetDays.LastMatch(reference, BACnetDays.LastDayOfYear(date.year), day => BACnetDays.Matches(date, day));
        }
    }

    /// <summary>A BACnet date range: every day from the start date to the end date.</summary>
    public class CBACnetDateRange
    {
        public CBACnetDateRange(Events events)
        {
            DateRange = new RC_BACNET_DATERANGE
            {
                StartDate = BACnetDays.Date(events.DateRangeStartYear, events.DateRangeStartMonth, events.DateRangeStartDOM, events.DateRangeStartDOW),
                EndDate = BACnetDays.Date(events.DateRangeEndYear, events.DateRangeEndMonth, events.DateRangeEndDOM, events.DateRangeEndDOW)
            };
        }

        /// <summary>The range of two dates; a missing date is all wildcards (no bound).</summary>
        public CBACnetDateRange(DateTime? startDate, DateTime? endDate, StringBuilder logDetails)
        {
            DateRange = new RC_BACNET_DATERANGE { StartDate = BACnetDays.Date(startDate), EndDate = BACnetDays.Date(endDate) };
            logDetails.AppendLine(string.Format("Date Range : {0:yyyy-MM-dd} to {1:yyyy-MM-dd}", startDate, endDate));
        }

        public RC_BACNET_DATERANGE DateRange { get; }

        /// <summary>The last day of the range on or before the reference.</summary>
        public DateTime? GetLastStartDateFrom(DateTime reference)
        {
            var range = DateRange;
            return BACnetDays.LastMatch(reference, BACnetDays.LastDayOfYear(range.EndDate.year),
                day => BACnetDays.Compare(range.StartDate, day) <= 0 && BACnetDays.Compare(range.EndDate, day) >= 0);
        }
    }

    /// <summary>A BACnet week-n-day: month (13 odd, 14 even), week of month (1-5, 6 the last seven days), day of week; 255 for any.</summary>
    public class CBACnetWeekNDay
    {
        private readonly RC_BACNET_WEEKNDAY weekNDay;

        public CBACnetWeekNDay(Events events)
        {
            weekNDay = BACnetDays.WeekNDay(events.WeekNDayMonth, events.WeekNDayWOM, events.WeekNDayDOW);
        }

        /// <summary>The last day on or before the reference that the week-n-day matches.</summary>
        public DateTime? GetLastStartDateFrom(DateTime reference)
        {
            return BACnetDays.LastMatch(reference, DateTime.MaxValue.Date, day => BACnetDays.Matches(weekNDay, day));
        }
    }

    /// <summary>
    /// A terminating repeat: the days from the event's StartDate to its EndDate that match one of its calendar entries
    /// (Calendar rows of the event's schedule events), or every day of that range when rangeOnly.
    /// </summary>
    public class CBACnetCalendar
    {
        private readonly Events events;
        private readonly List<Calendar> calendars;

        public CBACnetCalendar(Events events, bool rangeOnly)
        {
            this.events = events;
            if (!rangeOnly)
            {
                var scheduleEventIds = JsonTableFile.Database.Rows<ScheduleEvent>().Where(scheduleEvent => scheduleEvent.EventId == events.Id).Select(scheduleEvent => scheduleEvent.Id).ToList();
                calendars = JsonTableFile.Database.Rows<Calendar>().Where(row => scheduleEventIds.Contains(row.ScheduleEventId)).ToList();
            }
        }

        /// <summary>The last day of the repeat on or before the reference.</summary>
        public DateTime? GetLastStartDateFrom(DateTime reference)
        {
            return BACnetDays.LastMatch(reference, events.EndDate?.Date ?? DateTime.MaxValue.Date,
                day => day >= (events.StartDate?.Date ?? DateTime.MinValue) && (calendars == null || calendars.Any(calendar => Matches(calendar, day))));
        }

        private static bool Matches(Calendar calendar, DateTime day)
        {
            return calendar.EventType == (int)CEventTypes.WeekDayAndWeek
                ? BACnetDays.Matches(BACnetDays.WeekNDay(calendar.WeekNDayMonth, calendar.WeekNDayWOM, calendar.WeekNDayDOW), day)
                : BACnetDays.Matches(BACnetDays.Date(calendar.DateYear, calendar.DateMonth, calendar.DateDOM, calendar.DateDOW), day);
        }
    }

    /// <summary>Matching of days against BACnet dates and week-n-days, where 255 is a wildcard.</summary>
    internal static class BACnetDays
    {
        private const byte Any = 255;
        private const int YearOffset = 1900;

        public static RC_BACNET_DATE Date(int? year, int? month, int? dayOfMonth, int? dayOfWeek)
        {
            return new RC_BACNET_DATE { year = (byte)(year ?? Any), month = (byte)(month ?? Any), day_of_month = (byte)(dayOfMonth ?? Any), day_of_week = (byte)(dayOfWeek ?? Any) };
        }

        public static RC_BACNET_DATE Date(DateTime? date)
        {
            return date == null ? Date(null, null, null, null) : Date(date.Value.Year - YearOffset, date.Value.Month, date.Value.Day, null);
        }

        public static RC_BACNET_WEEKNDAY WeekNDay(int? month, int? weekOfMonth, int? dayOfWeek)
        {
            return new RC_BACNET_WEEKNDAY { month = (byte)(month ?? Any), week_of_month = (byte)(weekOfMonth ?? Any), day_of_week = (byte)(dayOfWeek ?? Any) };
        }

        /// <summary>Dec 31 of a BACnet year; the last day there is for any year.</summary>
        public static DateTime LastDayOfYear(byte year)
        {
            return year == Any ? DateTime.MaxValue.Date : new DateTime(year + YearOffset, 12, 31);
        }

        /// <summary>The last matching day on or before both the reference and lastDay, looking back eight years (every day of a yearly pattern recurs within them).</summary>
        public static DateTime? LastMatch(DateTime reference, DateTime lastDay, Func<DateTime, bool> matches)
        {
            var day = reference.Date < lastDay ? reference.Date : lastDay;
            for (var stop = day.AddYears(-8); day > stop; day = day.AddDays(-1))
            {
                if (matches(day))
                {
                    return day;
                }
            }
            return null;
        }

        /// <summary>Day of month 32 is the last day, 33 the odd days, 34 the even days.</summary>
        public static bool Matches(RC_BACNET_DATE date, DateTime day)
        {
            int dayOfMonth = date.day_of_month;
            return (date.year == Any || date.year + YearOffset == day.Year) && MonthMatches(date.month, day) && DayOfWeekMatches(date.day_of_week, day)
                && (dayOfMonth == Any || dayOfMonth == day.Day || dayOfMonth == 32 && day.Day == DateTime.DaysInMonth(day.Year, day.Month) || dayOfMonth == 34 - day.Day % 2);
        }

        public static bool Matches(RC_BACNET_WEEKNDAY weekNDay, DateTime day)
        {
            int week = weekNDay.week_of_month;
            return MonthMatches(weekNDay.month, day) && DayOfWeekMatches(weekNDay.day_of_week, day)
                && (week == Any || week == (day.Day + 6) / 7 || week == 6 && day.Day > DateTime.DaysInMonth(day.Year, day.Month) - 7);
        }

        /// <summary>Compares a BACnet date with a day from the year down, wildcard fields equal to any.</summary>
        public static int Compare(RC_BACNET_DATE date, DateTime day)
        {
            int[] fields = { date.year, date.month, date.day_of_month == 32 ? DateTime.DaysInMonth(day.Year, day.Month) : date.day_of_month };
            int[] values = { day.Year - YearOffset, day.Month, day.Day };
            for (var i = 0; i < fields.Length; i++)
            {
                if (fields[i] != Any && fields[i] != values[i])
                {
                    return fields[i].CompareTo(values[i]);
                }
            }
            return 0;
        }

        private static bool MonthMatches(int month, DateTime day)
        {
            return month == Any || month == day.Month || month == 14 - day.Month % 2;
        }

        private static bool DayOfWeekMatches(int dayOfWeek, DateTime day)
        {
            return dayOfWeek == Any || dayOfWeek == ((int)day.DayOfWeek + 6) % 7 + 1;
        }
    }
}
