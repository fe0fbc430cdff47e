// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule data access over the JSON stand-in database: the schedule reports.
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules
{
    public static partial class EnterpriseSchedulerDBAccessor
    {
        /// <summary>A creation task for every schedule report.</summary>
        public static List<ScheduleReportCreationTask> GetScheduleReports(AdminConfigDataContext db)
        {
            return db.ScheduleReports.Select(report => new ScheduleReportCreationTask { EventId = report.EventId, ScheduleReportId = report.Id }).ToList();
        }

        /// <summary>A creation task for every schedule report on an event of the schedule.</summary>
        public static List<ScheduleReportCreationTask> GetScheduleReportsForSchedule(AdminConfigDataContext db, int scheduleId)
        {
            var eventIds = JsonTableFile.Database.Rows<ScheduleEvent>().Where(scheduleEvent => scheduleEvent.ScheduleId == scheduleId).Select(scheduleEvent => scheduleEvent.EventId).ToList();
            return GetScheduleReports(db).Where(task => eventIds.Contains(task.EventId)).ToList();
        }
    }
}

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager
{
    /// <summary>A schedule report whose time entries are to be brought up to date, with the event it reports on.</summary>
    public class ScheduleReportCreationTask
    {
        public int EventId { get; set; }
        public int ScheduleReportId { get; set; }
    }
}
