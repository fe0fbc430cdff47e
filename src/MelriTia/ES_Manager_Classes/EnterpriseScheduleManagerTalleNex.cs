/*
 * Works out how far an asynchronous enterprise-schedule clean-up has progressed for one process id
 * and, once every child task has finished, finalises it. CleanupStatus reads the child task rows
 * for the process and passes each one to CheckResults. CheckResults counts the finished tasks and
 * adds the failed ones to the result's error list. From those counts CleanupStatus picks an
 * overall status string and enum, fills an ESCleanupResult and calls CleanupComplete once nothing
 * is still waiting. Any failure along the way is logged, and the caller gets an Unknown result
 * back.
 */
namespace MelriTia.ES_Manager_Classes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::MelriTia.ES_Interface;
    using Reliable.CrossCuttingServices.Logging;
    using Reliable.WebView.Core.Legacy;
    using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
    using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
    using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities;

    public class EnterpriseScheduleManagerTalleNex : EnterpriseScheduleManager
    {
        /// <summary>
        /// A child task whose Status equals this value is still pending; CheckResults treats every
        /// other status as finished.
        /// </summary>
        private const int WaitingStatus = 510;

        /// <summary>
        /// When no log service is passed, a do-nothing fake stands in, so the logging calls below
        /// never need a null check. CleanupStatus does the same.
        /// </summary>
        public EnterpriseScheduleManagerTalleNex(int entId, bool autoCleanup = false, IEnterpriseScheduleLogService logService = null)
        {
            if (logService == null)
            {
                logService = new FakeEnterpriseScheduleLogService();
            }

            #region Logging

            ICodeLocation methodInfo = new CodeLocation
            {
                ClassName = typeof(EnterpriseScheduleManagerTalleNex).Name,
                FunctionName = nameof(EnterpriseScheduleManagerTalleNex)
            };

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("entId", $"{entId}")
            };

            logService.InfoLogger.EnterFunction(methodInfo, parameters.ToArray());

            #endregion

            EntId = entId;
            AutoCleanup = autoCleanup;

            #region Logging

            logService.InfoLogger.ExitFunction(methodInfo);

            #endregion
        }

        /// <summary>
        /// Sets EntId to 0 and leaves AutoCleanup at its default.
        /// </summary>
        public EnterpriseScheduleManagerTalleNex()
        {
            EntId = 0;
        }

        /// <summary>
        /// Returns counts, errors and an overall status for the process. It does not throw: any
        /// exception becomes an Unknown status. An abort value of 1 first deletes the async status
        /// row.
        /// </summary>
        public ESCleanupResult CleanupStatus(string processId, int abort = 0, IEnterpriseScheduleLogService logService = null)
        {
            if (logService == null)
            {
                logService = new FakeEnterpriseScheduleLogService();
            }

            #region Logging

            CodeLocation methodInfo = new CodeLocation
            {
                ClassName = typeof(EnterpriseScheduleManagerTalleNex).Name,
                FunctionName = nameof(CleanupStatus)
            };

            var parameters = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("processId", processId),
                new KeyValuePair<string, string>("abort", $"{abort}")
            };

            logService.InfoLogger.EnterFunction(methodInfo, parameters.ToArray());

            #endregion
            ESCleanupResult result = new ESCleanupResult();
            try
            {
                // Only the exact value 1 aborts; any other value skips the delete. The task rows
                // are still read afterwards, so an aborted process still gets a status.
                if (abort == 1)
                {
                    LegacyDataAccessor.DeleteAsyncStatus(processId, logService);
                }

                // A null list means no task data could be found for the process and goes to the
                // Unknown branch. An empty list is handled by this branch instead.
                List<EnterpriseScheduleResult> eSResultsList = EnterpriseSchedulerDBAccessor.GetEnterpriseSchedTasks(processId, logService);
                if (eSResultsList != null)
                {
                    int totalChildSched = eSResultsList.Count;
                    int completedChildSched = 0;
                    bool hasError = false;
                    int systemId = 0;

                    int? userId = null;
                    string ipAddress = string.Empty;
                    string changeReason = string.Empty;

                    foreach (var item in eSResultsList)
                    {
                        bool hasChildSchedErr = false;
                        // The ref arguments carry systemId, the completed count and the shared
                        // result (with its growing error list) from one item to the next.
                        CheckResults(item, ref systemId, ref completedChildSched, ref result, out hasChildSchedErr);

                        // If several rows carry a user, the last one read supplies the user, IP
                        // address and change reason passed to CleanupComplete.
                        if (item.UserId != null)
                        {
                            userId = item.UserId;
                            ipAddress = item.IpAddress;
                            changeReason = item.ChangeReason;
                        }

                        if (hasChildSchedErr)
                        {
                            hasError = true;
                        }
                    }

                    result.hasError = hasError;
                    // Example: 5 tasks, 3 finished, one of them failed gives "incomplete". With
                    // all 5 finished and one failed, the result is "error" with the BACnet error
                    // status. With all 5 finished and none failed, it is "success".
                    if (hasError)
                    {
                        if (completedChildSched == totalChildSched)
                        {
                            result.error = "error";
                            result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_BACnetError;
                        }
                        else
                        {
                            result.error = "incomplete";
                            result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_ValidationInProgress;
                        }
                    }
                    else if (completedChildSched == totalChildSched)
                    {
                        result.error = "success";
                        result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Success;
                    }
                    else
                    {
                        result.error = "incomplete";
                        result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_ValidationInProgress;
                    }

                    logService.InfoLogger.LogMessage($"Completed clean up tasks {completedChildSched}/{totalChildSched}. Overall status for Process Id {processId} is \"{result.error}\"", methodInfo);
                    // Finalising happens only when no task is still waiting, whatever the errors.
                    // An empty list gives 0/0, which reports "success" and also reaches this call.
                    if (completedChildSched == totalChildSched)
                    {
                        CleanupComplete(processId, hasError, userId, ipAddress, changeReason, logService);
                    }

                    result.completeSchedules = completedChildSched;
                    result.totalSchedules = totalChildSched;
                    result.processId = processId;
                }
                else
                {
                    // Clears the async status for a process with no readable tasks, so later polls
                    // cannot find it either.
                    LegacyDataAccessor.DeleteAsyncStatus(processId, logService);
                    result.error = "Unknown";
                    result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown;
                    result.processId = processId;
                }
            }
            catch (Exception ex)
            {
                // Counts and the process id already written to the result keep their values. Only
                // the status fields are overwritten.
                result.error = "Unknown";
                result.status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown;
                logService.ErrorLogger.LogException(ex, methodInfo, "We failed to get clean up status for auto clean up related to Process Id \"" + processId + "\"");
            }

            #region Logging

            // Logs the returned fields as strings, with the status as its integer value.
            var exitParams = new[]
            {
                new KeyValuePair<string, string>("processId", result.processId),
                new KeyValuePair<string, string>("entId", result.entId.ToString()),
                new KeyValuePair<string, string>("error", result.error),
                new KeyValuePair<string, string>("completeSchedules", result.completeSchedules.ToString()),
                new KeyValuePair<string, string>("hasError", result.hasError.ToString()),
                new KeyValuePair<string, string>("totalSchedules", result.totalSchedules.ToString()),
                new KeyValuePair<string, string>("status", ((int)result.status).ToString())
            };

            logService.InfoLogger.ExitFunction(methodInfo, exitParams);
            #endregion

            return result;
        }

        /// <summary>
        /// Looks at one child task. It counts the task as completed unless it is waiting, records a
        /// ScheduleError when a completed task reports an error, and sets hasError only for that
        /// case.
        /// </summary>
        protected void CheckResults(EnterpriseScheduleResult result, ref int systemId, ref int completed, ref ESCleanupResult res, out bool hasError)
        {
            hasError = false;

            // Keeps the first nonzero SystemId seen across the loop. Later items do not replace
            // it.
            if (systemId == 0 && result.SystemId != 0)
            {
                systemId = result.SystemId;
            }

            // A waiting task counts toward neither completion nor errors, even if its HasError
            // flag is set.
            if (result.Status != WaitingStatus)
            {
                completed++;

                if (result.HasError)
                {
                    hasError = true;
                    ScheduleError se = new ScheduleError();
                    se.scheduleMne = result.ScheduleMne;
                    se.error = result.Error;
                    se.status = (ErrorStatusEnterpriseSched)result.Status;
                    se.block = result.Label;
                    // A missing BlockID is recorded as 0.
                    se.blockId = result.BlockID != null ? (int)result.BlockID : 0;
                    se.systemId = result.SystemId;
                    res.errors.Add(se);
                }
            }
        }
    }
}
