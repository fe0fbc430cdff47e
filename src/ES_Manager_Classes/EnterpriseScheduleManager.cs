/*
 * Coordinates enterprise-schedule work across controllers: queuing and running per-schedule
 * cleanup, sending stored schedule events and BACnet calendar objects to devices, deleting
 * calendar objects flagged for removal, and writing audit entries for the outcomes.
 * UpdateEventsForSchedules drives the main path: it takes schedule ids in batches, groups them by
 * a device key parsed from each mnemonic, creates or checks calendars per device, then sends
 * events to devices in parallel. Per-schedule send results meet in the shared
 * EnterpriseSchedulesDBAccessor.UpdateResultsInMemory map under EntId_scheduleId keys, which
 * decide the final audit entry and are removed afterward. Cleanup process ids built as
 * (entId)-guid by CleanupEntSchedule are parsed back by CleanupComplete.
 */
using MelriTia.ES_Interface;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Components.Audit_Log;
using RCWebViewDBLibrary.Components.Audit_Log.Logging;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Reliable.CrossCuttingServices.Logging;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
using Reliable.WebView.Core.Legacy;
namespace MelriTia.ES_Manager_Classes
{
    /// <summary>
    /// Instance state is limited to EntId and AutoCleanup, which most methods read instead of
    /// taking parameters, so an instance works on one enterprise schedule at a time. EntId must be
    /// set before UpdateSchedule, UpdateEventsForSchedules, UpdateCalendarsToController or
    /// DeleteCalendarObjects run, because they read it to build keys, pull calendars and write
    /// audit entries.
    /// </summary>
    public class EnterpriseScheduleManager
    {
        #region Class Properties
        /// <summary>
        /// Group 1 is the first run of digits and is treated as the device number; for example
        /// "AB12CD3" gives groups "12", "CD" and "3". A mnemonic without a digits, non-digits,
        /// digits sequence does not match, and the callers then skip the schedule and log an error.
        /// </summary>
        public const string ScheduleMnemonicPattern = @"(\d+)(\D+)(\d+)";
        /// <summary>
        /// Read to build the EntId_scheduleId result keys, to filter results in the shared
        /// in-memory map, to pull pending calendars and to fill audit entries; with the default of
        /// 0 those lookups target enterprise schedule 0.
        /// </summary>
        public int EntId { get; set; }

        /// <summary>
        /// This class only reads this flag: it chooses between the auto and manual wording of the
        /// audit entries in CleanupComplete and LogScheduleCleanupError, and while it is false
        /// every such entry is recorded as a manual cleanup.
        /// </summary>
        protected bool AutoCleanup { get; set; }
        #endregion

        #region Interface Implemenation

        /// <summary>
        /// Inits the cleanup task for a singlge schedule.
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <returns>Returns the task running the clean up.</returns>
        public Task<EnterpriseScheduleResult> CleanScheduleTask(int schedId, int systemId, string scheduleMne, int entId,
            string processId, int taskId, int daysOfDormancy,
            int? userId, string ipAddress, StringBuilder logDetails, IEnterpriseScheduleLogService logService)
        {
            // The header is written to the caller's builder synchronously, before the task starts,
            // so the caller can read it as soon as this returns; the detailed log that
            // CleanSchedule builds goes to logService, not into this builder.
            logDetails.AppendLine();
            logDetails.AppendLine("Starting a task to process clean up task:");
            logDetails.AppendLine(string.Format("Enterprise Schedule Id: {0}", entId));
            logDetails.AppendLine(string.Format("System Id: {0}", systemId));
            logDetails.AppendLine("Process Id: " + processId);
            logDetails.AppendLine(string.Format("Schedule Id: {0}", schedId));
            logDetails.AppendLine("Schedule Mnemonic: " + scheduleMne);
            logDetails.AppendLine(string.Format("Task Id: {0}", taskId));
            logDetails.AppendLine(string.Format("Days of Dormancy: {0}", daysOfDormancy));

            // The task runs CleanSchedule on the thread pool and completes with its
            // EnterpriseScheduleResult; since CleanSchedule catches exceptions in its main body, a
            // failed cleanup normally shows up as HasError on the result rather than as a faulted
            // task.
            return Task<EnterpriseScheduleResult>.Factory.StartNew(() =>
            {
                return CleanSchedule(schedId, systemId, scheduleMne, entId, processId, taskId, daysOfDormancy,
                    userId, ipAddress, logService);
            });
        }

        /// <summary>
        /// Clean ups the entire enterprise schedule.
        /// </summary>
        /// <param name="entId">Enterprise schedule identifier</param>
        /// <param name="daysOfDormancy">Days of dormancy</param>
        /// <returns>Returns the process id.</returns>
        public string CleanupEntSchedule(int entId, int daysOfDormancy, bool isAutoCleanup, int? userId = null, string ipAddress = null, string changeReason = "", IEnterpriseScheduleLogService logService = null)
        {
            // Callers may omit the log service; a fake one is used so every later logService call
            // can run without null checks.
            if (logService == null)
            {
                logService = new FakeEnterpriseScheduleLogService();
            }

            ICodeLocation codeLocation = new CodeLocation
            {
                ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(CleanupEntSchedule)
            };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>(nameof(entId), entId.ToString()),
                new KeyValuePair<string, string>(nameof(daysOfDormancy), daysOfDormancy.ToString()),
                new KeyValuePair<string, string>(nameof(isAutoCleanup), isAutoCleanup.ToString()));

            // Stays empty on failure, so an empty return value is how callers learn that nothing
            // was queued.
            string ProcessId = string.Empty;

            try
            {
                // All schedules of the enterprise schedule are fetched first; the process id is
                // created only after that succeeds, so a failed lookup returns an empty id.
                List<CreateESSave> EntSchedules = EnterpriseSchedulerDBAccessor.GetSchedulesInEnterprise(entId, logService);
                // For entId 12 this yields "(12)-" followed by a new GUID; the parenthesised
                // number is what CleanupComplete's \((\d+)\) pattern recovers to write the audit
                // entry, so this format and that pattern must change together.
                ProcessId = string.Format("({0})-{1}", entId, Guid.NewGuid().ToString());

                // The async status is created before the schedules are queued; because the list is
                // passed by ref, AddSchedulesToCleanup receives whichever list CreateAsynStatus
                // leaves in EntSchedules.
                LegacyDataAccessor.CreateAsynStatus(ref EntSchedules, ProcessId, userId, ipAddress, changeReason, logService);
                EnterpriseSchedulerDBAccessor.AddSchedulesToCleanup(entId, ProcessId, daysOfDormancy, EntSchedules, userId, ipAddress, isAutoCleanup, logService);
            }
            catch (Exception ex)
            {
                // A process id that was already built is cleared, so a failure at either database
                // step returns an empty id; the exception is stored and logged, not rethrown.
                ProcessId = string.Empty;
                GeneralDBAccessor.InsertException(ex);
                logService.ErrorLogger.LogException(ex, codeLocation,"Failed while trying to queue up old schedule events for clean up");
            }


            logService.InfoLogger.ExitFunction(codeLocation, new KeyValuePair<string, string>("processId", ProcessId));
            return ProcessId;
        }

        /// <summary>
        /// Deletes the calendars task.
        /// </summary>
        /// <param name="entId">The Enterprise Schedule id.</param>
        /// <param name="systemId">The system id.</param>
        /// <returns>Task.</returns>
        public Task DeleteCalendarsTask(int entId, int systemId, IEnterpriseScheduleLogService logService)
        {
            // DeleteCalendars catches and stores its own exceptions, so those do not fault the
            // returned task.
            return Task.Factory.StartNew(() => { DeleteCalendars(entId, systemId, logService); });
        }

        /// <summary>
        /// Updates an individual enterprise schedule.  This updates a single schedule to all applicable systems.  
        /// </summary>
        /// <param name="scheduleId">The schedule identifier associated with the schedule.</param>
        /// <param name="writeToAudit">if set to true [write to audit].</param>
        public void UpdateSchedule(int scheduleId, bool writeToAudit = false)
        {
            try
            {
                // The system id and schedule mnemonic are each looked up once and drive every
                // later step: the device key, the schedule lookup on the device, the
                // ScheduleManager and the calendar deletion.
                var systemId = EnterpriseSchedulerDBAccessor.GetSystemIdFromSchedId(scheduleId);
                var scheduleMne = EnterpriseSchedulerDBAccessor.GetScheduleMnemonicByScheduleId(scheduleId);
                // For mnemonic "XSCHED1" on system 7 the key is "X|7". If "SCHED" is not in the
                // mnemonic, IndexOf returns -1, Substring throws ArgumentOutOfRangeException and
                // the catch below stores it, so nothing is sent for this schedule.
                var deviceMne = scheduleMne.Substring(0, scheduleMne.IndexOf("SCHED")) + "|" + systemId;

                Dictionary<string, JObject> calendarErrors = new Dictionary<string, JObject>();

                JObject bacnetError;
                // Calendar errors for this single schedule are stored under the device key so
                // SendEventsFromDatabase receives them; a fake log service is passed, so this
                // call's trace is not kept anywhere.
                CreateCalendarsForDevice(new List<int> { scheduleId }, new FakeEnterpriseScheduleLogService(), out bacnetError);

                //For a Device: Calendars either fail or succeed on the whole device
                if (bacnetError != null)
                {
                    calendarErrors[deviceMne] = bacnetError;
                }

                // Keeps the text through the five letters of "SCHED": "XSCHED1" becomes "XSCHED".
                // With the system id it selects every schedule on the same device, not just this
                // one.
                string deviceMneNoDeviceId = scheduleMne.Substring(0, scheduleMne.IndexOf("SCHED") + 5);

                var scheduleIdsOnDevice =
                    EnterpriseSchedulerDBAccessor.GetScheduleIdsOnDevice(systemId, deviceMneNoDeviceId);
                // The date-range flag is refreshed for all schedules on the device, whereas
                // CreateCalendarsForDevice above refreshed it only for this schedule.
                SupportDateRangeUpdater.UpdateSchedulesDateRangeFlag(scheduleIdsOnDevice,
                    new FakeEnterpriseScheduleLogService());

                ScheduleManager schedMan = new ScheduleManager(scheduleId, systemId, EntId, scheduleMne);
                string bacnetMnemonic = string.Empty;
                string errorMessage = string.Empty;
                //send group events to controller (no regions or site filters)
                switch (schedMan.SendEventsFromDatabase(calendarErrors, out bacnetMnemonic, out errorMessage))
                {
                    case (byte)EnterpriseSchedulerStatusEnum.HasErrors:
                        LogUpdateEventsFromDatabaseError(systemId, scheduleMne, errorMessage);
                        break;
                    case (byte)EnterpriseSchedulerStatusEnum.Success:
                        if (writeToAudit)
                        {
                            LogSyncronizationComplete();
                        }
                        break;
                }

                // Pushes every pending calendar for EntId, not only this schedule's; the boolean
                // result is ignored and, with no builder passed, its log text is dropped.
                UpdateCalendarsToController();

                //Check to see if any calendar objects need to be deleted
                var calendarsToDelete = EnterpriseSchedulerDBAccessor.GetCalendarsToDelete(systemId);


                // Deletion runs after events and calendars are sent and covers every calendar
                // object the database lists for this schedule's system.
                schedMan.DeleteCalendarObjects(calendarsToDelete);
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining steps; it is stored through GeneralDBAccessor
                // and not rethrown, so the caller cannot tell from this void method that the
                // update failed.
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Updates the events for schedules in Enterprise Schedule with reference to the Schedules listed in Enterprise Schedule Queue table
        /// </summary>
        /// <param name="scheduleIdsToUpdate">List of Schedule ids, as defined in Enterprise Schedule Queue table</param>
        internal void UpdateEventsForSchedules(List<int> scheduleIdsToUpdate, IEnterpriseScheduleLogService logService = null)
        {
            if (logService == null)
            {
                logService = new FakeEnterpriseScheduleLogService();
            }

            ICodeLocation codeLocation = new CodeLocation
            {
                ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(UpdateEventsForSchedules)
            };

            // A null list is treated as empty, which leads to the early return below after the
            // entry and exit are logged.
            if (scheduleIdsToUpdate == null)
            {
                scheduleIdsToUpdate = new List<int>();
            }

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>("List of scheduleIdsToUpdate",
                    $"Containing {scheduleIdsToUpdate.Count} items"));

            if (scheduleIdsToUpdate.Count < 1)
            {
                logService.InfoLogger.ExitFunction(codeLocation);
                return;
            }

            // Taken before the loop because RemoveAll below empties scheduleIdsToUpdate, which is
            // the caller's own list, so the caller gets it back empty. Duplicate ids collapse
            // here, and this set decides which in-memory results are removed at the end.
            var pendingScheduleIds = new HashSet<int>(scheduleIdsToUpdate);

            StringBuilder apiSignalrMessageBuilder = new StringBuilder(string.Format(
                "Starting the Enterprise Schedule update process for the schedules that are pending in the Enterprise Schedule Queue. This sends out all scheduled events under Enterprise Schedule Id {0}",
                EntId));

            apiSignalrMessageBuilder.AppendLine(string.Format("There are {0} schedules to update as per Enterprise Schedule Queue", scheduleIdsToUpdate.Count));

            // Each pass handles at most 20 ids: for 45 ids the passes handle 20, 20 and 5. Every
            // pass maps devices, marks the schedules pending, creates calendars, sends events and
            // deletes calendar objects before the next pass starts.
            int batchSize = 20;
            
            while (scheduleIdsToUpdate.Count > 0)
            {
                apiSignalrMessageBuilder.AppendLine(string.Format("Grabbing {0}/{1} schedules to process", batchSize, scheduleIdsToUpdate.Count));
                // Takes the first 20 entries, so duplicate ids count toward the 20; RemoveAll at
                // the end of the pass drops every occurrence of the processed ids, so the list
                // shrinks each pass and the loop ends.
                var scheduleIdsToProcess = scheduleIdsToUpdate.Take(batchSize).ToList();

                apiSignalrMessageBuilder.AppendLine("Dividing schedules up by the device they belong to");
                //map out devices with the schedules on that device.
                var scheduleIdsByDevice = GetDeviceScheduleMap(scheduleIdsToProcess, logService);

                apiSignalrMessageBuilder.AppendLine("Updating progress of schedules being processed to have a pending status in EnterpriseScheduleQueue table");
                // Every id in the batch is marked pending, including ids GetDeviceScheduleMap
                // skipped for a bad mnemonic, which are then removed from the work list without
                // any events being sent.
                EnterpriseSchedulerDBAccessor.SetSchedulesPending(scheduleIdsToProcess, logService);

                // Rebuilt for each batch and filled only by the sequential loop below; the
                // parallel sends that follow only read it, so no writes overlap with those reads.
                Dictionary<string, JObject> deviceToCalendarErrorMap = new Dictionary<string, JObject>();
                foreach (var deviceWithScheduleListPair in scheduleIdsByDevice)
                {
                    apiSignalrMessageBuilder.AppendLine(string.Format("Going through {0} schedules for device {1}",
                        deviceWithScheduleListPair.Value.Count, deviceWithScheduleListPair.Key));
                    apiSignalrMessageBuilder.AppendLine("Ensuring all blank calendar objects exist on the device");

                    JObject bacnetError;
                    //This method retrieves all ScheduleEvents for calendar creation back in Oldest to Newest order.  
                    //Per BACnet spec the BACnetCalendarEntry date values must be in chronological order, so we don't need the request to the DB to sort.  
                    CreateCalendarsForDevice(deviceWithScheduleListPair.Value.Select((schedule) => schedule.Id).ToList(),
                        logService, out bacnetError);

                    //For a Device: Calendars either fail or succeed on the whole device. We don't want it to send events if any of the calendars failed.
                    if (bacnetError != null)
                    {
                        deviceToCalendarErrorMap[deviceWithScheduleListPair.Key] = bacnetError;
                    }
                }

                apiSignalrMessageBuilder.AppendLine(string.Format("Starting simultaneous tasks to send schedules to {0} devices.", scheduleIdsByDevice.Count));
                //send schedule events for each schedule
                Parallel.ForEach(scheduleIdsByDevice.Values,
                    schedulesForDevice => { UpdateEventsInController(schedulesForDevice, deviceToCalendarErrorMap, logService); });
                apiSignalrMessageBuilder.AppendLine(string.Format("Finished simultaneous tasks to send schedules to {0} devices.", scheduleIdsByDevice.Count));

                //Check to see if any calendar objects need to be deleted
                apiSignalrMessageBuilder.AppendLine(string.Format("Getting all System Ids associated with Enterprise Schedule Id {0}", EntId));
                // Looked up again for every batch, so calendar deletion runs once per system for
                // each batch rather than once per call.
                var systemIds = EnterpriseSchedulerDBAccessor.GetSystemIdsForEnterpriseSchedule(EntId);
                apiSignalrMessageBuilder.AppendLine(string.Format("Finding and deleting calendar objects that may need to be deleted on {0} systems", systemIds.Count));
                // DeleteCalendarObjects has no exception handling of its own; an exception leaves
                // this method as an AggregateException from Parallel.ForEach, and the remaining
                // batches, the calendar push and the result cleanup below do not run.
                Parallel.ForEach(systemIds, (systemId) => { DeleteCalendarObjects(systemId, logService); });

                // Removes every occurrence of each processed id, including duplicates beyond the
                // 20 taken.
                scheduleIdsToUpdate.RemoveAll((scheduleId) => scheduleIdsToProcess.Contains(scheduleId));
            }

            // Calendars are always sent; a save without errors is only logged when no update reported errors
            if (EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.Any(updateResult =>
                                        updateResult.Value.EnterpriseScheduleId == EntId &&
                                        updateResult.Value.Result == (byte)EnterpriseSchedulerStatusEnum.Success) &&
                                        !EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.Any(
                                            updateResult => updateResult.Value.EnterpriseScheduleId == EntId &&
                                            updateResult.Value.Result == (byte)EnterpriseSchedulerStatusEnum.HasErrors))
            {
                // The saved-without-errors entry needs one more condition:
                // UpdateCalendarsToController must report that no calendar failed to send.
                if (UpdateCalendarsToController(apiSignalrMessageBuilder))
                {
                    try
                    {
                        // A failure to write this audit entry is stored and does not stop the
                        // logging and result cleanup that follow.
                        LogSavedWithOutErrors();
                    }
                    catch (Exception ex)
                    {
                        GeneralDBAccessor.InsertException(ex);
                    }
                }
            }
            else
            {
                UpdateCalendarsToController(apiSignalrMessageBuilder);
            }

            // The whole progress text is emitted as one message after all batches, so nothing from
            // this call is logged if an exception leaves the loop early.
            logService.InfoLogger.LogMessage(apiSignalrMessageBuilder.ToString(), codeLocation);

            foreach (var scheduleId in pendingScheduleIds)
            {
                // Same key format that UpdateEventsInController stores under: EntId 4 and schedule
                // 17 give "4_17". Removing the entries keeps later calls for the same EntId from
                // counting these results in the success check.
                var key = EntId + "_" + scheduleId;
                if (EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.TryRemove(key, out var value))
                {
                    value = null;
                }
            }

            //clean up cache
            foreach (var scheduleId in pendingScheduleIds)
            {
                var key = EntId + "_" + scheduleId;
                if (EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.TryRemove(key, out var value))
                {
                    value = null;
                }
            }

            logService.InfoLogger.ExitFunction(codeLocation);
        }

        /// <summary>
        /// Takes a list of Schedule ids and maps them to the device that they belong to.
        /// </summary>
        /// <param name="scheduleIds">The schedule ids.</param>
        /// <returns>Dictionary&lt;System.String, List&lt;RCWebViewDBLibrary.Models.Schedule&gt;&gt;.</returns>
        internal Dictionary<string, List<Schedule>> GetDeviceScheduleMap(List<int> scheduleIds, IEnterpriseScheduleLogService logService)
        {
            // A null list is treated as empty, giving an empty map.
            if (scheduleIds == null)
            {
                scheduleIds = new List<int>();
            }

            ICodeLocation codeLocation = new CodeLocation() { ClassName = "EnterpriseScheduleManager", FunctionName = "GetDeviceScheduleMap" };

            logService.InfoLogger.EnterFunction(codeLocation, new KeyValuePair<string, string>("List of scheduleIds", $"Containing {scheduleIds.Count} items"));

            Dictionary<string, List<Schedule>> scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId =
                new Dictionary<string, List<Schedule>>();

            StringBuilder logDetailsBuilder = new StringBuilder("Built the following map of devices and schedules :");
            logDetailsBuilder.AppendLine();

            //Collect all Schedules linked to a Device in a database object
            foreach (int scheduleId in scheduleIds)
            {
                // Two database lookups per id; the schedule supplies the mnemonic and label, and
                // the system id becomes part of the device key.
                var schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);
                var systemId = EnterpriseSchedulerDBAccessor.GetSystemIdFromSchedId(scheduleId);
                var match = Regex.Match(schedule.ScheduleBacnetMne, ScheduleMnemonicPattern);

                // The key is the device number plus "|" and the system id: mnemonic "AB12CD3" on
                // system 5 gives "12|5". Equal device numbers on different systems therefore get
                // different keys.
                if (match.Success)
                {
                    // 3 items created in Regex grouping.  We only care about the first one in the capture group
                    // For Example if the schedule is Sched1-Region2-Site3 then the groups are 
                    // - "[0]: 1-Region2"
                    // - "[1]: 1"
                    // - "[2]: -Region"
                    // - "[3]: 2"
                    var deviceMne = match.Groups[1].Value + "|" + systemId;

                    //Have to track the schedule and system id to ensure we don't grab any scheds from other systems.  
                    logDetailsBuilder.AppendLine($@"Device : ""{deviceMne}"" and Schedule : ""{schedule.Label}(ID : {schedule.Id})""");
                    // Schedules keep their input order within each device's list, and each list
                    // has at least one schedule, which UpdateEventsInController depends on when it
                    // reads the first entry.
                    if (scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId.ContainsKey(deviceMne))
                    {
                        scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId[deviceMne].Add(schedule);
                    }
                    else
                    {
                        scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId[deviceMne] = new List<Schedule>() { schedule };
                    }
                }
                else
                {
                    // An unmatched schedule is left out of the map entirely, so no calendars are
                    // created and no events are sent for it.
                    logService.ErrorLogger.LogMessage($@"Bad {nameof(Schedule.ScheduleBacnetMne)} ""{schedule.ScheduleBacnetMne}({schedule.Id})"" was ignored.", codeLocation);
                }
            }


            logService.InfoLogger.LogMessage(logDetailsBuilder.ToString(), codeLocation);
            KeyValuePair<string, string> exitFunctionArg = new KeyValuePair<string, string>("Map of devices and schedules", $"Containing {scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId.Count} items");
            logService.InfoLogger.ExitFunction(codeLocation, exitFunctionArg);

            return scheduleListWithScheduleMapKeyedOffDeviceMneAndSystemId;
        }


        #endregion

        #region Protected Cleanup Events
        /// <summary>
        /// Call when the cleanup is complete.  
        /// </summary>
        /// <param name="processId">The process identifier.</param>
        protected void CleanupComplete(string processId, bool hasErrors, int? userId, string ipAddress, string changeReason, IEnterpriseScheduleLogService logService)
        {
            // Works out the enterprise schedule id from the process id text rather than taking it
            // as a parameter, so the id must follow the "(entId)-guid" form produced by
            // CleanupEntSchedule.
            CodeLocation codeLocation = new CodeLocation { ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(CleanupComplete) };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>(nameof(processId), processId),
                new KeyValuePair<string, string>(nameof(hasErrors), hasErrors.ToString()),
                new KeyValuePair<string, string>(nameof(userId), userId.HasValue ? userId.ToString() : string.Empty),
                new KeyValuePair<string, string>(nameof(ipAddress), ipAddress),
                new KeyValuePair<string, string>(nameof(changeReason), changeReason));
            // The audit entry is written only when the async status row is deleted successfully;
            // otherwise only the entry and exit are logged.
            bool isSuccess = LegacyDataAccessor.DeleteAsyncStatus(processId, logService);

            if (isSuccess)
            {
                // For "(12)-…" group 1 is "12" and entId becomes 12; when nothing matches, group 1
                // is empty and entId stays 0, and the audit entry is then written for id 0.
                var match = Regex.Match(processId, @"\((\d+)\)");
                int entId = 0;
                if (match.Groups.Count > 1)
                {
                    entId = !string.IsNullOrEmpty(match.Groups[1].Value) ? Convert.ToInt32(match.Groups[1].Value) : 0;
                }

                // One database accessor serves both the audit logger and the log builder and is
                // disposed when the entry has been written.
                using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
                {
                    IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                    IESCleanupLogBuilder esCleanupLogBuilder = new AuditLogBuilderFactoryProvider().Get()
                        .GetESCleanupLogBuilder(databaseAccessor);

                    esCleanupLogBuilder.SetRequestInfo(ipAddress, userId);

                    if (userId.HasValue)
                    {
                        esCleanupLogBuilder.SetRequestInfo(ipAddress, userId);
                    }

                    // The two flags select one of four audit entries; for example AutoCleanup
                    // false and hasErrors true gives ManualCleanupWithErrors. Only the manual
                    // entries carry changeReason.
                    string autoOrManual = AutoCleanup ? "Auto Clean Up" : "Manual Clean Up";
                    string successOrError = hasErrors ? "with errors" : "without errors";

                    logService.InfoLogger.LogMessage(
                        $@"Writing an audit log entry for Enterprise Schedule Id ""{entId}"" on {autoOrManual} {successOrError}.",
                        codeLocation);

                    if (AutoCleanup)
                    {
                        if (hasErrors)
                        {
                            esCleanupLogBuilder.AutoCleanupWithErrors(entId);
                        }
                        else
                        {
                            esCleanupLogBuilder.AutoCleanupSuccess(entId);
                        }
                    }
                    else
                    {
                        if (hasErrors)
                        {
                            esCleanupLogBuilder.ManualCleanupWithErrors(entId, changeReason);
                        }
                        else
                        {
                            esCleanupLogBuilder.ManualCleanupSuccess(entId, changeReason);
                        }
                    }

                    auditLogger.Log(esCleanupLogBuilder.LogEntry);
                }
            }

            logService.InfoLogger.ExitFunction(codeLocation);
        }
        #endregion

        #region Protected Calendar Events


        /// <summary>
        /// Unlike DeleteCalendars, this method catches nothing, so exceptions go to the caller.
        /// </summary>
        protected void DeleteCalendarObjects(int systemId, IEnterpriseScheduleLogService logService)
        {
            var calendarsToDelete = EnterpriseSchedulerDBAccessor.GetCalendarsToDelete(systemId);
            // The ?? 0 only keeps the count in the log message from failing on a null list; the
            // list is passed on to DeleteCalendarObjects unchanged.
            logService.InfoLogger.LogMessage($"Found {calendarsToDelete?.Count ?? 0} calendar objects to delete from System with System Id {systemId}");

            // Uses the EntId property, whereas DeleteCalendars builds the same kind of manager
            // from an entId parameter.
            ScheduleManager schedMan = new ScheduleManager(systemId, EntId);
            schedMan.DeleteCalendarObjects(calendarsToDelete, logService);
        }

        /// <summary>
        /// Write pending calendars to Controller.  
        /// </summary>
        /// <returns>True if there were no errors, false if there were errors.</returns>
        protected bool UpdateCalendarsToController(StringBuilder logDetailsBuilder = null)
        {
            // Callers without a builder get a private one, so the log text from such calls, like
            // the one in UpdateSchedule, is discarded.
            if (logDetailsBuilder == null)
            {
                logDetailsBuilder = new StringBuilder();
            }

            logDetailsBuilder.AppendLine("Attempting to see if any calendar objects need to be sent");

            bool success = true;

            // The loop keeps pulling and sending until PullCalendarsToUpdate returns an empty
            // list; every pass sends its whole batch in parallel before pulling again.
            List<CalendarUpdateOperation> calendarsToSend = EnterpriseSchedulerDBAccessor.PullCalendarsToUpdate(EntId);

            while (calendarsToSend.Count > 0)
            {
                logDetailsBuilder.AppendLine(
                    $"Starting simultaneous tasks to send {calendarsToSend.Count} calendars.");
                // Parallel iterations each build their own text and add it to a ConcurrentBag; the
                // joined log therefore does not keep the order in which calendars were sent.
                ConcurrentBag<string> logMessages = new ConcurrentBag<string>();
                Parallel.ForEach(calendarsToSend, calendarOperation =>
                {
                    StringBuilder localLogDetailsBuilder =
                        new StringBuilder("Attempting to send a calendar object with following details:");
                    localLogDetailsBuilder.AppendLine($"System Id: {calendarOperation.SystemId}");
                    localLogDetailsBuilder.AppendLine("Calendar Mnemonic: " + calendarOperation.Mne);
                    localLogDetailsBuilder.AppendLine();

                    // Each operation gets its own Webview instance, so none is shared between
                    // parallel iterations; success and error are then read back from the same
                    // Calendar object passed to SetBACnetCalendar.
                    DaldaTo.Webview webview = new DaldaTo.Webview();
                    webview.SetBACnetCalendar(calendarOperation.SystemId, calendarOperation.Mne,
                        calendarOperation.Calendar);

                    if (!calendarOperation.Calendar.IsGood)
                    {
                        localLogDetailsBuilder.AppendLine("Result : failed");

                        if (!string.IsNullOrEmpty(calendarOperation.Calendar.Error))
                        {
                            localLogDetailsBuilder.Append(". Error details : " + calendarOperation.Calendar.Error);
                        }

                        // This is the only assignment in the loop, so once any calendar fails the
                        // method returns false, even if later passes send everything successfully.
                        lock (this)
                        {
                            success = false;
                        }

                        // Writes one audit entry per failed calendar from inside the parallel
                        // loop; each call opens its own database accessor.
                        LogErrorWritingCalendar(calendarOperation.SystemId, calendarOperation.Mne,
                            calendarOperation.Calendar.Error);
                    }
                    else
                    {
                        localLogDetailsBuilder.AppendLine("Result : sent successfully");
                    }

                    logMessages.Add(localLogDetailsBuilder.ToString());
                });

                logDetailsBuilder.AppendLine(string.Join(Environment.NewLine, logMessages));

                logDetailsBuilder.AppendLine(
                    $"Finished simultaneous tasks to send {calendarsToSend.Count} calendars.");

                // Pulls again after the batch; calendars that became pending meanwhile are sent on
                // the next pass.
                calendarsToSend = EnterpriseSchedulerDBAccessor.PullCalendarsToUpdate(EntId);
            }

            logDetailsBuilder.AppendLine("Finished sending calendars objects that needed to be send");

            // True also when no calendars were pending, since success starts true and only a
            // failed send clears it.
            return success;
        }

        /// <summary>
        /// Checks that the calendar objects of already created schedule events exist on the device.
        /// </summary>
        /// <param name="scheduleEventsForEvent">The schedule events for event.</param>
        private void CheckCalendars(IGrouping<int, ScheduleEvent> scheduleEventsForEvent,
            IEnterpriseScheduleLogService logService)
        {
            // The count is only for the entry log; the group itself is used directly below.
            int count = 0;
            if (scheduleEventsForEvent != null)
            {
                count = scheduleEventsForEvent.Count();
            }

            ICodeLocation codeLocation = new CodeLocation { ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(CheckCalendars) };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>("List of ScheduleEvent", $"Containing {count} items"));

            // GroupBy never yields an empty group, so First has an element when called from
            // CreateCalendarsForDevice. The first event's schedule supplies the system id,
            // enterprise schedule and device number for the whole group.
            int scheduleId = scheduleEventsForEvent.First().ScheduleId;
            var schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);
            var entSched = EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(scheduleId);
            // Requires schedule.SystemId to have a value; the device number comes from group 1 of
            // the same pattern GetDeviceScheduleMap uses.
            var match = Regex.Match(schedule.ScheduleBacnetMne, ScheduleMnemonicPattern);

            if (match.Success)
            {
                var schedMan = new ScheduleManager(scheduleId, schedule.SystemId.Value, entSched.Id,
                    schedule.ScheduleBacnetMne);
                // Unlike CreateCalendars, this path has no error output, so problems found while
                // checking existing calendars never block event sending. A non-empty mnemonic is
                // assigned to every event in the group; an empty one is only logged.
                var calendarMnesCreated = schedMan.CheckForCalendars(scheduleEventsForEvent,
                    Convert.ToInt32(match.Groups[1].Value), schedule.SystemId.Value, logService);
                //All calendar objects create for Event in a device are identical, return value is an assigned Mnemonic
                if (!String.IsNullOrEmpty(calendarMnesCreated))
                {
                    EnterpriseSchedulerDBAccessor.AssignCalendarMnemonics(calendarMnesCreated,
                        scheduleEventsForEvent.ToList(), Convert.ToInt32(match.Groups[1].Value), logService);
                }
                else
                {
                    logService.ErrorLogger.LogMessage(
                        $"Calendar creation process didn't complete for {nameof(ScheduleEvent)}.{nameof(ScheduleEvent.EventId)} {scheduleEventsForEvent.Key} because the {nameof(ScheduleEvent)}.{nameof(ScheduleEvent.CalendarMne)} was null",
                        codeLocation);
                }
            }
            else
            {
                logService.ErrorLogger.LogMessage(
                    $@"Calendar creation was skipped because we couldn't parse out the device number from provided {nameof(Schedule)}.{nameof(Schedule.ScheduleBacnetMne)} ""{match}""",
                    codeLocation);
            }

            logService.InfoLogger.ExitFunction(codeLocation);
        }

        /// <summary>
        /// Cleans the schedule.  
        /// </summary>
        /// <param name="schedID">The schedule identifier.</param>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="scheduleMne">The schedule mne.</param>
        /// <param name="entId">The Enterprise Schedule id.</param>
        /// <param name="processId">The process identifier.</param>
        /// <param name="taskId">The task identifier.</param>
        /// <param name="daysOfDormancy">The days of dormancy.</param>
        /// <returns>Returns the result of the clean up.</returns>
        private EnterpriseScheduleResult CleanSchedule(int schedID, int systemId, string scheduleMne, int entId,
            string processId, int taskId, int daysOfDormancy,
            int? userId, string ipAddress, IEnterpriseScheduleLogService logService)
        {
            // The enter and exit logs carry the code location given here, not this class and
            // method name.
            ICodeLocation codeLocation = new CodeLocation { ClassName = "ScheduledCleanupManager", FunctionName = "OnCleanupToControllerTimer" };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>(nameof(systemId), systemId.ToString()),
                new KeyValuePair<string, string>(nameof(schedID), schedID.ToString()),
                new KeyValuePair<string, string>(nameof(scheduleMne), scheduleMne));

            StringBuilder logDetails = new StringBuilder();
            logDetails.AppendLine("Started clean up task:");
            logDetails.AppendLine(string.Format("Enterprise Schedule Id: {0}", entId));
            logDetails.AppendLine(string.Format("System Id: {0}", systemId));
            logDetails.AppendLine("Process Id: " + processId);
            logDetails.AppendLine(string.Format("Schedule Id: {0}", schedID));
            logDetails.AppendLine("Schedule Mnemonic: " + scheduleMne);
            logDetails.AppendLine(string.Format("Task Id: {0}", taskId));
            logDetails.AppendLine(string.Format("Days of Dormancy: {0}", daysOfDormancy));

            // User id and IP address appear in the log only when they are supplied.
            if (userId.HasValue)
            {
                logDetails.AppendLine(string.Format("User Id: {0}", userId));
            }

            if (!string.IsNullOrEmpty(ipAddress))
            {
                logDetails.AppendLine("IP Address: " + ipAddress);
            }

            EnterpriseScheduleResult result = new EnterpriseScheduleResult();

            try
            {
                // Set before anything inside the try can throw, so the row written by
                // UpdateValidateSchedule carries the system id even when an exception is caught.
                result.SystemId = systemId;

                ScheduleManager schedMan = new ScheduleManager(schedID, systemId, entId, scheduleMne);

                string bacnetMnemonic = string.Empty;
                string errorMessage = string.Empty;

                //Clean up the device first
                logDetails.AppendLine();
                logDetails.AppendLine("Removing events from database. Result was success : ");
                // Events are cleared first and the remaining ones sent afterward. Success needs
                // both: ClearEvents true and a send that is not HasErrors; ClearEvents false takes
                // the error path even when sending succeeded.
                bool cleanUpSuccess = schedMan.ClearEvents(daysOfDormancy, ref bacnetMnemonic, ref errorMessage, processId, logDetails);
                logDetails.Append(cleanUpSuccess.ToString() + "");

                //Send the remaining events from database to Controller (removes events with no next event property that are in the past, clears out Controller properties for Next Event) 
                logDetails.AppendLine("Sending events from database. Result was success : ");
                // A null error map is passed, so no calendar errors are considered here; the out
                // parameters overwrite the mnemonic and message set by ClearEvents.
                var sendEventsResult = schedMan.SendEventsFromDatabase(null, out bacnetMnemonic, out errorMessage, false, logService);
                logDetails.Append((sendEventsResult != (byte)EnterpriseSchedulerStatusEnum.HasErrors).ToString() + "");

                if (cleanUpSuccess && sendEventsResult != (byte)EnterpriseSchedulerStatusEnum.HasErrors)
                {
                    logDetails.AppendLine("Clean up task finished successfully.");

                    result.HasError = false;
                    result.Error = string.Empty;
                    result.Data = new JObject()
                    {
                        ["label"] = "Success...",
                        ["userId"] = userId,
                        ["ipAddress"] = ipAddress
                    };
                    result.Status = (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Success;
                }
                else
                {
                    logDetails.AppendLine("Clean up task did not complete successfully.");

                    // The audit entry gets errorMessage as its reason, while result.Error below
                    // receives bacnetMnemonic.
                    LogScheduleCleanupError(systemId, scheduleMne, errorMessage, ipAddress, userId);

                    result.HasError = true;
                    result.Data = new JObject()
                    {
                        ["label"] = "Error...",
                        ["userId"] = userId,
                        ["ipAddress"] = ipAddress
                    };
                    result.Error = bacnetMnemonic;
                    result.Status = (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown; //Timeout

                    logDetails.Append(" Error was \"" + result.Error + "\"");
                }
            }
            catch (Exception e)
            {
                logDetails.AppendLine("Clean up task did not complete successfully.");

                // The exception path writes no cleanup audit entry; only the result records the
                // failure, with the exception message as Error.
                if (!result.HasError)
                {
                    result.HasError = true;
                }

                result.Status = (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown; //Timeout
                result.Error = e.Message;

                logDetails.Append(" Error was \"" + result.Error + "\"");
            }

            // Runs on success, failure and caught exception alike, so the task row for taskId is
            // updated in each of those cases.
            EnterpriseSchedulerDBAccessor.UpdateValidateSchedule(taskId, result);

            logService.InfoLogger.LogMessage(logDetails.ToString(), codeLocation);

            logService.InfoLogger.ExitFunction(codeLocation);
            return result;
        }

        /// <summary>
        /// Creates the calendars for schedule events.
        /// </summary>
        /// <param name="scheduleEventsForEvent">The schedule events for event.</param>
        /// <param name="bacnetError">Returns the error string from controller.  Is null if there are no errors.</param>
        private void CreateCalendars(IGrouping<int, ScheduleEvent> scheduleEventsForEvent,
            IEnterpriseScheduleLogService logService, out JObject bacnetError)
        {
            int count = 0;
            if (scheduleEventsForEvent != null)
            {
                count = scheduleEventsForEvent.Count();
            }

            ICodeLocation codeLocation = new CodeLocation { ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(CreateCalendars) };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>("List of ScheduleEvent", $"Containing {count} items"));


            // Set before any work so the out value stays null on the no-match and empty-mnemonic
            // paths, where no controller error was reported.
            bacnetError = null;

            int scheduleId = scheduleEventsForEvent.First().ScheduleId;
            var schedule = EnterpriseSchedulerDBAccessor.GetScheduleById(scheduleId);
            var entSched =
                EnterpriseSchedulesDBAccessor.GetEnterpriseScheduleByScheduleId(scheduleId);
            var match = Regex.Match(schedule.ScheduleBacnetMne, ScheduleMnemonicPattern);

            if (match.Success)
            {
                var schedMan = new ScheduleManager(scheduleId, schedule.SystemId.Value, entSched.Id,
                    schedule.ScheduleBacnetMne);
                // The controller error from ScheduleManager.CreateCalendars becomes this method's
                // bacnetError; the mnemonic it returns is assigned to every event in the group.
                var calendarMnesCreated = schedMan.CreateCalendars(scheduleEventsForEvent,
                    Convert.ToInt32(match.Groups[1].Value), schedule.SystemId.Value, logService,
                    out bacnetError);
                //All calendar objects create for Event in a device are identical, return value is an assigned Mnemonic
                if (!String.IsNullOrEmpty(calendarMnesCreated))
                {
                    EnterpriseSchedulerDBAccessor.AssignCalendarMnemonics(calendarMnesCreated,
                        scheduleEventsForEvent.ToList(), Convert.ToInt32(match.Groups[1].Value), logService);
                }
                else
                {
                    logService.ErrorLogger.LogMessage(
                        $"Calendar creation process didn't complete for {nameof(ScheduleEvent)}.{nameof(ScheduleEvent.EventId)} {scheduleEventsForEvent.Key} because the {nameof(ScheduleEvent)}.{nameof(ScheduleEvent.CalendarMne)} was null",
                        codeLocation);
                }
            }
            else
            {
                logService.ErrorLogger.LogMessage(
                    $@"Calendar creation was skipped because we couldn't parse out the device number from provided {nameof(Schedule)}.{nameof(Schedule.ScheduleBacnetMne)} ""{match}""",
                    codeLocation);
            }

            logService.InfoLogger.ExitFunction(codeLocation);
        }


        private void CreateCalendarsForDevice(List<int> scheduleIdsInDevice, IEnterpriseScheduleLogService logService,
            out JObject calendarBACnetError)
        {
            int count = 0;
            if (scheduleIdsInDevice != null)
            {
                count = scheduleIdsInDevice.Count();
            }

            ICodeLocation codeLocation = new CodeLocation { ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(CreateCalendarsForDevice) };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>("List of scheduleIdsInDevice", $"Containing {count} items"));

            // Stays null unless at least one event group reports a controller error.
            calendarBACnetError = null;

            // The date-range flag is refreshed before the events are read, so both reads below see
            // the updated flags.
            SupportDateRangeUpdater.UpdateSchedulesDateRangeFlag(scheduleIdsInDevice,
                logService);

            //This method retrieves all ScheduleEvents in Oldest to Newest order.  
            //Per BACnet spec the BACnetCalendarEntry date values must be in chronological order.
            //Ensures calendar objects do not exist for events in the past they must be in the future
            List<ScheduleEvent> calendarEvents =
                EnterpriseSchedulerDBAccessor.GetCalendarEventsToCreateForSchedules(scheduleIdsInDevice, logService);

            // This gets a list of Schedule events that are already created, and will ensure they get re-created in the case something killed the calendars on the device, or they were removed some other way.
            List<ScheduleEvent> existingCalendarEvents =
                EnterpriseSchedulerDBAccessor.GetCalendarEventsCreatedForSchedules(scheduleIdsInDevice, logService);

            // One group per EventId, each handled by one CreateCalendars call; events with
            // EventIds 3, 3 and 8 form two groups.
            var groupedCalendarEventsToCreate = calendarEvents.GroupBy(scheduleEvent => scheduleEvent.EventId,
                scheduleEvent => scheduleEvent);
            //We're going to create all of these, because the ones we are creating are most commonly for single events or events that span days.
            foreach (IGrouping<int, ScheduleEvent> scheduleEventsForEvent in groupedCalendarEventsToCreate)
            {
                //If an error occurs on any event, the last error will be returned in this object
                CreateCalendars(scheduleEventsForEvent, logService, out var eventBACnetError);
                // A null error does not overwrite an earlier one: errors e1, none, e2 leave e2;
                // errors e1, none leave e1.
                calendarBACnetError = eventBACnetError ?? calendarBACnetError;
            }

            //Now we're going to ensure the groups are there, because the ones that are established are the same for each object created, and if they're
            // missing, we don't have to bother checking each and every event.
            var groupedExistingCalendarEvents = existingCalendarEvents.GroupBy(scheduleEvent => scheduleEvent.EventId,
                scheduleEvent => scheduleEvent);
            // Events whose calendars already exist are only checked or recreated; CheckCalendars
            // reports no error, so these never affect calendarBACnetError.
            foreach (IGrouping<int, ScheduleEvent> scheduleEventsForEvent in groupedExistingCalendarEvents)
            {
                CheckCalendars(scheduleEventsForEvent, logService);
            }

            logService.InfoLogger.ExitFunction(codeLocation);
        }

        /// <summary>
        /// Deletes the calendars.
        /// </summary>
        /// <param name="entId">The ent identifier.</param>
        /// <param name="systemId">The system identifier.</param>
        private void DeleteCalendars(int entId, int systemId, IEnterpriseScheduleLogService logService)
        {
            try
            {
                // Uses the entId argument rather than the EntId property.
                ScheduleManager schedMan = new ScheduleManager(systemId, entId);

                //Check to see if any calendar objects need to be deleted
                var calendarsToDelete = EnterpriseSchedulerDBAccessor.GetCalendarsToDelete(systemId);
                schedMan.DeleteCalendarObjects(calendarsToDelete, logService);
            }
            catch (Exception ex)
            {
                // Exceptions are stored and swallowed, which is why the task from
                // DeleteCalendarsTask does not fault on them.
                GeneralDBAccessor.InsertException(ex);
            }
        }

        /// <summary>
        /// Logs the error writing calendar.
        /// </summary>
        /// <param name="calendarMnemonic">The calendar mnemonic.</param>
        /// <param name="errorReason">The error reason.</param>
        private void LogErrorWritingCalendar(int systemId, string calendarMnemonic, string errorReason)
        {
            // Can run from several parallel iterations at once; each call opens and disposes its
            // own accessor, so no database state is shared between calls.
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                IESCalendarLogBuilder esCalendarLogBuilder =
                    new AuditLogBuilderFactoryProvider().Get().GetESCalendarLogBuilder(databaseAccessor);
                esCalendarLogBuilder.WriteCalendarError(systemId, calendarMnemonic, errorReason);
                auditLogger.Log(esCalendarLogBuilder.LogEntry);
            }
        }

        private void LogSavedWithOutErrors()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                IESLogBuilder esLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESLogBuilder(databaseAccessor);
                // Records the fixed request info given here instead of a caller's IP address and
                // user id.
                esLogBuilder.SetRequestInfo("server", 1);
                esLogBuilder.EnterpriseScheduleSavedWithOutErrors(EntId);
                auditLogger.Log(esLogBuilder.LogEntry);
            }
        }

        private void LogScheduleCleanupError(int systemId, string scheduleMnemonic, string reason, string ipAddress,
            int? userId)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);

                IESUpdatedScheduleLogBuilder esUpdatedScheduleLogBuilder =
                    new AuditLogBuilderFactoryProvider().Get().GetESScheduleUpdateLogBuilder(databaseAccessor);

                // Uses the caller's IP address and user id; AutoCleanup then selects the auto or
                // manual error entry.
                esUpdatedScheduleLogBuilder.SetRequestInfo(ipAddress, userId);

                if (AutoCleanup)
                {
                    esUpdatedScheduleLogBuilder.ScheduleAutoCleanupWithErrors(systemId, scheduleMnemonic, reason);
                }
                else
                {
                    esUpdatedScheduleLogBuilder.ScheduleManualCleanupWithErrors(systemId, scheduleMnemonic, reason);
                }

                auditLogger.Log(esUpdatedScheduleLogBuilder.LogEntry);
            }
        }

        /// <summary>
        /// Logs the syncronization complete.
        /// </summary>
        private void LogSyncronizationComplete()
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                IESLogBuilder esLogBuilder = new AuditLogBuilderFactoryProvider().Get().GetESLogBuilder(databaseAccessor);
                // No request info is set before this entry is written.
                esLogBuilder.EnterpriseScheduleSyncronizationComplete(EntId);
                auditLogger.Log(esLogBuilder.LogEntry);
            }
        }

        /// <summary>
        /// Logs the error updating schedule events from the database (EnterpriseScheduleQueue).
        /// </summary>
        /// <param name="systemId">The system identifier.</param>
        /// <param name="scheduleMnemonic">The schedule mnemonic.</param>
        /// <param name="reason">The reason.</param>
        private void LogUpdateEventsFromDatabaseError(int systemId, string scheduleMnemonic, string reason)
        {
            using (IDatabaseAccessor databaseAccessor = new DatabaseAccessProvider().Get())
            {
                IAuditLogger auditLogger = new AuditLoggerProvider().GetLogger(databaseAccessor);
                IESUpdatedScheduleLogBuilder esScheduleUpdateLogBuilder =
                    new AuditLogBuilderFactoryProvider().Get().GetESScheduleUpdateLogBuilder(databaseAccessor);
                // Same fixed request info as LogSavedWithOutErrors.
                esScheduleUpdateLogBuilder.SetRequestInfo("server", 1);
                esScheduleUpdateLogBuilder.UpdateEventsFromDatabaseError(systemId, scheduleMnemonic, reason);
                auditLogger.Log(esScheduleUpdateLogBuilder.LogEntry);
            }
        }

        /// <summary>
        /// Sends all scheduleEvents for the given schedules to the Controller.   Called from UpdateEventsForSchedules.
        /// </summary>
        /// <param name="schedulesToUpdate">The schedules of a device.</param>
        /// <param name="deviceToCalendarErrorMap">The error object from sent calendars</param>
        private void UpdateEventsInController(List<Schedule> schedulesToUpdate,
            Dictionary<string, JObject> deviceToCalendarErrorMap, IEnterpriseScheduleLogService logService)
        {
            int count = 0;
            if (schedulesToUpdate != null)
            {
                count = schedulesToUpdate.Count();
            }

            ICodeLocation codeLocation = new CodeLocation { ClassName = nameof(EnterpriseScheduleManager), FunctionName = nameof(UpdateEventsInController) };

            logService.InfoLogger.EnterFunction(codeLocation,
                new KeyValuePair<string, string>("List of Schedule", $"Containing {count} items"));

            // The builder is shared by the parallel iterations below, which is why appends to it
            // are made under a lock.
            StringBuilder logDetailsBuilder =
                new StringBuilder($"Starting simultaneous tasks to send {schedulesToUpdate.Count} schedules for a device.");

            try
            {
                // One lookup serves the whole list, since GetDeviceScheduleMap keys lists by
                // device and system, so every schedule here has the same system id. An empty list
                // makes First throw, which the catch below stores.
                int systemId = EnterpriseSchedulerDBAccessor.GetSystemIdFromSchedId(schedulesToUpdate.First().Id);
                Parallel.ForEach(schedulesToUpdate, schedule =>
                {
                    //Send Events to the Controller
                    ScheduleManager schedMan = new ScheduleManager(schedule.Id, systemId, EntId,
                        schedule.ScheduleBacnetMne);
                    string bacnetMnemonic = string.Empty;
                    string errorMessage = string.Empty;
                    // The whole device-to-error map is passed, so each send can see the calendar
                    // errors of its device.
                    var result = schedMan.SendEventsFromDatabase(deviceToCalendarErrorMap, out bacnetMnemonic,
                        out errorMessage, false, logService);

                    // For EntId 4 and schedule 17 the key is "4_17"; UpdateEventsForSchedules
                    // reads these results for its final audit decision and removes them afterward.
                    string updateResultKey = EntId + "_" + schedule.Id;
                    var schedUpdateResult = new ScheduleUpdateResult()
                    {
                        EnterpriseScheduleId = EntId,
                        ScheduleId = schedule.Id,
                        Result = result
                    };

                    lock (logDetailsBuilder)
                    {
                        logDetailsBuilder.AppendLine(
                            $"Storing the following result details into in-memory map with key \"{updateResultKey}\":");
                        logDetailsBuilder.AppendLine($"{nameof(EnterpriseSchedule)}.{nameof(EnterpriseSchedule.Id)}: {EntId}");
                        logDetailsBuilder.AppendLine($"{nameof(Schedule)}.{nameof(Schedule.Id)}: {schedule.Id}");
                        logDetailsBuilder.AppendLine($"Result: {result}");
                    }
                    // Assignment replaces any earlier result under the same key, so only the
                    // latest send for a schedule counts.
                    EnterpriseSchedulesDBAccessor.UpdateResultsInMemory[updateResultKey] = schedUpdateResult;

                    // Errors are audited per schedule, with the message from
                    // SendEventsFromDatabase as the reason.
                    if (result == (byte)EnterpriseSchedulerStatusEnum.HasErrors)
                    {
                        LogUpdateEventsFromDatabaseError(systemId, schedule.ScheduleBacnetMne, errorMessage);
                    }
                });
            }
            catch (Exception exception)
            {
                // Failures inside the parallel loop arrive here as one AggregateException; results
                // already stored in the in-memory map stay there.
                GeneralDBAccessor.InsertException(exception);
                logService.ErrorLogger.LogException(exception, codeLocation,
                    $"Failed while running simultaneous tasks to send {schedulesToUpdate.Count} schedules for a device");
            }


            // Appended on success and failure alike, so the log always ends with this line.
            logDetailsBuilder.AppendLine($"Finished all simultaneous tasks to send various schedules for a device.");

            logService.InfoLogger.LogMessage(logDetailsBuilder.ToString(), codeLocation);

            logService.InfoLogger.ExitFunction(codeLocation);
        }
        #endregion
    }
}
