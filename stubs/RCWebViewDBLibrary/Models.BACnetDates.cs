// Stand-in for the maker's RCWebViewDBLibrary models: the BACnet date patterns of events (single date, date range, week-n-day, calendar).
using System;
using System.Text;
using DaldaTo;

namespace RCWebViewDBLibrary.Models
{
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
}
