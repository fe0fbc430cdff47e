// Stand-in for DaldaTo, the RC-WebView service and the BACnet controllers behind it: the controllers' objects are kept
// in a JSON file (JsonTableFile.Controllers).
using System;

namespace DaldaTo
{
    public partial class Webview
    {
        public void SetBACnetCalendar(int id, string text, BACnetCalendar bACnetCalendar)
        {
            throw new NotImplementedException();
        }

        public BACnetCalendar BACnetCalendarExists(int id, string text)
        {
            throw new NotImplementedException();
        }

        public bool DeleteObject(int id, string text, out string text2)
        {
            throw new NotImplementedException();
        }

        public bool CreateObject(int id, string text, string text2, out string text3)
        {
            throw new NotImplementedException();
        }

        public BACnetSched GetSchedEvents(int id, string text, bool flag)
        {
            throw new NotImplementedException();
        }

        public WVBACnetDevice GetBACnetDevice(int id, int id2)
        {
            throw new NotImplementedException();
        }

        public void SetBACnetSched(int id, string text, BACnetSched bACnetSched)
        {
            throw new NotImplementedException();
        }
    }

    public class BACnetCalendar
    {
        public string Mne { get; set; }
        public bool IsGood { get; set; }
        public string Error { get; set; }
        public string ErrorCodes { get; set; }
    }

    public class BACnetSched
    {
        public bool IsGood { get; set; }
        public string Error { get; set; }
        public string ErrorCodes { get; set; }
        public WeeklyScheduleCollection WeeklyEvents { get; set; }
        public ESEventCollection EnhancedSpecialEvents { get; set; }
        public SEventCollection SpecialEvents { get; set; }
    }

    public class WVBACnetDevice
    {
        public int DeviceType { get; set; }
    }

    public class TimeValue
    {
        public RC_BACNET_TIME Time { get; set; }
        public object Data { get; set; }
        public int Tag { get; set; }
    }

    public class TimeValueCollection
    {
        public void Add(TimeValue timeValue)
        {
            throw new NotImplementedException();
        }
    }

    public class WeeklySchedDay
    {
        public TimeValueCollection TimeValues { get; set; }
    }

    public class WeeklyScheduleCollection
    {
        public int Count { get; set; }

        public WeeklySchedDay this[int index]
        {
            get { throw new NotImplementedException(); }
        }

        public void Insert(WeeklySchedDay weeklySchedDay, int id)
        {
            throw new NotImplementedException();
        }
    }

    public class CalendarEntry
    {
        public byte Type { get; set; }
        public RC_BACNET_DATE Date { get; set; }
        public RC_BACNET_DATERANGE DateRange { get; set; }
        public RC_BACNET_WEEKNDAY WeekNDay { get; set; }
    }

    public class CalEntryCollection
    {
        public void Add(CalendarEntry calendarEntry)
        {
            throw new NotImplementedException();
        }
    }

    public class SpecialEvent
    {
        public byte EventPriority { get; set; }
        public TimeValueCollection TimeValues { get; set; }
        public byte EventType { get; set; }
        public CalendarEntry CalendarEntry { get; set; }
        public string CalendarReference { get; set; }
    }

    public class EnhancedSpecialEvent
    {
        public bool UseLegacyEncoding { get; set; }
        public string Label { get; set; }
        public bool RunOnce { get; set; }
        public byte EventPriority { get; set; }
        public TimeValueCollection TimeValues { get; set; }
        public byte EventType { get; set; }
        public bool SupportsDateRange { get; set; }
        public CalendarEntry CalendarEntry { get; set; }
        public string CalendarReference { get; set; }
        public RC_BACNET_DATERANGE DateRange { get; set; }
    }

    public class SEventCollection
    {
        public void Add(SpecialEvent specialEvent)
        {
            throw new NotImplementedException();
        }
    }

    public class ESEventCollection
    {
        public void Add(EnhancedSpecialEvent enhancedSpecialEvent)
        {
            throw new NotImplementedException();
        }
    }

    public enum CalendarEventTypes
    {
        Date,
        CalendarArray
    }

    public enum ECalendarTypes
    {
        Date,
        DateRange,
        WeekNDay
    }
}
