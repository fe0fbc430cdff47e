// Stand-in for the maker's RCWebViewDBLibrary models: rows of the JSON stand-in database and the BACnet value classes.
using System;
using System.Collections.Generic;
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

        public CBACnetTimeValues(CBACnetTimeValues cBACnetTimeValues, RC_DT_VALTAGS rC_DT_VALTAGS)
        {
        }

        public CBACnetTimeValues(ref TimeValueCollection timeValueCollection, RC_DT_VALTAGS rC_DT_VALTAGS)
        {
        }

        public List<CBACnetTimeValue> List { get; set; }

        /// <summary>Orders time values by their time of day.</summary>
        public static int TimeValueCompare(CBACnetTimeValue first, CBACnetTimeValue second)
        {
            return TimeSpan.Parse(first.Time).CompareTo(TimeSpan.Parse(second.Time));
        }
    }

    public class CBACnetWeekly
    {
        public CBACnetWeekly()
        {
        }

        public CBACnetWeekly(byte value)
        {
        }

        public CBACnetWeekly(Events events)
        {
        }
    }

    public class CalendarUpdateOperation
    {
        public CalendarUpdateOperation(int id, int id2, string text, CalEntryCollection calEntryCollection, StringBuilder stringBuilder)
        {
        }

        public int SystemId { get; set; }
        public string Mne { get; set; }
        public BACnetCalendar Calendar { get; set; }
    }
}
