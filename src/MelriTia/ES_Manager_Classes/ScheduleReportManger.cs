/*
 * Drives schedule report updates. Each instance starts an hourly timer in its constructor that
 * rebuilds entries for every report, and the public methods do the same work on demand, either for
 * all reports or for one schedule. The timer's Enabled flag also serves as a busy flag: an update
 * is skipped while another is in progress on the same instance, and the timer is paused during the
 * work. Each report task is handed to a new ScheduleReportCreation, and all of them share one
 * database context.
 */
using System;
using System.Timers;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager;

namespace MelriTia.ES_Manager_Classes
{
    public sealed class ScheduleReportManger : IDisposable
    {
        private const double OneHourInMilliseconds = 3600000.0;
        private Timer reportEntriesTimer;

        public ScheduleReportManger()
        {
            reportEntriesTimer = new Timer();
            reportEntriesTimer.Interval = OneHourInMilliseconds;
            reportEntriesTimer.Elapsed += OnTimer;
            reportEntriesTimer.Start();
        }


        public void Dispose()
        {
            if (reportEntriesTimer != null)
            {
                reportEntriesTimer.Stop();
                reportEntriesTimer.Elapsed -= OnTimer;
                reportEntriesTimer.Dispose();
            }
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            UpdateReports();
        }


        public void UpdateReports()
        {
            if (reportEntriesTimer.Enabled)
            {
                // Disabling the timer stops hourly ticks during the run. The finally block
                // re-enables it even if the database query throws, which also restarts the
                // one-hour countdown.
                reportEntriesTimer.Enabled = false;
                try
                {
                    using (var db = new DatabaseAccessProvider().Get().Database)
                    {
                        var scheduleReports = EnterpriseSchedulerDBAccessor.GetScheduleReports(db);
                        foreach (var report in scheduleReports)
                        {
                            CreateScheduleReport(report, db);
                        }
                    }
                }
                finally
                {
                    reportEntriesTimer.Enabled = true;
                }
            }
        }

        public void UpdateReportsForSchedule(int scheduleId)
        {
            // If the timer is already disabled, such as during another update or after Dispose,
            // the request does nothing.
            if (reportEntriesTimer.Enabled)
            {
                reportEntriesTimer.Enabled = false;
                try
                {
                    using (var db = new DatabaseAccessProvider().Get().Database)
                    {
                        var scheduleReports = EnterpriseSchedulerDBAccessor.GetScheduleReportsForSchedule(db, scheduleId);
                        foreach (var report in scheduleReports)
                        {
                            this.CreateScheduleReport(report, db);
                        }
                    }
                }
                finally
                {
                    reportEntriesTimer.Enabled = true;
                }
            }
        }

        private void CreateScheduleReport(ScheduleReportCreationTask creation, AdminConfigDataContext db)
        {
            var creator = new ScheduleReportCreation(creation.EventId, creation.ScheduleReportId);
            creator.CreateCompletedEventReports(db);
        }
    }
}
