// Stand-in for DaldaTo, the RC-WebView service and the BACnet controllers behind it: the controllers' objects are kept
// in a JSON file (JsonTableFile.Controllers): devices (BACnetDevices), schedules (BACnetSchedules) and calendars (BACnetCalendars).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RCWebViewDBLibrary;

namespace DaldaTo
{
    public partial class Webview
    {
        private const string DevicesTable = "BACnetDevices";
        private const string SchedulesTable = "BACnetSchedules";
        private const string CalendarsTable = "BACnetCalendars";

        /// <summary>The error the controllers answer for an object they do not hold.</summary>
        private const string UnknownObject = "{\"type\":0,\"class\":1,\"reason\":31}";

        /// <summary>The error the controllers answer for a name already used on the device.</summary>
        private const string DuplicateName = "{\"type\":0,\"class\":1,\"reason\":48}";

        /// <summary>Writes the entries of a calendar the controller holds.</summary>
        public void SetBACnetCalendar(int systemId, string calendarMne, BACnetCalendar calendar)
        {
            var held = false;
            JsonTableFile.Controllers.Change<StoredCalendar>(calendars =>
            {
                var stored = calendars.FirstOrDefault(row => row.SystemId == systemId && row.Mne == calendarMne);
                if (stored != null)
                {
                    stored.DateList = calendar.DateList;
                    held = true;
                }
            }, CalendarsTable);
            Answer(calendar, held);
        }

        /// <summary>Reads a calendar; answers unknown object when the controller does not hold it.</summary>
        public BACnetCalendar BACnetCalendarExists(int systemId, string calendarMne)
        {
            var stored = FindCalendar(systemId, calendarMne);
            var calendar = new BACnetCalendar { Mne = calendarMne, DateList = stored?.DateList };
            Answer(calendar, stored != null);
            return calendar;
        }

        /// <summary>Deletes a calendar object; answers unknown object when the controller does not hold it.</summary>
        public bool DeleteObject(int systemId, string objectMne, out string error)
        {
            var deleted = 0;
            JsonTableFile.Controllers.Change<StoredCalendar>(calendars => deleted = calendars.RemoveAll(row => row.SystemId == systemId && row.Mne == objectMne), CalendarsTable);
            error = deleted > 0 ? string.Empty : UnknownObject;
            return deleted > 0;
        }

        /// <summary>Creates a calendar object named <paramref name="name"/> at the next free instance of the device
        /// (<paramref name="objectMne"/> is "&lt;device&gt;CAL4194303"); answers "error;description" when it cannot.</summary>
        public bool CreateObject(int systemId, string objectMne, string name, out string result)
        {
            var device = objectMne.Substring(0, objectMne.IndexOf("CAL"));
            if (FindDevice(systemId, int.Parse(device)) == null)
            {
                result = UnknownObject + ";Unknown device " + device;
                return false;
            }

            string created = null;
            JsonTableFile.Controllers.Change<StoredCalendar>(calendars =>
            {
                var onDevice = calendars.Where(row => row.SystemId == systemId && row.Mne.StartsWith(device + "CAL")).ToList();
                if (onDevice.All(row => row.Name != name))
                {
                    var instance = onDevice.Select(row => int.Parse(row.Mne.Substring(device.Length + 3))).DefaultIfEmpty(0).Max() + 1;
                    created = device + "CAL" + instance;
                    calendars.Add(new StoredCalendar { SystemId = systemId, Mne = created, Name = name, DateList = new CalEntryCollection() });
                }
            }, CalendarsTable);
            result = created ?? DuplicateName + ";Duplicate name " + name;
            return created != null;
        }

        /// <summary>Reads the weekly and special events of a schedule.</summary>
        public BACnetSched GetSchedEvents(int systemId, string scheduleMne, bool supportsDateRange)
        {
            var stored = JsonTableFile.Controllers.Rows<StoredSchedule>(SchedulesTable).FirstOrDefault(row => row.SystemId == systemId && row.Mne == scheduleMne);
            var schedule = new BACnetSched();
            if (stored != null)
            {
                schedule.WeeklyEvents = stored.WeeklyEvents ?? WeeklyScheduleCollection.Empty();
                schedule.SpecialEvents = stored.SpecialEvents;
                schedule.EnhancedSpecialEvents = stored.EnhancedSpecialEvents;
            }
            Answer(schedule, stored != null);
            return schedule;
        }

        /// <summary>Reads a device's type (65535 when the device is offline: not held).</summary>
        public WVBACnetDevice GetBACnetDevice(int systemId, int deviceInstance)
        {
            return new WVBACnetDevice { DeviceType = FindDevice(systemId, deviceInstance)?.DeviceType ?? 65535 };
        }

        /// <summary>Writes the weekly and special events of a schedule the controller holds.</summary>
        public void SetBACnetSched(int systemId, string scheduleMne, BACnetSched schedule)
        {
            var held = false;
            JsonTableFile.Controllers.Change<StoredSchedule>(schedules =>
            {
                var stored = schedules.FirstOrDefault(row => row.SystemId == systemId && row.Mne == scheduleMne);
                if (stored != null)
                {
                    stored.WeeklyEvents = schedule.WeeklyEvents;
                    stored.SpecialEvents = schedule.SpecialEvents;
                    stored.EnhancedSpecialEvents = schedule.EnhancedSpecialEvents;
                    held = true;
                }
            }, SchedulesTable);
            Answer(schedule, held);
        }

        /// <summary>The device a controller object belongs to.</summary>
        public static BACnetDeviceRow FindDevice(int systemId, int deviceInstance)
        {
            return JsonTableFile.Controllers.Rows<BACnetDeviceRow>(DevicesTable).FirstOrDefault(row => row.SystemId == systemId && row.Instance == deviceInstance);
        }

        private static StoredCalendar FindCalendar(int systemId, string calendarMne)
        {
            return JsonTableFile.Controllers.Rows<StoredCalendar>(CalendarsTable).FirstOrDefault(row => row.SystemId == systemId && row.Mne == calendarMne);
        }

        private static void Answer(BACnetObject result, bool held)
        {
            result.IsGood = held;
            result.ErrorCodes = held ? null : UnknownObject;
            result.Error = held ? null : "Unknown object";
        }
    }

    /// <summary>A device of a system, as the controllers file holds it.</summary>
    public class BACnetDeviceRow
    {
        public int SystemId { get; set; }
        public int Instance { get; set; }
        public int DeviceType { get; set; }
        public bool SupportsDateRange { get; set; }
    }

    /// <summary>A schedule object, as the controllers file holds it.</summary>
    public class StoredSchedule
    {
        public int SystemId { get; set; }
        public string Mne { get; set; }
        public WeeklyScheduleCollection WeeklyEvents { get; set; }
        public SEventCollection SpecialEvents { get; set; }
        public ESEventCollection EnhancedSpecialEvents { get; set; }
    }

    /// <summary>A calendar object, as the controllers file holds it.</summary>
    public class StoredCalendar
    {
        public int SystemId { get; set; }
        public string Mne { get; set; }
        public string Name { get; set; }
        public CalEntryCollection DateList { get; set; }
    }

    /// <summary>The answer of the controller to a read or write of an object.</summary>
    public abstract class BACnetObject
    {
        public bool IsGood { get; set; }
        public string Error { get; set; }
        public string ErrorCodes { get; set; }
    }

    public class BACnetCalendar : BACnetObject
    {
        public string Mne { get; set; }
        public CalEntryCollection DateList { get; set; }
    }

    public class BACnetSched : BACnetObject
    {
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

    public class TimeValueCollection : List<TimeValue>
    {
    }

    public class WeeklySchedDay
    {
        public TimeValueCollection TimeValues { get; set; } = new TimeValueCollection();
    }

    /// <summary>The seven days of a weekly schedule, numbered 1 (Monday) to 7 (Sunday).</summary>
    public class WeeklyScheduleCollection
    {
        public List<WeeklySchedDay> Days { get; set; } = new List<WeeklySchedDay>();

        [JsonIgnore]
        public int Count => Days.Count;

        public WeeklySchedDay this[int day] => Days[day - 1];

        public void Insert(WeeklySchedDay weeklySchedDay, int day)
        {
            Days.Insert(day - 1, weeklySchedDay);
        }

        /// <summary>A week with nothing scheduled.</summary>
        public static WeeklyScheduleCollection Empty()
        {
            return new WeeklyScheduleCollection { Days = Enumerable.Range(1, 7).Select(day => new WeeklySchedDay()).ToList() };
        }
    }

    public class CalendarEntry
    {
        public byte Type { get; set; }
        public RC_BACNET_DATE Date { get; set; }
        public RC_BACNET_DATERANGE DateRange { get; set; }
        public RC_BACNET_WEEKNDAY WeekNDay { get; set; }
    }

    public class CalEntryCollection : List<CalendarEntry>
    {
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

    public class SEventCollection : List<SpecialEvent>
    {
    }

    public class ESEventCollection : List<EnhancedSpecialEvent>
    {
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
