// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule data access over the JSON stand-in database.
using System;
using System.Collections.Generic;
using RCWebViewDBLibrary.Models;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules
{
    public static partial class EnterpriseSchedulerDBAccessor
    {
        public static List<ScheduleReportCreationTask> GetScheduleReports(AdminConfigDataContext adminConfigDataContext)
        {
            throw new NotImplementedException();
        }

        public static List<ScheduleReportCreationTask> GetScheduleReportsForSchedule(AdminConfigDataContext adminConfigDataContext, int id)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager
{
    public class ScheduleReportCreationTask
    {
        public int EventId { get; set; }
        public int ScheduleReportId { get; set; }
    }
}
