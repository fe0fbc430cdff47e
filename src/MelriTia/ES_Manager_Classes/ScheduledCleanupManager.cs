/*
 * Runs three recurring background jobs for enterprise schedules, each driven by its own
 * System.Timers timer started in the constructor: a 60-second job that starts schedule cleanups
 * and polls them until they finish, a 1-second job that hands each enterprise schedule id to a
 * CleanupEventsInController worker task, and a 15-minute job that hands each id to an
 * UpdateEventsInController worker. Each handler disables its timer while it runs and re-enables it
 * at the end, so the next interval is timed from the end of the previous pass. The two per-id jobs
 * keep a dictionary of tasks, and a new worker for an id is started only when none exists or the
 * previous one has completed. The constructor also resets processing state in the database and
 * fires a one-off retry of queued items. Close stops the timers.
 */
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.CrossCuttingServices.Logging;
using Reliable.WebView.Core.Legacy;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
using MelriTia.ES_Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>
    /// Construction starts all three timers and the startup retry, so there is no separate start
    /// call.
    /// </summary>
    public class ScheduledCleanupManager
    {
        /// <summary>
        /// Cleanups started by OnTimer that are still being polled. An item leaves the list once
        /// its status reports complete equal to total, and an empty list is what lets the finishing
        /// database steps in OnTimer run.
        /// </summary>
        private readonly List<CleanupTask> cleanupTasks;
        private readonly Timer cleanupTimer;

        /// <summary>
        /// Keyed by enterprise schedule id and holding the last worker task started for that id by
        /// OnCleanupToControllerTimer. Entries are replaced but never removed, so it keeps one
        /// entry per id ever seen.
        /// </summary>
        private readonly Dictionary<int, Task> cleanupToControllerTasks;
        private readonly Timer cleanupToControllerTimer;

        /// <summary>
        /// Uses the same scheme as cleanupToControllerTasks, for the UpdateEventsInController
        /// workers started by OnSyncDBRecordsTimer.
        /// </summary>
        private readonly Dictionary<int,Task> databaseSyncTasks;

        /// <summary>
        /// Used for most logging and passed to database calls, though the cleanup handlers log some
        /// messages through a separate per-pass instance.
        /// </summary>
        private readonly IEnterpriseScheduleLogService logService;

        private readonly Timer syncDBTimer;

        /// <summary>
        /// Set when OnTimer starts at least one new cleanup. Once the list empties again, it
        /// triggers the controller index update and empty-event cleanup once, and then it is
        /// cleared.
        /// </summary>
        private bool reorderScheduleEvents = false;

        /// <summary>
        /// These names are used only to build log messages.
        /// </summary>
        private readonly string logCleanUpTaskName = "Clean Up";
        private readonly string logCleanUpToControllerTaskName = "Clean Up To Controller";
        private readonly string logSyncDbTaskName = "Sync Database";

        public ScheduledCleanupManager(IEnterpriseScheduleLogService logService)
        {
            this.logService = logService;

            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "ScheduledCleanupManager" };
            var logger = logService.InfoLogger;

            logger.EnterFunction(loc);

            // Called before any timer is created or started, so this reset finishes before the
            // first handler can run.
            LegacyDataAccessor.ResetAllProcessingScheduleEvents(logService);

            // Reset this flag to false in case the service was stopped without shutting it down
            // otherwise, this application may remain in a locked state
            reorderScheduleEvents = false;

            // Initial values at startup
            var startMessage = "Setting up the handler to process the \"{0}\" tasks at {1} interval";

            // Clean up schedules
            logger.LogMessage(string.Format(startMessage, logCleanUpTaskName, "60 Seconds"), loc);
            cleanupTasks = new List<CleanupTask>();
            cleanupTimer = new Timer(60000);
            cleanupTimer.Elapsed += OnTimer;
            cleanupTimer.Start();

            // Sync database
            logger.LogMessage(string.Format(startMessage, logSyncDbTaskName, "15 Minutes"), loc);

            databaseSyncTasks = new Dictionary<int, Task>();
            // 15 * 1000 * 60 = 900000 ms, the 15 minutes named in the log line.
            syncDBTimer = new Timer(15 * 1000 * 60);
            syncDBTimer.Elapsed += OnSyncDBRecordsTimer;
            syncDBTimer.Start();

            // Clean up to Controller
            logger.LogMessage(string.Format(startMessage, logCleanUpToControllerTaskName, "1 Second"), loc);
            cleanupToControllerTasks = new Dictionary<int, Task>();
            // Because the handler disables the timer while it works, a pass that takes longer than
            // 1000 ms delays the next one instead of being timed from the previous tick.
            cleanupToControllerTimer = new Timer(1000);
            cleanupToControllerTimer.Elapsed += OnCleanupToControllerTimer;
            cleanupToControllerTimer.Start();

            // --- --- --- --- --- --- --- --- ---

            Task.Run(() => RetryAllEnterpriseScheduleQueueItems());

            logger.ExitFunction(loc);
        }

        /// <summary>
        /// Stops only the timers; worker tasks already started and the startup retry are neither
        /// awaited nor cancelled here.
        /// </summary>
        public void Close()
        {
            cleanupToControllerTimer.Stop();
            syncDBTimer.Stop();
            cleanupTimer.Stop();
        }

        /// <summary>
        /// Every second, starts or skips a cleanup worker for each enterprise schedule id. All
        /// per-id decisions are collected in one StringBuilder and written as a single message at
        /// the end of the pass, through a log service created for this pass.
        /// </summary>
        public void OnCleanupToControllerTimer(Object sender, ElapsedEventArgs args)
        {
            var tempLogger = new FakeEnterpriseScheduleLogService();

            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "OnCleanupToControllerTimer" };
            var logger = tempLogger.InfoLogger;
            logger.EnterFunction(loc);

            // An Elapsed event raised while another pass has the timer disabled sees Enabled false
            // and returns without touching the shared dictionary.
            if (cleanupToControllerTimer.Enabled)
            {
                cleanupToControllerTimer.Enabled = false;

                try
                {
                    var logDetails = new StringBuilder("Begin processing the OnCleanupToControllerTimer timer handler");
                    logDetails.AppendLine();

                    var allEnterpriseScheduleIds = EnterpriseSchedulerDBAccessor.GetAllEnterpriseScheduleIds(tempLogger);
                    foreach (var id in allEnterpriseScheduleIds)
                    {
                        if (cleanupToControllerTasks.TryGetValue(id, out var task))
                        {
                            if (task.IsCompleted)
                            {
                                logDetails.AppendLine($"Starting a new clean up task for Enterprise Schedule Id {id}. Previously started task had already completed.");
                                // For example, with ids 3 and 5, where 3's task is done and 5's is
                                // still running, 3 gets a new task and 5 is only logged. The
                                // lambda captures the foreach variable, which C# scopes per
                                // iteration, so each task receives its own id.
                                cleanupToControllerTasks[id] = Task.Factory.StartNew(() => CleanupEventsInController(id));
                            }
                            else
                            {
                                logDetails.AppendLine($"A clean up task for Enterprise Schedule Id {id} is already running");
                            }
                        }
                        else
                        {
                            logDetails.AppendLine($"Starting a new clean up task for Enterprise Schedule Id {id}.");
                            cleanupToControllerTasks[id] = Task.Factory.StartNew(() => CleanupEventsInController(id));
                        }
                    }

                    logDetails.AppendLine("Finished processing the OnCleanupToControllerTimer timer handler");

                    tempLogger.InfoLogger.LogMessage(logDetails.ToString(), loc);

                    logger.ExitFunction(loc);
                }
                finally
                {
                    // Placed in finally, so the timer resumes even if reading ids or starting
                    // tasks throws; the exception itself is not caught in this method.
                    cleanupToControllerTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Every 15 minutes, starts an UpdateEventsInController worker for each enterprise schedule
        /// id that has no worker or whose previous worker has finished. Ids with a running worker
        /// are skipped without a log entry.
        /// </summary>
        public void OnSyncDBRecordsTimer(Object sender, ElapsedEventArgs args)
        {
            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "OnSyncDBRecordsTimer" };
            logService.InfoLogger.EnterFunction(loc);
            if (syncDBTimer.Enabled)
            {
                syncDBTimer.Enabled = false;

                try
                {
                    // Before sending updates, update all invalid time values before Clean-Up To Controller
                    EnterpriseSchedulerDBAccessor.ResetInvalidTimeValues(logService);

                    var allEnterpriseScheduleIds = EnterpriseSchedulerDBAccessor.GetAllEnterpriseScheduleIds(logService);
                    foreach (var id in allEnterpriseScheduleIds)
                    {
                        if (databaseSyncTasks.TryGetValue(id, out var task))
                        {
                            if (task.IsCompleted)
                            {
                                databaseSyncTasks[id] = Task.Factory.StartNew(() => UpdateEventsInController(id));
                            }
                        }
                        else
                        {
                            databaseSyncTasks[id] = Task.Factory.StartNew(() => UpdateEventsInController(id));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is recorded and the pass ends; the timer is re-enabled after the
                    // catch, so the whole pass runs again at the next interval.
                    GeneralDBAccessor.InsertException(ex);
                }
                syncDBTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Every 60 seconds, polls the started cleanups and drops finished ones after stamping
        /// their last-cleaned time. It then starts cleanups for the schedules the database reports
        /// as due, and when nothing remains in flight it runs the finishing steps once.
        /// </summary>
        public void OnTimer(Object sender, ElapsedEventArgs args)
        {
            var tempLogger = new FakeEnterpriseScheduleLogService();

            // Get all enterprise schedules that need to be cleaned up at this time
            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "OnTimer" };
            tempLogger.InfoLogger.EnterFunction(loc);

            if (cleanupTimer.Enabled)
            {
                cleanupTimer.Enabled = false;

                try
                {
                    tempLogger.InfoLogger.LogMessage("Searching for any completed clean up tasks", loc);

                    // Clean up completed schedules
                    for (var i = cleanupTasks.Count - 1; i >= 0; --i)
                    {
                        // The loop walks from the end, so RemoveAt(i) never shifts an item that
                        // has not been visited yet.
                        var task = cleanupTasks[i];

                        logService.InfoLogger.LogMessage($"Getting status of clean up task with Process Id \"{task.ProcessId}\" and Enterprise Schedule Id \"{task.EnterpriseSchedId}\"", loc);

                        var status = task.ScheduleManager.CleanupStatus(task.ProcessId, 0);
                        // Check to see if it's complete
                        if (status.completeSchedules == status.totalSchedules)
                        {
                            // Reached when complete equals total, so a status of 0 of 0 also
                            // counts as finished here, unlike in CleanupEventsInController, which
                            // requires a total above zero.
                            EnterpriseSchedulerDBAccessor.UpdateLastCleaned(task.EnterpriseSchedId, logService);

                            logService.InfoLogger.LogMessage($"Removing a completed clean up task with Process ID \"{task.ProcessId}\" from in-memory list.", loc);

                            cleanupTasks.RemoveAt(i);
                        }
                    }

                    var allEnterpriseSchedules = EnterpriseSchedulerDBAccessorTalleNex.GetEnterpriseSchedulesForCleanup(tempLogger);
                    if (allEnterpriseSchedules.Any())
                    {
                        logService.InfoLogger.LogMessage($"Adding {allEnterpriseSchedules.Count} new clean up tasks to in-memory clean up tasks list.", loc);
                    }

                    // Start a new processing
                    foreach (var sched in allEnterpriseSchedules)
                    {
                        // Whether a schedule is already listed depends on how CleanupTask defines
                        // equality, since Contains uses it. A new entry gets its ProcessId from
                        // CleanupEntSchedule before it is added, so the log line just below prints
                        // the value as loaded.
                        if (!cleanupTasks.Contains(sched))
                        {
                            logService.InfoLogger.LogMessage($"Adding new clean up task with Process Id \"{sched.ProcessId}\" to in-memory list.", loc);

                            sched.ProcessId = sched.ScheduleManager.CleanupEntSchedule(sched.EnterpriseSchedId,
                                                                                      sched.DaysDormant,
                                                                                      true,
                                                                                      logService: logService);
                            cleanupTasks.Add(sched);
                            // Any newly started cleanup arms the finishing steps further down.
                            reorderScheduleEvents = true;
                        }
                        else
                        {
                            logService.InfoLogger.LogMessage($"Ignored adding new clean up task with Process Id \"{sched.ProcessId}\" to in-memory list. This task is already in the list", loc);
                        }
                    }

                    tempLogger.InfoLogger.LogMessage($"Current number of {logCleanUpTaskName} items found in-memory list is {cleanupTasks.Count}", loc);

                    // Runs only on a pass that ends with an empty list after at least one cleanup
                    // was started since the flag was last cleared. For example, two cleanups
                    // started on one pass and both found complete two passes later trigger these
                    // steps once, on that later pass.
                    if (!cleanupTasks.Any() && reorderScheduleEvents)
                    {
                        // Once all of the events complete, reset the flag back to false
                        reorderScheduleEvents = false;
                        // The flag is cleared before the database calls, so if one of them throws,
                        // the catch logs it and these steps are not repeated on the next pass.
                        EnterpriseSchedulerDBAccessor.UpdateControllerIndex(logService);

                        // Clean up any time events, events from performing a delete, but still showing up if active
                        EnterpriseSchedulerDBAccessor.CleanUpEmptyEvents(logService);
                        EnterpriseSchedulerDBAccessor.CleanUpEmptyTimeEvents(logService);
                    }
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                    logService.ErrorLogger.LogException(ex, loc, $"Timer handler \"OnTimer\" failed to process {logCleanUpTaskName} tasks");
                }

                cleanupTimer.Enabled = true;
            }
            tempLogger.InfoLogger.ExitFunction(loc);
        }

        /// <summary>
        /// Worker for one enterprise schedule id, started from OnCleanupToControllerTimer. It pulls
        /// pending cleanup rows, runs CleanScheduleTask for each and waits for all, then checks
        /// every distinct process id and, when that process is fully complete, starts calendar
        /// deletion once per system. Messages collect in logDetails, which the row tasks also
        /// receive, and are written only if rows were pulled.
        /// </summary>
        protected void CleanupEventsInController(int enterpriseScheduleId)
        {
            EnterpriseScheduleManager manager;

            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "CleanupEventsInController" };

            var logDetails = new StringBuilder($"Pulling first 20 clean up task for Enterprise Schedule Id {enterpriseScheduleId} from in-memory list");
            var didSomething = false;

            try
            {
                var schedulesToCleanup = EnterpriseSchedulerDBAccessor.PullSchedulesToCleanup(enterpriseScheduleId);
                if (schedulesToCleanup.Count > 0)
                {
                    didSomething = true;

                    logDetails.AppendLine($"Starting to process {schedulesToCleanup.Count} clean up tasks");

                    // One manager is shared by all the row tasks and by the calendar deletions
                    // below.
                    manager = new EnterpriseScheduleManager();

                    // Remove events
                    var tasks = schedulesToCleanup
                        .Select(schedID => manager.CleanScheduleTask(schedID.ScheduleId,
                                                                      schedID.SystemId,
                                                                      schedID.ScheduleMne,
                                                                      schedID.EnterpriseScheduleId,
                                                                      schedID.ProcessId,
                                                                      schedID.TaskId,
                                                                      schedID.DaysOfDormancy,
                                                                      schedID.UserId,
                                                                      schedID.IpAddress,
                                                                      logDetails,
                                                                      logService))
                        .ToArray();

                    // The WaitAll below blocks this worker until every row task ends. If any of
                    // them faulted, it throws an AggregateException, which skips the status checks
                    // and lands in the catch.
                    logDetails.AppendLine($"Waiting on all {schedulesToCleanup.Count} clean up tasks to complete");

                    // Wait for all the events to get cleaned up
                    Task.WaitAll(tasks);

                    // True only when every pulled row is marked auto cleanup. The list is
                    // non-empty here, so All cannot be true vacuously.
                    var isAutoCleanup = schedulesToCleanup.All(sched => sched.IsAutoCleanup);

                    var es = new EnterpriseScheduleManagerTalleNex(enterpriseScheduleId, isAutoCleanup);

                    // A deferred query, evaluated again by Any, Count and the foreach. For
                    // example, rows with process ids 7, 7 and 9 yield 7 and 9.
                    var processIds = schedulesToCleanup
                                        .Select(sched => sched.ProcessId)
                                        .Distinct();

                    if (processIds.Any())
                    {
                        logDetails.AppendLine($"Checking status of {processIds.Count()} process Ids");
                    }

                    // Check the status of the schedules being cleaned up
                    foreach (var processId in processIds)
                    {
                        logDetails.AppendLine();
                        logDetails.AppendLine($"Getting status of process id {processId}");

                        var status = es.CleanupStatus(processId, 0);
                        if (status.totalSchedules > 0)
                        {
                            logDetails.AppendLine($"Finished {status.completeSchedules} / {status.totalSchedules}");
                        }
                        else
                        {
                            logDetails.AppendLine($"There were no clean up tasks for process id {processId}");
                        }

                        // Check to see if it's complete
                        if (status.totalSchedules > 0 && status.totalSchedules == status.completeSchedules)
                        {
                            // Reached only for a nonzero total, so 0 of 0 skips calendar cleanup.
                            // Rows are grouped by SystemId and the first of each group kept, so
                            // rows 7/A, 7/A and 7/B start deletion once for system A and once for
                            // system B.
                            var processedSchedules = schedulesToCleanup
                                .Where(sched => sched.ProcessId == processId)
                                .GroupBy(sched => sched.SystemId)
                                .Select(sched => sched.First())
                                .ToList();

                            logDetails.AppendLine($"All clean up tasks for process id {processId} were completed. Starting the calendar clean up process.");

                            // Delete enterprise schedule calendars
                            var calendarTasks = processedSchedules
                                                    .Select(esSched => manager.DeleteCalendarsTask(esSched.EnterpriseScheduleId,
                                                                                                    esSched.SystemId,
                                                                                                    logService))
                                                    .ToArray();

                            // Can't just wait on the tasks to exit, this would generate too many threads when servers are scheduled
                        }
                        else
                        {
                            logDetails.AppendLine($"Not all clean up tasks for process id {processId} were completed. Skipping the calendar clean up process.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                logService.ErrorLogger.LogException(ex, loc, $"Failed during the process of clean up tasks for Enterprise Schedule Id {enterpriseScheduleId}");
            }

            // Only pulled rows set didSomething, so the frequent passes with nothing to clean
            // leave no info log. An exception after rows were pulled still writes what had been
            // collected.
            if (didSomething)
            {
                logService.InfoLogger.LogMessage(logDetails.ToString(), loc);
            }
        }

        /// <summary>
        /// Worker started by OnSyncDBRecordsTimer for one id. It reads that schedule's non-pending
        /// queue items and sends them through UpdateEventsForSchedules. ExitFunction sits after the
        /// catch, so the exit is logged whether or not the work failed.
        /// </summary>
        protected void UpdateEventsInController(int enterpriseScheduleId)
        {
            var loc = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "UpdateEventsInController" };
            // Attaches the id to the entry log record.
            var locPairs = new[] { new KeyValuePair<string, string>("enterpriseScheduleId", enterpriseScheduleId.ToString()) };

            try
            {
                logService.InfoLogger.EnterFunction(loc, locPairs);

                var esqIdList = EnterpriseSchedulerDBAccessor.GetNonPendingESQueueItems(enterpriseScheduleId, logService);

                var manager = new EnterpriseScheduleManagerTalleNex(enterpriseScheduleId, false, logService);

                manager.UpdateEventsForSchedules(esqIdList, logService);
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                logService.ErrorLogger.LogException(ex, loc, $"Error occured while sending updates from Enterprise Schedule Queue for Enterprise Schedule {enterpriseScheduleId}. ");
            }

            logService.InfoLogger.ExitFunction(loc);
        }

        /// <summary>
        /// Runs once, from the constructor, on a pool thread. It sends every queued item, grouped
        /// by enterprise schedule id, through UpdateEventsForSchedules, building the manager from
        /// the id alone, unlike UpdateEventsInController. A failure in one group is recorded, and
        /// the loop moves on to the next group.
        /// </summary>
        private void RetryAllEnterpriseScheduleQueueItems()
        {
            var allEsqItemGroupByEnterpriseScheduleIds = EnterpriseSchedulerDBAccessor.GetAllScheduleQueueItemsGroupedByEnterpriseScheduleId();

            foreach (var esqItemIdGroup in allEsqItemGroupByEnterpriseScheduleIds)
            {
                try
                {
                    var manager = new EnterpriseScheduleManagerTalleNex(esqItemIdGroup.Key);
                    manager.UpdateEventsForSchedules(esqItemIdGroup.ToList());
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }
            }
        }
    }
}
