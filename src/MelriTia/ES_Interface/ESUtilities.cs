/*
 * Implements the enterprise schedule service contract by creating a fresh manager for each call
 * and delegating to it. Cleanup and status calls return their results synchronously.
 * SaveEventsToController and UpdateSchedule queue their work on a background task and return at
 * once, so their exceptions never reach the caller. UpdateScheduleReport runs synchronously,
 * either for one schedule or for all reports when the id is null.
 */
using MelriTia.ES_Manager_Classes;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTia.ES_Interface
{
    public class ESUtilities : IESUtilities
    {
        public string CleanupEntSchedule(int entId, int daysOfDormancy,  int? userId = null, string ipAddress = null, string changeReason = "")
        {
            var manager = new EnterpriseScheduleManagerTalleNex(entId);
            return manager.CleanupEntSchedule(entId, daysOfDormancy, false, userId, ipAddress, changeReason);
        }

        public ESCleanupResult CleanupStatus(string processId, int abort = 0)
        {
            var manager = new EnterpriseScheduleManagerTalleNex();
            return manager.CleanupStatus(processId, abort);
        }

        public bool PingService()
        {
            // Always returns true; a reply at all shows the caller that the service is reachable.
            return true;
        }

        public void SaveEventsToController(List<int> scheduleIdsToUpdate, int enterpriseScheduleId)
        {
            Task.Factory.StartNew(() =>
            {
                var manager = new EnterpriseScheduleManagerTalleNex(enterpriseScheduleId);
                manager.UpdateEventsForSchedules(scheduleIdsToUpdate);
            });
        }

        public void UpdateSchedule(int scheduleId, int enterpriseScheduleId)
        {
            Task.Factory.StartNew(() =>
            {
                var manager = new EnterpriseScheduleManagerTalleNex(enterpriseScheduleId);
                manager.UpdateSchedule(scheduleId);
            });
        }

        public void UpdateScheduleReport(int? scheduleId)
        {
            // The report manager starts its own hourly timer when constructed; disposing it here
            // stops that timer once the update finishes.
            using (var scheduleReportManager = new ScheduleReportManger())
            {
                if (scheduleId != null)
                {
                    scheduleReportManager.UpdateReportsForSchedule((int)scheduleId);
                }
                else
                {
                    scheduleReportManager.UpdateReports();
                }

            }
            
        }

    }
}
