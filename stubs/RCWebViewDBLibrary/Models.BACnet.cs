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

    public class CBACnetTimeValue
    {
        public CBACnetTimeValue(EventTimeValue eventTimeValue)
        {
        }

        public string Time { get; set; }
        public object Value { get; set; }
    }

    public class CBACnetTimeValues
    {
        public CBACnetTimeValues()
        {
        }

        public CBACnetTimeValues(CBACnetTimeValues cBACnetTimeValues)
        {
        }

        public CBACnetTimeValues(CBACnetTimeValues cBACnetTimeValues, RC_DT_VALTAGS rC_DT_VALTAGS)
        {
        }

        public CBACnetTimeValues(ref TimeValueCollection timeValueCollection, RC_DT_VALTAGS rC_DT_VALTAGS)
        {
        }

        public List<CBACnetTimeValue> List { get; set; }

        public static int TimeValueCompare(CBACnetTimeValue cBACnetTimeValue, CBACnetTimeValue cBACnetTimeValue2)
        {
            throw new NotImplementedException();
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

    public class CRepeat
    {
        public CRepeat(Events events)
        {
        }

        public bool EventInViewRange(DateTime date, DateTime date2)
        {
            throw new NotImplementedException();
        }

        public enum BACNET_DATE_TYPE
        {
            SINGLE,
            RANGE,
            WEEK_N_DAY,
            CALENDAR
        }
    }

    public class CBACnetDate
    {
        public CBACnetDate(Events events)
        {
        }

        public DateTime? GetLastStartDateFrom(DateTime date)
        {
            throw new NotImplementedException();
        }
    }

    public class CBACnetDateRange
    {
        public CBACnetDateRange(Events events)
        {
        }

        public CBACnetDateRange(DateTime? date, DateTime? date2, StringBuilder stringBuilder)
        {
        }

        public RC_BACNET_DATERANGE DateRange { get; set; }

        public DateTime? GetLastStartDateFrom(DateTime date)
        {
            throw new NotImplementedException();
        }
    }

    public class CBACnetWeekNDay
    {
        public CBACnetWeekNDay(Events events)
        {
        }

        public DateTime? GetLastStartDateFrom(DateTime date)
        {
            throw new NotImplementedException();
        }
    }

    public class CBACnetCalendar
    {
        public CBACnetCalendar(Events events, bool flag)
        {
        }

        public DateTime? GetLastStartDateFrom(DateTime date)
        {
            throw new NotImplementedException();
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
