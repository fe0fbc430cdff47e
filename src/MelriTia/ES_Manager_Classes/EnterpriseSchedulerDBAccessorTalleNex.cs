/*
 * Selects which enterprise schedules are due for their periodic clean-up right now. It loads every
 * EnterpriseSchedule row and tests each one in memory against its enabled flag, last clean time
 * and daily clean-up window. Each match becomes a CleanupTask carrying the schedule id and a
 * dormant-day count. Every row's decision is logged.
 */
namespace MelriTia.ES_Manager_Classes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Reliable.CrossCuttingServices.Logging;
    using Reliable.WebView.Core.Legacy;
    using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;

    public class EnterpriseSchedulerDBAccessorTalleNex
    {
        /// <summary>
        /// Returns the due tasks and never throws. After a failure it returns whatever rows were
        /// added before the exception, possibly none.
        /// </summary>
        public static List<CleanupTask> GetEnterpriseSchedulesForCleanup(IEnterpriseScheduleLogService logService)
        {
            #region Logging

            ICodeLocation methodInfo = new CodeLocation
            {
                ClassName = typeof(EnterpriseSchedulerDBAccessorTalleNex).Name,
                FunctionName = nameof(GetEnterpriseSchedulesForCleanup)
            };

            logService.InfoLogger.EnterFunction(methodInfo);

            #endregion

            List<CleanupTask> result = new List<CleanupTask>();

            try
            {
                DateTime now = DateTime.Now;
                // A schedule cleaned within the last 23 hours is skipped. The hour of slack lets a
                // daily run at a slightly earlier clock time still qualify.
                DateTime beforeNow = now.AddHours(-23);

                using (AdminConfigDataContext ctx = new DatabaseAccessProvider().Get().Database)
                {
                    logService.InfoLogger.LogMessage($"Selecting all rows from EnterpriseSchedule table.", methodInfo);

                    // Reads the whole table and filters in code rather than in the query.
                    var allEnterpriseScheds = ctx.GetTable<EnterpriseSchedule>().Select(en => en).ToList();

                    foreach (var entSched in allEnterpriseScheds)
                    {
                        // A null CleanupTime gives a zero window end here. The lifted comparison
                        // below is false for null, so such rows are never due.
                        TimeSpan endTime = entSched.CleanupTime.GetValueOrDefault();
                        endTime = endTime.Add(new TimeSpan(0, 30, 0));

                        StringBuilder stringBuilder = new StringBuilder($"Evaluating row in {nameof(RCWebViewDBLibrary.Models.EnterpriseSchedule)} table with Id \"{entSched.Id}\" to see if it is due for clean up.");
                        stringBuilder.AppendLine("Result was : ");

                        // Example: CleanupTime 02:00 gives a window up to 02:30. At 02:15, an
                        // enabled row last cleaned yesterday at 02:10 (more than 23 hours ago) is
                        // due. At 02:40, or with a last clean of 04:00 yesterday, it is not.
                        if (entSched.CleanupEnabled == true &&
                            (entSched.LastCleaned == null || entSched.LastCleaned <= beforeNow) &&
                            entSched.CleanupTime <= now.TimeOfDay && now.TimeOfDay <= endTime)
                        {
                            // A schedule with no dormant-day count gets a default of 7.
                            result.Add(new CleanupTask(entSched.Id, entSched.CleanupDaysDormant != null ? (int)entSched.CleanupDaysDormant : 7));
                            stringBuilder.Append("due for clean up now.");
                        }
                        else
                        {
                            stringBuilder.Append("NOT due for clean up now.");
                        }

                        logService.InfoLogger.LogMessage(stringBuilder.ToString(), methodInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Stores the exception through the legacy accessor and then logs it, so a failure
                // leaves a record in both places.
                LegacyDataAccessor.InsertException(ex);
                logService.ErrorLogger.LogException(ex, methodInfo, "Failed to get clean up tasks that maybe due for clean up now.");
            }

            #region Logging

            KeyValuePair<string, string>[] output = new[]
            {
                new KeyValuePair<string, string>("List of CleanupTask", $"Contains {result.Count} entries.")
            };

            logService.InfoLogger.ExitFunction(methodInfo, output);

            #endregion

            return result;
        }
    }
}
