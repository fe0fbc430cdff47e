// Stand-in for the maker's RCWebViewDBLibrary models: the BACnet value classes of enterprise schedules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DaldaTo;

namespace RCWebViewDBLibrary.Models
{
    public enum RC_DT_VALTAGS
    {
        DATATYPE_NULL,
        DATATYPE_REAL,
        DATATYPE_INT,
        DATATYPE_WORD
    }

    public class EntTags
    {
    }

    public class CSchedule
    {
    }

    public class CBACnetDaily
    {
    }

    /// <summary>One time value of an event: a time of day ("HH:mm:ss") and the value that starts then.</summary>
    public class CBACnetTimeValue
    {
        public CBACnetTimeValue(EventTimeValue eventTimeValue)
        {
            Time = eventTimeValue.Time;
            Value = eventTimeValue.Value;
        }

        public string Time { get; set; }
        public object Value { get; set; }
    }

    /// <summary>The time values of an event.</summary>
    public class CBACnetTimeValues
    {
        public CBACnetTimeValues()
        {
            List = new List<CBACnetTimeValue>();
        }

        public CBACnetTimeValues(CBACnetTimeValues timeValues)
        {
            List = new List<CBACnetTimeValue>(timeValues.List);
        }

        /// <summary>The time values of an event as the controller is sent them (until the end of the day is not sent),
        /// with the values read as the schedule's data type.</summary>
        public CBACnetTimeValues(CBACnetTimeValues timeValues, RC_DT_VALTAGS dataType)
        {
            List = timeValues.List.Where(timeValue => timeValue.Time != "23:59:59")
                .Select(timeValue => Read(timeValue.Time, timeValue.Value, dataType)).ToList();
        }

        /// <summary>The time values of a day read from the controller, with the values read as the schedule's data type.</summary>
        public CBACnetTimeValues(ref TimeValueCollection timeValues, RC_DT_VALTAGS dataType)
        {
            List = (timeValues ?? new TimeValueCollection())
                .Select(timeValue => Read($"{timeValue.Time.hour:00}:{timeValue.Time.minute:00}:{timeValue.Time.second:00}", timeValue.Data, dataType)).ToList();
        }

        public List<CBACnetTimeValue> List { get; set; }

        /// <summary>Orders time values by their time of day.</summary>
        public static int TimeValueCompare(CBACnetTimeValue first, CBACnetTimeValue second)
        {
            return TimeSpan.Parse(first.Time).CompareTo(TimeSpan.Parse(second.Time));
        }

        /// <summary>Whether both hold the same times with the same values, in the same order.</summary>
        public bool Equals(CBACnetTimeValues other)
        {
            return other != null && List.Select(timeValue => timeValue.Time + "=" + timeValue.Value)
                .SequenceEqual(other.List.Select(timeValue => timeValue.Time + "=" + timeValue.Value));
        }

        /// <summary>A time value with its time as "HH:mm:ss" and its value as the controller takes it for the data type
        /// (none when relinquished; 1 when it is no number).</summary>
        private static CBACnetTimeValue Read(string time, object value, RC_DT_VALTAGS dataType)
        {
            var text = Convert.ToString(value);
            string read = null;
            if (value != null && dataType == RC_DT_VALTAGS.DATATYPE_REAL)
            {
                read = (float.TryParse(text, out var real) ? real : 1).ToString();
            }
            else if (value != null && (dataType == RC_DT_VALTAGS.DATATYPE_INT || dataType == RC_DT_VALTAGS.DATATYPE_WORD))
            {
                read = (int.TryParse(text, out var whole) ? whole : 1).ToString();
            }
            return new CBACnetTimeValue(new EventTimeValue
            {
                Time = TimeSpan.TryParse(time, out var timeOfDay) ? timeOfDay.ToString(@"hh\:mm\:ss") : time,
                Value = read
            });
        }
    }

    /// <summary>The day of a weekly event (0 Sunday to 6 Saturday).</summary>
    public class CBACnetWeekly
    {
        public CBACnetWeekly()
        {
        }

        public CBACnetWeekly(byte day)
        {
            Day = day;
        }

        public CBACnetWeekly(Events weeklyEvent)
        {
            Day = weeklyEvent.WeeklyDay;
        }

        public int? Day { get; set; }

        public bool Equals(CBACnetWeekly other)
        {
            return other != null && Day == other.Day;
        }
    }

    /// <summary>A calendar object waiting to be written to a controller (the CalendarUpdateOperation table).</summary>
    public class CalendarUpdateOperation
    {
        public CalendarUpdateOperation()
        {
        }

        public CalendarUpdateOperation(int entId, int systemId, string calendarMne, CalEntryCollection entries, StringBuilder logDetails)
        {
            EnterpriseScheduleId = entId;
            SystemId = systemId;
            Mne = calendarMne;
            Calendar = new BACnetCalendar { Mne = calendarMne, DateList = entries };
            logDetails?.AppendLine($"Calendar {calendarMne} of system {systemId} waits to be written with {entries.Count} entries.");
        }

        public int EnterpriseScheduleId { get; set; }
        public int SystemId { get; set; }
        public string Mne { get; set; }
        public BACnetCalendar Calendar { get; set; }
    }
}
