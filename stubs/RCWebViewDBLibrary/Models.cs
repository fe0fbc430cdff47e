// Stand-in for the maker's RCWebViewDBLibrary models: the enterprise schedule rows of the JSON stand-in database and its data context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DaldaTo;
using Newtonsoft.Json;

namespace RCWebViewDBLibrary.Models
{
    /// <summary>The tables of the service's database, read when first asked for; SubmitChanges adds the rows inserted since.</summary>
    public class AdminConfigDataContext : IDisposable
    {
        private readonly Dictionary<Type, ITable> tables = new Dictionary<Type, ITable>();

        public Table<Events> Events => GetTable<Events>();
        public Table<EnterpriseSchedule> EnterpriseSchedules => GetTable<EnterpriseSchedule>();
        public Table<ScheduleReport> ScheduleReports => GetTable<ScheduleReport>();
        public Table<ScheduleReportTimeEntry> ScheduleReportTimeEntries => GetTable<ScheduleReportTimeEntry>();

        public Table<T> GetTable<T>()
        {
            if (!tables.TryGetValue(typeof(T), out var table))
            {
                table = new Table<T>(this, JsonTableFile.Database.Rows<T>());
                tables.Add(typeof(T), table);
            }
            return (Table<T>)table;
        }

        public void SubmitChanges()
        {
            foreach (var table in tables.Values)
            {
                table.Submit();
            }
        }

        public void Dispose()
        {
            tables.Clear();
        }
    }

    public interface ITable
    {
        void Submit();
    }

    /// <summary>The rows of one table of a data context.</summary>
    public class Table<T> : ITable, IEnumerable<T>
    {
        private readonly List<T> rows;
        private readonly List<T> inserted = new List<T>();

        public Table(AdminConfigDataContext context, List<T> rows)
        {
            Context = context;
            this.rows = rows;
        }

        public AdminConfigDataContext Context { get; }

        public void InsertOnSubmit(T row)
        {
            rows.Add(row);
            inserted.Add(row);
        }

        public void Submit()
        {
            foreach (var row in inserted)
            {
                JsonTableFile.Database.Insert(row, typeof(T).Name);
            }
            inserted.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return rows.GetEnumerator();
        }
    }

    public enum CEventTypes
    {
        Default,
        Date,
        DateRange,
        DateRanges,
        WeekDayAndWeek
    }

    public class Events
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public int EventType { get; set; }
        public int? WeeklyDay { get; set; }
        [JsonIgnore]
        public CBACnetTimeValues Tvs => new CBACnetTimeValues { List = EventTimeValues.Select(timeValue => new CBACnetTimeValue(timeValue)).ToList() };
        public List<EventTimeValue> EventTimeValues { get; set; } = new List<EventTimeValue>();
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public int? DateYear { get; set; }
        public int? DateMonth { get; set; }
        public int? DateDOM { get; set; }
        public int? DateDOW { get; set; }
        public int? DateRangeStartYear { get; set; }
        public int? DateRangeStartMonth { get; set; }
        public int? DateRangeStartDOM { get; set; }
        public int? DateRangeStartDOW { get; set; }
        public int? DateRangeEndYear { get; set; }
        public int? DateRangeEndMonth { get; set; }
        public int? DateRangeEndDOM { get; set; }
        public int? DateRangeEndDOW { get; set; }
        public int? WeekNDayDOW { get; set; }
        public int? WeekNDayMonth { get; set; }
        public int? WeekNDayWOM { get; set; }
    }

    public class EventTimeValue
    {
        public string Time { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A date pattern of a schedule event repeating over a date range.</summary>
    public class Calendar
    {
        public int ScheduleEventId { get; set; }
        public int EventType { get; set; }
        public int? DateYear { get; set; }
        public int? DateMonth { get; set; }
        public int? DateDOM { get; set; }
        public int? DateDOW { get; set; }
        public int? WeekNDayDOW { get; set; }
        public int? WeekNDayMonth { get; set; }
        public int? WeekNDayWOM { get; set; }
    }

    public class CalendarsToDelete
    {
        public string CalendarMnemonic { get; set; }
        public int SystemId { get; set; }
    }

    /// <summary>An event of a schedule; ControllerIndex orders the schedule's events.</summary>
    public class ScheduleEvent
    {
        public int Id { get; set; }
        public int EventId { get; set; }
        public int ScheduleId { get; set; }
        public string CalendarMne { get; set; }
        public int EventPriority { get; set; }
        public bool Processing { get; set; }
        public int ControllerIndex { get; set; }
    }

    /// <summary>A schedule waiting in the enterprise schedule queue to be sent to its controller.</summary>
    public class EnterpriseScheduleQueue
    {
        public int Id { get; set; }
        public int EnterpriseScheduleId { get; set; }
        public int ScheduleId { get; set; }
        public int Status { get; set; }
        public int ErrorClass { get; set; }
        public int ErrorReason { get; set; }
    }

    public class Schedule
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string ScheduleBacnetMne { get; set; }
        public int? SystemId { get; set; }
        public int EnterpriseScheduleId { get; set; }
        public bool SupportDateRange { get; set; }
    }

    public class EnterpriseSchedule
    {
        public int Id { get; set; }
        public int? DataType { get; set; }
        public bool? CleanupEnabled { get; set; }
        public TimeSpan? CleanupTime { get; set; }
        public DateTime? LastCleaned { get; set; }
        public int? CleanupDaysDormant { get; set; }
    }

    public class ScheduleReport
    {
        public int Id { get; set; }
        public int EventId { get; set; }
        public int EnterpriseScheduleId { get; set; }
        public DateTime CreationDate { get; set; }
        public double? Rate { get; set; }
    }

    public class ScheduleReportTimeEntry
    {
        public int ScheduleReportId { get; set; }
        public DateTime EventDate { get; set; }
        public TimeSpan EventStartTime { get; set; }
        public TimeSpan EventEndTime { get; set; }
        public double TotalHours { get; set; }
        public double? Cost { get; set; }
    }
}
