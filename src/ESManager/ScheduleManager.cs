/*
 * Synchronises one schedule's events, stored in the database, with a BACnet controller reached
 * through DaldaTo.Webview, and manages the calendar objects that some of those events need.
 * SendEventsFromDatabase is the main path: it reads the schedule's events and may compare them
 * with what the controller holds. When a write is needed, PerformWriteToController builds a
 * BACnetSched from default (weekly) events and from special or enhanced special events, sends it,
 * and records success or a BACnet error in the schedule queue. CheckForCalendars and
 * CreateCalendars make sure a calendar object exists for a group of schedule events, while
 * DeleteCalendarObjects and ClearEvents remove calendars and expired events. The constructors set
 * the system, enterprise schedule, schedule and encoding state used by every method, and
 * eventsSupportDateRange is loaded only inside SendEventsFromDatabase, so the event-building
 * helpers depend on that call having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.WebView.Core.Legacy;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Reliable.CrossCuttingServices.Logging;
using DaldaTo;
using MelriTia.ES_Interface;
using Newtonsoft.Json.Linq;
using Reliable.CrossCuttingUtilities.Extensions;
using System.Text.RegularExpressions;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager;

namespace MelriTia.ES_Manager_Classes
{
  /// <summary>
  /// Instances are bound to one system and enterprise schedule. With the two-argument constructor,
  /// scheduleId is 0 and scheduleMne is empty, so the methods that read them (ClearEvents,
  /// SendEventsFromDatabase and the audit entries written by CreateCalendars) work with those
  /// values.
  /// </summary>
  public class ScheduleManager
  {
    private readonly int systemId;
    private readonly int entId;
    private readonly int scheduleId;
    /// <summary>
    /// BACnet mnemonic of the schedule object on the controller. PerformWriteToController parses
    /// its first run of digits into the schedule instance number, which it uses to look up the
    /// device and to build the calendar-error map key.
    /// </summary>
    private readonly string scheduleMne;
    /// <summary>
    /// Maximum size in UTF-8 bytes of a special event label, counting the leading '#'. Longer
    /// labels are cut down with UTF8LimitLength before they are sent.
    /// </summary>
    private const int MAXLABELSIZE = 20;

    /// <summary>
    /// False until GetDateRangeSupport reads the schedule's setting during SendEventsFromDatabase.
    /// The value decides how date-range events are built, and it is also passed when the
    /// controller's events are read for comparison.
    /// </summary>
    private bool eventsSupportDateRange = false;

    // In accordance to BACnet Specifications, a wild card value in year, month, and day of month, and whose value is 255,
    // indicates that the date can be ignored.
    private const int BACnetWildCard = 255;

    // In accordance to BACnet Specification, year in date is number of years since 1900
    private const int BACnetYearOffset = 1900;

    /// <summary>
    /// Suffix appended to the device instance number to form the object identifier that
    /// CreateObject receives when a new calendar is created.
    /// </summary>
    private const string CreateCALMne = "CAL4194303";

    /// <summary>
    /// Result codes returned by SendEventsFromDatabase. ErrorOccurred is the starting value,
    /// WriteOccurred is set after a successful send, and NoChange is set when the controller
    /// already matched the database.
    /// </summary>
    public struct SaveTypes
    {
      public const byte ErrorOccurred = 0;
      public const byte WriteOccurred = 1;
      public const byte NoChange = 2;
    }

    /// <summary>
    /// Controls whether enhanced special event labels use the legacy string encoding. It defaults
    /// to true and each constructor replaces it with the site's setting for the system.
    /// </summary>
    private readonly bool useLegacyStrings = true;

    /// <summary>
    /// Binds the manager to one schedule and reads the system's string encoding setting from the
    /// database. An exception from that read propagates out of the constructor, because nothing
    /// here catches it.
    /// </summary>
    public ScheduleManager(int scheduleId, int systemId, int entId, string scheduleMne)
    {
      this.entId = entId;
      this.systemId = systemId;
      this.scheduleId = scheduleId;
      this.scheduleMne = scheduleMne;
      eventsSupportDateRange = false;
      this.useLegacyStrings = true;
      // The accessor is disposed as soon as the encoding setting is read, so the instance keeps no
      // database accessor afterwards.
      using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
      {
        RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding.IStringEncoding encodingAccessor =
            new RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding.StringEncoding(accessor, systemId);
        this.useLegacyStrings = encodingAccessor.UseLegacyEncoding();
      }
    }

    /// <summary>
    /// Creates a manager that is not tied to a schedule: scheduleId is 0 and scheduleMne is empty.
    /// The encoding setting is still read for the system.
    /// </summary>
    public ScheduleManager(int systemId, int entId)
    {
      this.entId = entId;
      this.systemId = systemId;
      scheduleId = 0;
      scheduleMne = string.Empty;
      eventsSupportDateRange = false;
      this.useLegacyStrings = true;
      using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
      {
        RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding.IStringEncoding encodingAccessor =
            new RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding.StringEncoding(accessor, systemId);
        this.useLegacyStrings = encodingAccessor.UseLegacyEncoding();
      }
    }

    #region Public Methods

    /// <summary>
    /// Deletes the schedule's events that have no occurrence on or after the cutoff day, or every
    /// event when daysOfDormancy is -1. Returns true only if the whole pass completes. On an
    /// exception, error receives the JSON with type 0 and reason 56 and errorDescription receives
    /// the message.
    /// </summary>
    public bool ClearEvents(int daysOfDormancy, ref string error, ref string errorDescription, string processId, StringBuilder logDetails)
    {
      bool result = false;
      try
      {
        // Throws if the asynchronous process has been aborted. The catch below then returns false
        // before any event is touched.
        RCWebViewDBLibrary.Database_Accessors.GeneralDBAccessor.ExceptionIfAsyncStatusAborted(processId);
        // Midnight today in local time, so the cutoff compares whole days and ignores the current
        // time of day.
        DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        // The 0 represents the current day and 1 represents the previous day and so on
        now = now.AddDays(-daysOfDormancy);
        // Open-ended upper bound: an event is kept if any of its occurrences falls on or after the
        // cutoff.
        DateTime queryEndDate = DateTime.MaxValue;

        // All events of the schedule are loaded up front, and the loop then deletes them by id.
        List<Events> eventsForSchedule = EnterpriseSchedulerDBAccessor.GetEventsForSchedule(this.scheduleId);

        // The manager is disposed right after updating the schedule's reports, and this update
        // happens before the loop deletes any event.
        using (ScheduleReportManger manager = new ScheduleReportManger())
        {
          manager.UpdateReportsForSchedule(this.scheduleId);
        }

        // run through the events for schedule
        foreach (Events singleEvent in eventsForSchedule)
        {
          // find out if this event is a "terminating repeat"
          // if the event ended in the past , you  can delete!

          bool deleteThisEvent = false;
          // -1 is a sentinel that skips the date check and deletes every event of the schedule.
          if (daysOfDormancy == -1)
          {
            deleteThisEvent = true;
          }
          else
          {
            // CRepeat evaluates the event's repetition, so EventInViewRange can tell whether any
            // occurrence lies between the cutoff and DateTime.MaxValue.
            CRepeat rep = new CRepeat(singleEvent);

            if (!rep.EventInViewRange(now, queryEndDate))
            {
              deleteThisEvent = true;
            }
          }
          if (deleteThisEvent)
          {
            //delete from the calendar first only if calendar mnemonics are still in use
            if (singleEvent.EventType == (int)CEventTypes.DateRanges)
            {
              // Date-range events have calendar rows tied to them, and those rows are removed
              // before the event itself.
              EnterpriseSchedulerDBAccessor.DeleteCalendarForScheduleEvent(systemId, singleEvent.Id, scheduleId, logDetails);
            }
            // The event is deleted first, then any report for it that has not yet run. Each call
            // appends its own details to logDetails.
            EnterpriseSchedulerDBAccessor.DeleteEvent(scheduleId, singleEvent.Id, logDetails);
            EnterpriseSchedulerDBAccessor.DeleteScheduleReportIfNotRun(scheduleId, singleEvent.Id, logDetails);
          }
          else
          {
            // Written once for each kept event, so a schedule with several kept events logs this
            // line several times.
            logDetails.AppendLine("There was nothing to delete.");
          }

        }

        // Reached only when every event was processed without an exception. A failure part way
        // through returns false without undoing the deletions already called in this loop.
        result = true;
      }
      catch (Exception ex)
      {
        // Same type 0, reason 56 JSON that SendEventsFromDatabase returns for unexpected failures.
        error = "{\"type\" : 0 , \"reason\" : 56 }";
        errorDescription = ex.Message;
        GeneralDBAccessor.InsertException(ex);
        logDetails.AppendLine("Error occured: " + ex.Message);
      }

      return result;
    }

    /// <summary>
    /// Deletes each distinct calendar object from its controller, then removes the table rows for
    /// calendars that were deleted or were already unknown to the controller. Returns true once at
    /// least one calendar counts as deleted, even if a later step throws; otherwise it returns
    /// false.
    /// </summary>
    public bool DeleteCalendarObjects(List<CalendarsToDelete> calendarsToDelete, IEnterpriseScheduleLogService logService = null)
    {
      int count = 0;
      if (calendarsToDelete != null)
      {
        count = calendarsToDelete.Count();
      }

      // A missing log service is replaced with FakeEnterpriseScheduleLogService, so the logging
      // calls below never have to check for null.
      if (logService == null)
      {
        logService = new FakeEnterpriseScheduleLogService();
      }

      ICodeLocation codeLocation = new CodeLocation()
      {
        ClassName = "ScheduleManager",
        FunctionName = "DeleteCalendarObjects"
      };

      logService.InfoLogger.EnterFunction(codeLocation, new KeyValuePair<string, string>("List of calendarsToDelete", string.Format("Containing {0} items", count)));

      bool hasDeleteSucceeded = false;
      DaldaTo.Webview serviceInterface = null;
      string errorDetailedDescription = string.Empty;

      StringBuilder logDetails = new StringBuilder(string.Format("Begin the process of deleting {0} calendar objects from system with System Id {1}",
        calendarsToDelete.Count, systemId));

      try
      {
        serviceInterface = new DaldaTo.Webview();

        // This list will contain successfully deleted calendar object(s) + calendar object(s) not found
        List<CalendarsToDelete> deletedCalendarsOrNotFound = new List<CalendarsToDelete>();

        // Duplicate CalendarsToDelete entries are possible in the case where an event is deleted multiple times.
        // Operating on the same distinct calendars also allows cleaner log output on delete failures.
        List<CalendarsToDelete> distinctCalendarsToDelete =
            calendarsToDelete.GroupBy(cal => cal.CalendarMnemonic).Select(cal => cal.First()).ToList();

        // Logs only when duplicates were actually dropped. Example: three entries with two
        // distinct mnemonics log 2/3.
        if (calendarsToDelete.Any() && calendarsToDelete.Count != distinctCalendarsToDelete.Count)
        {
          logDetails.AppendLine(string.Format("After filtering out duplicates, we now have {0}/{1} calendar objects",
            distinctCalendarsToDelete.Count, calendarsToDelete.Count));
        }

        foreach (var calendar in distinctCalendarsToDelete)
        {
          logDetails.AppendLine(string.Format("Attempting to delete a calendar object \"{0}\" from System Id {1}",
              calendar.CalendarMnemonic, calendar.SystemId));

          // DeleteObject reports failure by returning false and filling errorDetailedDescription,
          // which is then read as JSON with type and reason fields.
          if (serviceInterface.DeleteObject(calendar.SystemId, calendar.CalendarMnemonic, out errorDetailedDescription))
          {
            logDetails.AppendLine("Calendar object deleted successfully.");
            deletedCalendarsOrNotFound.Add(calendar);
            hasDeleteSucceeded = true;
          }
          else
          {
            logDetails.AppendLine("Failed to delete calendar object.");
            bool calendarNotFound = false;

            if (!string.IsNullOrEmpty(errorDetailedDescription))
            {
              // Check for BACnet protocol error "unknown Object"
              var jsonResponse = JObject.Parse(errorDetailedDescription);
              var type = Convert.ToInt32(jsonResponse["type"]);
              var reason = Convert.ToInt32(jsonResponse["reason"]);

              // Type 0 with reason 31 makes the calendar count as gone, so its row is removed
              // exactly as for a successful delete.
              if (type == 0 && reason == 31)
              {
                // Unknown Object
                deletedCalendarsOrNotFound.Add(calendar);
                hasDeleteSucceeded = true;
                calendarNotFound = true;
                logDetails.Append(" It was not found");
              }
            }

            // Only real failures are written to the audit log; calendars reported as unknown
            // objects are not recorded as errors.
            if (!calendarNotFound)
            {
              LogDeleteCalendarError(calendar.CalendarMnemonic, errorDetailedDescription);
            }
          }
        }

        // Reports successes against the number of distinct calendars. Example: 'Deleted 2/3' when
        // one delete failed for a reason other than unknown object.
        if (distinctCalendarsToDelete.Any())
        {
          logDetails.AppendLine(string.Format("Deleted {0}/{1}", deletedCalendarsOrNotFound.Count, distinctCalendarsToDelete.Count));
        }

        // Calendars that were deleted successfully as well as calendars that were not found
        // should be removed from table 'CalendarsToDelete', since we don't need them anymore
        if (deletedCalendarsOrNotFound.Count > 0)
        {
          logDetails.AppendLine(string.Format("Deleting {0} rows from {1} table.", deletedCalendarsOrNotFound.Count, "calendarsToDelete"));
          // All deleted or not-found calendars are removed in one call, after the loop has
          // finished.
          EnterpriseSchedulerDBAccessor.RemoveDeletedCalendars(deletedCalendarsOrNotFound);
        }
      }
      catch (Exception ex)
      {
        GeneralDBAccessor.InsertException(ex);
        var errorMessage = string.Format("Failed during the process of deleting {0} calendar objects from system with System Id {1}",
              calendarsToDelete.Count, systemId);
        logService.ErrorLogger.LogException(ex, codeLocation, errorMessage);
        logDetails.AppendLine(errorMessage);
      }

      // The collected log text is written once at the end, on both the success path and the
      // exception path.
      logService.InfoLogger.LogMessage(logDetails.ToString(), codeLocation);
      logService.InfoLogger.ExitFunction(codeLocation, new KeyValuePair<string, string>("deleteSuccessful", string.Format("{0}", hasDeleteSucceeded)));

      // Even with repeated deletes, we may still be successful because of
      // successful deletion and calendar object not found
      return hasDeleteSucceeded;
    }

    /// <summary>
    /// CheckForCalendars looks at the single events for a RC_WebView schedule. If the calendarmne
    /// which should be on those events does not exist on the controller it will create it.
    /// </summary>
    /// <returns>Calendar mnemonic of the newly created calendar, else an empty string</returns>
    internal string CheckForCalendars(IGrouping<int, ScheduleEvent> scheduleEventsForEvent, int deviceInstance, int systemId, IEnterpriseScheduleLogService logService)
    {
      // The count is used only for the entry log, so a null group logs 0 items; the group itself
      // is dereferenced later, inside the try.
      int count = 0;
      if (scheduleEventsForEvent != null)
      {
        count = scheduleEventsForEvent.Count();
      }

      ICodeLocation codeLocation = new CodeLocation()
      {
        ClassName = "ScheduleManager",
        FunctionName = "CheckForCalendars"
      };

      var enterFuncParams = new[]
      {
        new KeyValuePair<string, string>("List of ScheduleEvent", string.Format("Containing {0} items", count)),
        new KeyValuePair<string, string>("deviceInstance", string.Format("{0}", deviceInstance)),
        new KeyValuePair<string, string>("systemId", string.Format("{0}", systemId))
      };
      logService.InfoLogger.EnterFunction(codeLocation, enterFuncParams);

      // Stays empty when the calendar exists, when the check fails, or when creation fails. Only
      // the value returned by CreateCalendars replaces it.
      string retVal = string.Empty;
      DaldaTo.Webview serviceInterface = null;

      try
      {
        // A new service instance is created for each call and is not shared with the other
        // methods.
        serviceInterface = new DaldaTo.Webview();

        // se's by constraint are all the same, but for the moment we can access any one of them
        string calendarMnemonic = scheduleEventsForEvent.First().CalendarMne;

        StringBuilder logDetails = new StringBuilder(string.Format("Attempting to check if calendar \"{0}\" exists for system Id {1} with following:",
                                                                    calendarMnemonic, systemId));

        logDetails.AppendLine("Progress details:");
        logDetails.AppendLine();

        // IsGood true means the calendar exists and nothing more is done. IsGood false with error
        // codes is the only case that can lead to creation.
        BACnetCalendar results = serviceInterface.BACnetCalendarExists(systemId, calendarMnemonic);
        if (!results.IsGood)
        {
          bool HasError = false;
          string errorCodes = results.ErrorCodes;
          // Empty error codes give no grounds to assume the calendar is missing, so they are
          // logged as a check failure and no calendar is created.
          if (!string.IsNullOrEmpty(errorCodes))
          {
            // Parse error for AttemptedAttributeDoesNotExist checking pattern
            JObject jObject = JObject.Parse(errorCodes);
            // BACnetError interprets the parsed error codes. Only its UnknownObject result leads
            // to creation; any other error is logged as a failure.
            Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager.BACnetError error = new Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager.BACnetError(jObject);
            if (error.UnknownObject)
            {
              // This initial object is replaced by CreateCalendars through the out parameter, and
              // the error it returns is not used here.
              JObject lastCalendarBACnetError = new JObject();

              logDetails.AppendLine("Result : calendar not found");

              //  only if the calendar is unknown object must we try and recreate it.
              retVal = CreateCalendars(scheduleEventsForEvent, deviceInstance, systemId, logService, out lastCalendarBACnetError);
            }
            else
            {
              HasError = true;
            }
          }
          else
          {
            HasError = true;
          }

          if (HasError)
          {
            logService.ErrorLogger.LogMessage(string.Format("Failed to check if calendar exists for system id {0} and calendar \"{1}\"", systemId, calendarMnemonic),
              codeLocation);
          }
        }
        else
        {
          logDetails.AppendLine("Result : calendar exists");
        }

        logService.InfoLogger.LogMessage(logDetails.ToString(), codeLocation);
      }
      catch (Exception ex)
      {
        GeneralDBAccessor.InsertException(ex);
        // The nested try covers the case where scheduleEventsForEvent is null or empty and First()
        // throws again. The exception is then logged without the calendar mnemonic.
        try
        {
          logService.ErrorLogger.LogException(ex, codeLocation,
            string.Format("Failed while checking if calendar exists for system id {0} and calendar \"{1}\"", systemId, scheduleEventsForEvent.First().CalendarMne));
        }
        catch (Exception)
        {
          logService.ErrorLogger.LogException(ex, codeLocation,
            string.Format("Failed while checking if calendar exists for system id {0}", systemId));
        }
      }

      var exitFuncParams = new[]
      {
              new KeyValuePair<string, string>("calendarMnemonic", retVal ?? "")
            };
      logService.InfoLogger.ExitFunction(codeLocation, exitFuncParams);

      return retVal;
    }

    /// <summary>
    /// Creates a calendar object on the device, first named AUTO_&lt;group key&gt;, and retries
    /// with a new name while the controller reports a duplicate name. Returns the location string
    /// from CreateObject, or an empty string on failure. calendarBACnetError holds the last parsed
    /// error, or null after success. The group's schedule events are passed to
    /// UpdateRemoveProcessingScheduleEvents at the end after both success and a caught failure.
    /// </summary>
    internal string CreateCalendars(IGrouping<int, ScheduleEvent> scheduleEventsForEvent, int deviceInstance, int systemId,
        IEnterpriseScheduleLogService logService, out JObject calendarBACnetError)
    {
      int count = 0;
      if (scheduleEventsForEvent != null)
      {
        count = scheduleEventsForEvent.Count();
      }

      ICodeLocation codeLocation = new CodeLocation()
      {
        ClassName = "ScheduleManager",
        FunctionName = "CreateCalendars"
      };

      var enterFuncParams = new[]
      {
        new KeyValuePair<string, string>("List of ScheduleEvent", string.Format("Containing {0} items", count)),
        new KeyValuePair<string, string>("deviceInstance", string.Format("{0}", deviceInstance)),
        new KeyValuePair<string, string>("systemId", string.Format("{0}", systemId))
      };
      logService.InfoLogger.EnterFunction(codeLocation, enterFuncParams);

      string retVal = string.Empty;
      calendarBACnetError = null;

      DaldaTo.Webview serviceInterface = null;
      try
      {
        serviceInterface = new DaldaTo.Webview();
        // Example: a group with key 42 first tries the name AUTO_42.
        var nextCALName = "AUTO_" + scheduleEventsForEvent.Key.ToString();

        var retURL = string.Empty;
        var retry = true;
        // Counts attempts and also numbers the retry names. Example: for key 42 the second attempt
        // uses AUTO1__42 and the third uses AUTO2__42.
        int retryCount = 1;
        StringBuilder logDetails = new StringBuilder("Attempting to create a calendar with following:");

        logDetails.AppendLine(string.Format("System Id : {0}", systemId));
        logDetails.AppendLine(string.Format("Device Instance : {0}", deviceInstance));
        logDetails.AppendLine("Name : " + nextCALName);
        logDetails.AppendLine();

        logDetails.AppendLine("Progress details:");

        while (retry)
        {
          logDetails.AppendLine();

          // The object identifier is the device instance digits followed by CreateCALMne. On
          // success retURL holds the new calendar's location; on failure it holds an error string
          // whose first ';'-separated part is read as JSON.
          if (serviceInterface.CreateObject(systemId, deviceInstance.ToString() + CreateCALMne, nextCALName, out retURL))
          {
            retry = false;

            // The return value is the location string from CreateObject, not the calendar name
            // that was requested.
            retVal = retURL;
            calendarBACnetError = null;

            logDetails.AppendLine("Successfully created calendar at location \"" + retVal + "\"");
          }
          else
          {
            logDetails.AppendLine(string.Format("Attempt to create calendar at instance {0} failed", retryCount));

            try
            {
              // Split always yields at least one element, so the Length check passes even for an
              // empty string, and an empty first part selects the error built below.
              var strResult = retURL.Split(';');
              if (strResult.Length > 0)
              {
                if (!string.IsNullOrEmpty(strResult[0]))
                {
                  calendarBACnetError = JObject.Parse(strResult[0]);
                }
                else
                {
                  // Assume device is offline
                  calendarBACnetError = new JObject
                    {
                      ["type"] = 0,
                      ["reason"] = 65
                    };
                }

                // Only reason 48 leads to a retry; any other value ends the loop and records the
                // error in the audit log. No attempt limit applies here, so retries continue for
                // as long as the controller keeps returning reason 48.
                if (calendarBACnetError[@"reason"].Type != JTokenType.Null && (int)calendarBACnetError[@"reason"] == 48)//Duplicate Name
                {
                  nextCALName = "AUTO" + retryCount.ToString() + "__" + scheduleEventsForEvent.Key.ToString();
                  // Waits 100 ms before the next attempt with the new name.
                  Thread.Sleep(100);
                  retryCount++;

                  logDetails.AppendLine("Reason : duplicate name");
                  logDetails.AppendLine("Attempting to retry with \"" + nextCALName + "\"");
                }
                else
                {
                  retry = false;

                  // The audit message is the text after the first ';' when one is present,
                  // otherwise the whole returned string.
                  string errorsDescription = retURL;

                  if (strResult.Length > 1)
                  {
                    errorsDescription = strResult[1];
                  }

                  logDetails.AppendLine("Reason : " + errorsDescription);
                  LogWriteCalendarError(scheduleMne, errorsDescription);
                }
              }
            }
            catch (Exception ex)
            {
              // Parsing failures are recorded in the audit log and rethrown. The outer catch then
              // logs them, and retVal stays empty.
              retry = false;
              LogWriteCalendarError(scheduleMne, ex.Message);
              throw;
            }
          }
        }

        logService.InfoLogger.LogMessage(logDetails.ToString(), codeLocation);
      }
      catch (Exception ex)
      {
        GeneralDBAccessor.InsertException(ex);
        logService.ErrorLogger.LogException(ex, codeLocation, string.Format("Failed to create a calendar for {0} with {1} {2}", "ScheduleEvent", "Id", scheduleEventsForEvent.Key));
      }

      // Runs after the try/catch, so the group's events are updated whether creation succeeded or
      // the failure was caught.
      LegacyDataAccessor.UpdateRemoveProcessingScheduleEvents(scheduleEventsForEvent, logService);

      logService.InfoLogger.ExitFunction(codeLocation);

      return retVal;
    }

    /// <summary>
    /// Brings the controller's schedule in line with the database and returns a SaveTypes code.
    /// With forceUpdate false it first reads the controller's events and skips the write when they
    /// equal the database events. deviceToCalendarErrorMap lets earlier calendar errors for a
    /// device mark the write as failed. errorCode and errorDescription are filled when the
    /// controller rejects the write or when an exception occurs.
    /// </summary>
    internal byte SendEventsFromDatabase(
        Dictionary<string, JObject> deviceToCalendarErrorMap,
        out string errorCode,
        out string errorDescription,
        bool forceUpdate = true,
        IEnterpriseScheduleLogService logService = null)
    {
      int mapCount = 0;
      if (deviceToCalendarErrorMap != null)
      {
        mapCount = deviceToCalendarErrorMap.Count();
      }

      if (logService == null)
      {
        logService = new FakeEnterpriseScheduleLogService();
      }

      ICodeLocation codeLocation = new CodeLocation()
      {
        ClassName = "ScheduleManager",
        FunctionName = "SendEventsFromDatabase"
      };

      logService.InfoLogger.EnterFunction(codeLocation, new KeyValuePair<string, string>("List of deviceToCalendarErrorMap", string.Format("Containing {0} items", mapCount)));

      errorCode = string.Empty;
      errorDescription = string.Empty;

      byte retVal = SaveTypes.ErrorOccurred;

      bool logAsError = false;

      StringBuilder logDetails = new StringBuilder("Begin process of updating events from database to controller for the following:");

      logDetails.AppendLine(string.Format("{0}.{1} : {2}", "Systems", "Id", systemId));
      logDetails.AppendLine(string.Format("{0}.{1} : {2}", "EnterpriseSchedule", "Id", entId));
      logDetails.AppendLine(string.Format("{0}.{1} : {2}", "Schedule", "Id", scheduleId));
      logDetails.AppendLine("Schedule.ScheduleBacnetMne : " + scheduleMne);

      try
      {
        // Must run before any event is compared or built, because it sets eventsSupportDateRange,
        // which both the comparison and the event builders read.
        GetDateRangeSupport();

        logDetails.AppendLine(string.Format("{0}.{1} : {2}", "Schedule", "SupportDateRange", eventsSupportDateRange));

        // get a list of Events
        List<Events> eventsForSchedule = EnterpriseSchedulerDBAccessor.GetEventsForSchedule(scheduleId);

        bool hasOldTerminatingRepeats = EnterpriseSchedulerDBAccessor.ScheduleHasOldTerminatingRepeats(scheduleId);

        // If the schedule has old type terminating repeats and the firmware supports date ranges, force the sync in the following scenarios:
        //  - update them to date ranges
        //  - reschedule upcoming events
        if (hasOldTerminatingRepeats && eventsSupportDateRange)
        {
          // Forcing the update also skips the comparison below, so a write always follows in this
          // case.
          forceUpdate = true;
        }

        logDetails.AppendLine();

        // Starts false, so a skipped comparison or a failed controller read both lead to a write.
        bool identical = false;

        // Only check if events in controller and database are identical if we are not forcing update.
        if (!forceUpdate)
        {
          logDetails.AppendLine("Checking if events in controller are identical to events in database.");
          DaldaTo.Webview serviceInterface = new DaldaTo.Webview();
          // The controller's events are read with the same eventsSupportDateRange value that is
          // used to build the database events for comparison.
          BACnetSched schedule = serviceInterface.GetSchedEvents(systemId, scheduleMne, eventsSupportDateRange);

          if (schedule.IsGood)
          {
            CScheduleEvents scheduleFromController = new CScheduleEvents(ref schedule, entId);
            CScheduleEvents eventsFromDatabase = new CScheduleEvents(eventsForSchedule, entId, this.eventsSupportDateRange, this.scheduleId);

            // Equality is decided by CScheduleEvents.Equals, comparing what the controller
            // returned with what the database would produce.
            identical = scheduleFromController.Equals(eventsFromDatabase);
            logDetails.AppendLine("Events on controller were " + (identical ? "identical" : "not identical") + " to events in controllers");
          }
          else // Failed to request weekly events from controller
          {
            logDetails.AppendLine("Failed while checking if events in controller are identical to events in database.");
            // Defaults used when the error codes cannot be parsed: class 0 and reason 56.
            int errorClass = 0;
            int reason = 56;

            try
            {
              JObject errorResponse = JObject.Parse(schedule.ErrorCodes);
              errorClass = Convert.ToInt32(errorResponse["class"]);
              reason = Convert.ToInt32(errorResponse["reason"]);
            }
            catch (Exception ex)
            {
              // A parse failure is only recorded, and the default class and reason are still
              // stored below.
              GeneralDBAccessor.InsertException(ex);
            }

            logDetails.AppendLine(string.Format("Class: {0}", errorClass));
            logDetails.AppendLine(string.Format("Reason: {0}", reason));

            logAsError = true;

            // The queue status is set to BACnet error, but the write below still runs because
            // identical is false, and its own outcome updates the queue entry again.
            EnterpriseSchedulerDBAccessor.SetEnterpriseScheduleQueueStatus(scheduleId, (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_BACnetError, errorClass, reason, logDetails);
          }
        }
        if (forceUpdate || !identical)
        {
          logDetails.AppendLine("Starting the process that will send events from database to controller.");

          // errorCode and errorDescription are filled only when the controller reports the failure
          // itself. A failure raised from the calendar error map leaves both empty.
          if (PerformWriteToController(deviceToCalendarErrorMap, eventsForSchedule, out errorCode, out errorDescription, logDetails, ref logAsError))
          {
            retVal = SaveTypes.WriteOccurred;
          }
        }
        else
        {
          logDetails.AppendLine("Skipping the process that will send events from database to controller. Events are up to date.");
          retVal = SaveTypes.NoChange;
          //CANCEL the schedule from processing.
          EnterpriseSchedulerDBAccessor.DeleteEnterpriseScheduleQueueEntry(scheduleId, logDetails);
        }

        // Runs after the write attempt whether or not that attempt succeeded. It clears the
        // calendar mnemonics of old terminating repeats and queues their calendars for deletion.
        if (hasOldTerminatingRepeats && eventsSupportDateRange)
        {
          logDetails.AppendLine("Converts all old terminating repeats to new date range events by assigning null to calendar mnemonic and adding calendar to CalendarsToDelete table");

          EnterpriseSchedulerDBAccessor.NullCalendarsTerminatingRepeats(scheduleId, systemId, logDetails);
        }
      }
      catch (Exception ex)
      {
        // Any exception marks the queue entry with the unknown status and leaves retVal as
        // ErrorOccurred, with the reason 56 JSON in errorCode.
        EnterpriseSchedulerDBAccessor.SetEnterpriseScheduleQueueStatus(scheduleId, (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown);

        errorCode = "{\"type\" : 0 , \"reason\" : 56 }";
        errorDescription = ex.Message;
        GeneralDBAccessor.InsertException(ex);
        logService.ErrorLogger.LogException(ex, codeLocation,
          "Failed during the process of updating events from database to controller");
      }

      string updateResult = "Update Result : Error Occurred";
      if (retVal == SaveTypes.NoChange)
      {
        updateResult = "Update Result : No Change";
      }
      else if (retVal == SaveTypes.WriteOccurred)
      {
        updateResult = "Update Result : Write Occurred";
      }
      logDetails.AppendLine(updateResult);

      // logAsError is set when the controller read or write reported an error. An exception alone
      // is logged through LogException and leaves the summary at info level.
      if (logAsError)
      {
        logService.ErrorLogger.LogMessage(logDetails.ToString(), codeLocation);
      }
      else
      {
        logService.InfoLogger.LogMessage(logDetails.ToString(), codeLocation);
      }

      logService.InfoLogger.ExitFunction(codeLocation, new KeyValuePair<string, string>("updateResult", string.Format("{0}", retVal)));

      return retVal;
    }

    #endregion Public Methods


    #region Private Methods

    /// <summary>
    /// Shared by the calendar entry builders to log a BACnet date field by field.
    /// </summary>
    private static void AppendDateToLogDetails(StringBuilder logDetails, RC_BACNET_DATE date)
    {
      logDetails.AppendLine(string.Format("Year : {0}", date.year));
      logDetails.AppendLine(string.Format("Month : {0}", date.month));
      logDetails.AppendLine(string.Format("Day of Month : {0}", date.day_of_month));
      logDetails.AppendLine(string.Format("Day of Week : {0}", date.day_of_week));
    }

    /// <summary>
    /// Builds an enhanced special event from a database event and adds it to
    /// specialEventsCollection. Events that are not date ranges carry their own calendar entry.
    /// Date-range events become one entry per calendar row through BuildTerminatingRepeats when the
    /// device supports date ranges. Otherwise they reference a calendar object whose entries are
    /// queued by SetCalendarObjectEntry.
    /// </summary>
    private void AddEnhancedEventToCollection(
      ref Webview objControl,
      ref ESEventCollection specialEventsCollection,
      Events singleEvent, int scheduleDataType, StringBuilder logDetails)
    {
      EnhancedSpecialEvent specialEvent = new EnhancedSpecialEvent();

      logDetails.AppendLine("Generating Enhanced Special Event object:");

      // The ScheduleEvent supplies the priority, the calendar mnemonic and the id used to look up
      // calendar rows.
      ScheduleEvent scheduleEvent = EnterpriseSchedulerDBAccessor.GetScheduleEvent(singleEvent.Id, this.scheduleId, null);

      // label is the Id of the event different for each event
      string label = "#" + singleEvent.Label;
      // Example: '#' followed by 25 ASCII characters is 26 bytes, which is above 20, so
      // UTF8LimitLength cuts it to the 20-byte limit.
      if (label.UTF8ByteCount() > MAXLABELSIZE)
      {
        label = label.UTF8LimitLength(MAXLABELSIZE);
      }

      logDetails.AppendLine("Label : " + label);

      // display this Event's Info
      var eventTimeValues = new TimeValueCollection();

      // get Timesvales in CTimeValues
      GetEventTimeValues(ref eventTimeValues, singleEvent.Tvs, scheduleDataType, logDetails);

      specialEvent.UseLegacyEncoding = this.useLegacyStrings;
      specialEvent.Label = label;
      specialEvent.RunOnce = false;

      specialEvent.EventPriority = (byte)scheduleEvent.EventPriority;
      specialEvent.TimeValues = eventTimeValues;
      // Date is the default event type; the calendar-object branch below changes it to
      // CalendarArray.
      specialEvent.EventType = (byte)CalendarEventTypes.Date;
      specialEvent.SupportsDateRange = this.eventsSupportDateRange;

      logDetails.AppendLine(string.Format("EventPriority : {0}", specialEvent.EventPriority));
      logDetails.AppendLine(string.Format("SupportsDateRange : {0}", specialEvent.SupportsDateRange));

      // if the event has an entry in Calendar this event requires a calendar
      // if the Calendar object is not already in existence create it !
      if (singleEvent.EventType != (int)CEventTypes.DateRanges)
      {
        logDetails.AppendLine("Event will be written without using calendar objects. Date Range property not required.");

        CalendarEntry calendarentry = new CalendarEntry();
        SetCalendarEntry(ref calendarentry, singleEvent, logDetails);
        specialEvent.CalendarEntry = calendarentry;

        specialEventsCollection.Add(specialEvent);
      }
      else if (this.eventsSupportDateRange)
      {
        // GetCalendars is used here without filtering, unlike the calendar-object branch, which
        // uses GetNonProcessingCalendars.
        var databaseCalendars = EnterpriseSchedulerDBAccessor.GetCalendars(scheduleEvent.Id);
        if (databaseCalendars.Any())
        {
          logDetails.AppendLine("Event will be written without using calendar objects. Device supports Date Range property.");
          // The specialEvent built above is not added in this branch; BuildTerminatingRepeats adds
          // its own events, one for each calendar row.
          BuildTerminatingRepeats(databaseCalendars, ref singleEvent, ref scheduleEvent, ref specialEventsCollection, eventTimeValues, logDetails);
        }
        else
        {
          // Nothing is added for this event, so it is absent from what is sent.
          logDetails.AppendLine("This event has no associated records in the Calendar table, it will be ignored");
        }
      }
      else
      {
        logDetails.AppendLine("Event will be written using calendar objects. Device does not support Date Range property.");

        List<Calendar> databaseCalendars = EnterpriseSchedulerDBAccessor.GetNonProcessingCalendars(scheduleEvent.Id);

        if (databaseCalendars.Any())
        {
          // Queues the calendar's entries for update, while the special event itself only refers
          // to the calendar by mnemonic.
          this.SetCalendarObjectEntry(ref objControl, databaseCalendars, singleEvent, scheduleEvent.CalendarMne, logDetails);
        }
        else
        {
          logDetails.AppendLine("This event has no associated records in the Calendar table. We will overwrite with no calendar object entry");
        }

        // Write entry with calendar array.
        // Send only those events for which a calendar object is still expected!
        specialEvent.EventType = (byte)CalendarEventTypes.CalendarArray;
        specialEvent.CalendarReference = scheduleEvent.CalendarMne;
        string calendarMnemonic = scheduleEvent.CalendarMne;

        // set the event only if the calendarmne is there and is already created, so as to avoid half baked data.
        if (!string.IsNullOrEmpty(calendarMnemonic) && calendarMnemonic != "Processing")
        {
          specialEventsCollection.Add(specialEvent);
        }
        else
        {
          logDetails.AppendLine("This event will be ignored because it doesn't have a valid calendar mnemonic.");
        }
      }

      logDetails.AppendLine("Finished generating Enhanced Special Event object.");
    }

    /// <summary>
    /// Counterpart of AddEnhancedEventToCollection for devices that get plain special events. No
    /// label, encoding or date range is set on the event (the label is only logged), and date-range
    /// events always go through a calendar object.
    /// </summary>
    private void AddSpecialEventToCollection(ref Webview objControl, ref SEventCollection specialEventsCollection,
        Events singleEvent, int scheduleDataType, StringBuilder logDetailsBuilder)
    {
      SpecialEvent specialEvent = new SpecialEvent();

      logDetailsBuilder.AppendLine("Generating Special Event object:");

      ScheduleEvent scheduleEvent = EnterpriseSchedulerDBAccessor.GetScheduleEvent(singleEvent.Id, this.scheduleId, null);

      logDetailsBuilder.AppendLine("Label : #" + singleEvent.Label);

      // display this Event's Info
      var eventTimeValues = new TimeValueCollection();

      // get Timesvales in CTimeValues
      GetEventTimeValues(ref eventTimeValues, singleEvent.Tvs, scheduleDataType, logDetailsBuilder);

      specialEvent.EventPriority = (byte)scheduleEvent.EventPriority;
      specialEvent.TimeValues = eventTimeValues;
      specialEvent.EventType = (byte)CalendarEventTypes.Date;

      logDetailsBuilder.AppendLine(string.Format("EventPriority : {0}", specialEvent.EventPriority));

      // Special event contain only labeled events i.e. events with a label
      // if the event has an entry in Calendar this event requires a calendar
      // if the Calendar object is not already in existence create it !
      if (singleEvent.EventType != (int)CEventTypes.DateRanges)
      {
        CalendarEntry calendarentry = new CalendarEntry();

        SetCalendarEntry(ref calendarentry, singleEvent, logDetailsBuilder);
        specialEvent.CalendarEntry = calendarentry;

        specialEventsCollection.Add(specialEvent);
      }
      else
      {
        // Without date-range support on these devices, every date-range event is expressed through
        // a calendar object.
        List<Calendar> dbCalendars = EnterpriseSchedulerDBAccessor.GetNonProcessingCalendars(scheduleEvent.Id);

        if (dbCalendars.Any())
        {
          this.SetCalendarObjectEntry(ref objControl, dbCalendars, singleEvent, scheduleEvent.CalendarMne, logDetailsBuilder);
        }
        else
        {
          logDetailsBuilder.AppendLine("This event has no associated records in the Calendar table. We will overwrite with no calendar object entry");
        }

        // Write entry with calendar array.
        // Send only those events for which a calendar object is still expected!
        specialEvent.EventType = (byte)CalendarEventTypes.CalendarArray;

        string calendarMnemonic = scheduleEvent.CalendarMne;
        specialEvent.CalendarReference = scheduleEvent.CalendarMne;

        // set the event only if the calendarmne is there and is already created, so as to avoid half baked data.
        if (!string.IsNullOrEmpty(calendarMnemonic) && calendarMnemonic != "Processing")
        {
          specialEventsCollection.Add(specialEvent);
        }
        else
        {
          logDetailsBuilder.AppendLine("This event will be ignored because it doesn't have a valid calendar mnemonic.");
        }
      }

      logDetailsBuilder.AppendLine("Finished generating Special Event object.");
    }

    /// <summary>
    /// Emits one enhanced special event for each calendar row. All of them share the event's label,
    /// priority, time values and the date range built from the event's start and end dates; only
    /// the calendar entry differs from row to row.
    /// </summary>
    private void BuildTerminatingRepeats(
        List<Calendar> databaseCalendars,
        ref Events singleEvent,
        ref ScheduleEvent scheduleEvent,
        ref ESEventCollection specialEventsCollection,
        TimeValueCollection eventTimeValues,
        StringBuilder logDetails)
    {
      string label = "#" + singleEvent.Label;
      if (label.UTF8ByteCount() > MAXLABELSIZE)
      {
        label = label.UTF8LimitLength(MAXLABELSIZE);
      }

      foreach (var calendar in databaseCalendars)
      {
        EnhancedSpecialEvent specialEvent = new EnhancedSpecialEvent();

        specialEvent.UseLegacyEncoding = this.useLegacyStrings;
        specialEvent.Label = label;
        specialEvent.RunOnce = false;

        specialEvent.EventPriority = (byte)scheduleEvent.EventPriority;
        specialEvent.TimeValues = eventTimeValues;
        specialEvent.EventType = (byte)CalendarEventTypes.Date;
        specialEvent.SupportsDateRange = this.eventsSupportDateRange;

        // CBACnetDateRange converts the event's start and end dates into the BACnet date range
        // that is attached to each emitted event.
        CBACnetDateRange dateRange = new CBACnetDateRange(singleEvent.StartDate, singleEvent.EndDate, logDetails);

        specialEvent.DateRange = dateRange.DateRange;

        CalendarEntry calendarentry = new CalendarEntry();

        // SetCalendarEntry throws NotImplementedException for unsupported row types, and that
        // exception ends the whole build.
        SetCalendarEntry(ref calendarentry, calendar, logDetails);
        specialEvent.CalendarEntry = calendarentry;

        specialEventsCollection.Add(specialEvent);
      }
    }

    /// <summary>
    /// Expands one Date calendar row into concrete dates between startDate and endDate. An entry is
    /// added for every date that matches the row's pattern once its wildcard parts are filled from
    /// that date. Each entry has a fixed year, month and day and a wildcard day of week.
    /// </summary>
    private void CreateDateCalendarEntry(Calendar databaseCalendar, DateTime startDate, DateTime endDate,
      ref CalEntryCollection calendarEntries, StringBuilder logDetailsBuilder)
    {
      bool anyYear = databaseCalendar.DateYear == BACnetWildCard;
      bool anyMonth = databaseCalendar.DateMonth == BACnetWildCard;
      bool anyDayOfMonth = databaseCalendar.DateDOM == BACnetWildCard;

      bool isWildCardFound = false;

      DateTime currentDate = startDate;
      while (currentDate <= endDate)
      {
        DateTime calendarDate = NormalizeCalendarDate(anyYear, anyMonth, anyDayOfMonth, currentDate, databaseCalendar);

        // A match is a date equal to the current date after normalisation. NormalizeCalendarDate
        // returns DateTime.MinValue for dates that do not exist, so those never match.
        isWildCardFound = calendarDate == currentDate.Date;
        if (isWildCardFound)
        {
          RC_BACNET_DATE calDate = new RC_BACNET_DATE
          {
            year = (byte)(currentDate.Year - BACnetYearOffset),
            month = (byte)currentDate.Month,
            day_of_month = (byte)currentDate.Day,
            day_of_week = BACnetWildCard
          };

          logDetailsBuilder.AppendLine();
          logDetailsBuilder.AppendLine("Generating Calendar Entry object");
          AppendDateToLogDetails(logDetailsBuilder, calDate);

          CalendarEntry calendarEntry = new CalendarEntry
          {
            Type = (byte)ECalendarTypes.Date,
            Date = calDate
          };

          calendarEntries.Add(calendarEntry);
        }

        // If any month and not any day of month
        // The calendar in fact is for a day of a specific month on consecutive months
        // For example: 14-11-2017, the event occur on 14 of every month during console effective date range
        if ((isWildCardFound && anyMonth) && !anyDayOfMonth)
        {
          // Example: a row with any year, any month and day 14, over a range starting on the 1st,
          // steps one day at a time until the 14th matches and then jumps a month at a time to the
          // 14th of each later month.
          currentDate = currentDate.AddMonths(1);
        }
        else
        {
          currentDate = currentDate.AddDays(1);
        }
      }
    }

    /// <summary>
    /// Expands one WeekNDay row into dated entries by matching only its day of week between
    /// startDate and endDate. The row's month and week of month are not checked here.
    /// </summary>
    private void CreateWeekNDayCalendarEntry(Calendar databaseCalendar, DateTime startDate, DateTime endDate,
      ref CalEntryCollection calendarEntries, StringBuilder logDetailsBuilder)
    {
      // A wildcard day of week matches every date, producing one entry for each day of the range.
      bool anyWeekOfYear = databaseCalendar.WeekNDayDOW == BACnetWildCard;

      bool hasMatch = false;

      int dayOfWeek = (int)databaseCalendar.WeekNDayDOW;

      DateTime currentDate = startDate;
      while (currentDate <= endDate)
      {
        if (dayOfWeek == 7)
        {
          // Day 7 is mapped to 0, which is DayOfWeek.Sunday in .NET, so the comparison below can
          // match it.
          dayOfWeek = 0;
        }

        if ((int)currentDate.DayOfWeek == dayOfWeek || anyWeekOfYear)
        {
          hasMatch = true;
          RC_BACNET_DATE calDate = new RC_BACNET_DATE
          {
            year = (byte)(currentDate.Year - BACnetYearOffset),
            month = (byte)currentDate.Month,
            day_of_month = (byte)currentDate.Day,
            day_of_week = BACnetWildCard
          };

          logDetailsBuilder.AppendLine();
          logDetailsBuilder.AppendLine("Generating Calendar Entry object:");
          AppendDateToLogDetails(logDetailsBuilder, calDate);

          CalendarEntry calendarEntry = new CalendarEntry { Type = (byte)ECalendarTypes.Date, Date = calDate };

          calendarEntries.Add(calendarEntry);
        }

        // After the first match, a fixed day of week steps seven days at a time, so a Monday match
        // is followed by checks one and two weeks later. With the wildcard, stepping stays at one
        // day.
        if (hasMatch)
        {
          if (databaseCalendar.WeekNDayDOW != BACnetWildCard)
            currentDate = currentDate.AddDays(7);
          else
            currentDate = currentDate.AddDays(1);
        }
        else
        {
          currentDate = currentDate.AddDays(1);
        }
      }
    }

    /// <summary>
    /// Loads eventsSupportDateRange for the current schedule from the database.
    /// </summary>
    private void GetDateRangeSupport()
    {
      eventsSupportDateRange = EnterpriseSchedulerDBAccessor.GetScheduleDateRangeSupport(scheduleId);
    }

    /// <summary>
    /// Appends one TimeValue for each 'HH:mm:ss' entry in tvs and skips entries at 23:59:59. A
    /// malformed entry stops the loop there; values added before it stay in the collection and the
    /// error is only logged.
    /// </summary>
    private void GetEventTimeValues(ref TimeValueCollection eventTimeValues, CBACnetTimeValues tvs, int dataType, StringBuilder logDetailsBuilder)
    {
      if (logDetailsBuilder == null)
      {
        // A null builder is replaced with a local one, so the log text is then discarded.
        logDetailsBuilder = new StringBuilder();
      }

      logDetailsBuilder.AppendLine();
      logDetailsBuilder.AppendLine("Generating the Time Values Collection object for a day: ");

      try
      {
        foreach (CBACnetTimeValue timeValue in tvs.List)
        {
          // Do not accept time values that goes until the end of day
          if (timeValue.Time.Equals("23:59:59"))
          {
            logDetailsBuilder.AppendLine("Detected event time value that goes until end of day. Skipped adding this time value to the time values collection object for a day.");
            continue;
          }

          TimeValue tv = new TimeValue();
          // Example: '07:30:00' gives hour 7, minute 30 and second 0. Fewer than three parts
          // throws and ends the loop through the catch.
          String[] str = timeValue.Time.Split(':');
          RC_BACNET_TIME time = new RC_BACNET_TIME
          {
            hour = (byte)Convert.ToInt32(str[0]),
            minute = (byte)Convert.ToInt32(str[1]),
            second = (byte)Convert.ToInt32(str[2])
          };
          tv.Time = time;
          tv.Data = GetTimeValueData(timeValue.Value, (RC_DT_VALTAGS)dataType);
          tv.Tag = GetTimeValueTag(timeValue.Value, (RC_DT_VALTAGS)dataType);

          logDetailsBuilder.AppendLine("Adding a time value entry with following details:");
          logDetailsBuilder.AppendLine(string.Format("Hour : {0}", time.hour));
          logDetailsBuilder.AppendLine(string.Format("Minute : {0}", time.minute));
          logDetailsBuilder.AppendLine(string.Format("Value : {0}", timeValue.Value));

          eventTimeValues.Add(tv);
        }
      }
      catch (Exception ex)
      {
        GeneralDBAccessor.InsertException(ex);
        logDetailsBuilder.AppendLine("Error occured while generating the time values collection for a day : " + ex.Message);
      }

      logDetailsBuilder.AppendLine("Finished generating the Time Values Collection object for a day.");
    }

    /// <summary>
    /// Converts the value to the schedule's data type: float for DATATYPE_REAL, int for
    /// DATATYPE_INT and DATATYPE_WORD. A value that fails to parse becomes 1. A null value or any
    /// other data type gives null.
    /// </summary>
    private object GetTimeValueData(dynamic value, RC_DT_VALTAGS dataType)
    {
      int intTempValue = 0;
      float floatTempValue = 0;
      object retValue = null;

      try
      {
        if (value != null)
        {
          switch (dataType)
          {
            case RC_DT_VALTAGS.DATATYPE_REAL:
              if (!float.TryParse(Convert.ToString(value), out floatTempValue))
              {
                floatTempValue = 1;
              }
              retValue = floatTempValue;
              break;
            case RC_DT_VALTAGS.DATATYPE_INT:
            case RC_DT_VALTAGS.DATATYPE_WORD:
              if (!int.TryParse(Convert.ToString(value), out intTempValue))
              {
                intTempValue = 1;
              }
              retValue = intTempValue;
              break;
            default:
              break;
          }
        }
      }
      catch (Exception ex)
      {
        GeneralDBAccessor.InsertException(ex);
      }

      return retValue;
    }

    /// <summary>
    /// The tag is the schedule's data type, or DATATYPE_NULL for a null value; in that case
    /// GetTimeValueData also returns null.
    /// </summary>
    private int GetTimeValueTag(dynamic value, RC_DT_VALTAGS dataType)
    {
      RC_DT_VALTAGS retVal = dataType;

      if (value == null)
      {
        retVal = RC_DT_VALTAGS.DATATYPE_NULL;
      }

      return (int)retVal;
    }

    /// <summary>
    /// Records a failed calendar delete in the audit log for this manager's system, using a new
    /// database accessor that is disposed afterwards.
    /// </summary>
    private void LogDeleteCalendarError(string calendarMnemonic, string errorDetails)
    {
      using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
      {
        RCWebViewDBLibrary.Components.Audit_Log.Logging.IAuditLogger logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(accessor);
        RCWebViewDBLibrary.Components.Audit_Log.Logging.IESCalendarLogBuilder builder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetESCalendarLogBuilder(accessor);

        builder.DeleteCalendarError(this.systemId, calendarMnemonic, errorDetails);

        logger.Log(builder.LogEntry);
      }
    }

    /// <summary>
    /// Records a failed calendar write in the audit log, keyed by the mnemonic passed in, with its
    /// own short-lived database accessor.
    /// </summary>
    private void LogWriteCalendarError(string bacnetMnemonic, string errorDetails)
    {
      using (IDatabaseAccessor accessor = new DatabaseAccessProvider().Get())
      {
        RCWebViewDBLibrary.Components.Audit_Log.Logging.IAuditLogger logger = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLoggerProvider().GetLogger(accessor);
        RCWebViewDBLibrary.Components.Audit_Log.Logging.IESCalendarLogBuilder builder = new RCWebViewDBLibrary.Components.Audit_Log.Logging.AuditLogBuilderFactoryProvider().Get().GetESCalendarLogBuilder(accessor);

        builder.WriteCalendarError(this.systemId, bacnetMnemonic, errorDetails);

        logger.Log(builder.LogEntry);
      }
    }

    /// <summary>
    /// Builds the date a calendar row describes, filling each wildcard part from currentDate, so a
    /// fully wildcard row always equals currentDate's date. Stored years are offset by 1900, so 100
    /// means 2000. Returns DateTime.MinValue when the day does not exist in that month, for example
    /// day 31 with month 4.
    /// </summary>
    private DateTime NormalizeCalendarDate(bool anyYear, bool anyMonth, bool anyDayOfMonth, DateTime currentDate, Calendar databaseCalendar)
    {
      // "To avoid Conflict with other flags in Database, 255 we assume that year with value 255 is any year,
      // month with value 255 is any month and day with value 255 is any day

      // When year is any year; don't use the year part of the current date
      // This allows successful comparison of wildcard date with current date
      int normalizedYear = anyYear ? currentDate.Year : databaseCalendar.DateYear.Value + BACnetYearOffset;
      int normalizedMonth = anyMonth ? currentDate.Month : databaseCalendar.DateMonth.Value;
      int normalizedDayOfMonth = anyDayOfMonth ? currentDate.Day : databaseCalendar.DateDOM.Value;
      return normalizedDayOfMonth > DateTime.DaysInMonth(normalizedYear, normalizedMonth) ? DateTime.MinValue : new DateTime(normalizedYear, normalizedMonth, normalizedDayOfMonth);
    }

    /// <summary>
    /// Builds the full BACnetSched, made of weekly defaults plus special events of the kind the
    /// device supports, and sends it with SetBACnetSched. Returns true only when the schedule
    /// reports IsGood and the map holds no calendar error for this device; in that case the queue
    /// entry is deleted. Otherwise the queue status records the error.
    /// </summary>
    private bool PerformWriteToController(Dictionary<string, JObject> deviceToCalendarErrorMap, List<Events> eventsForSchedule, out string errorCode, out string errorDescription,
      StringBuilder logDetailsBuilder, ref bool logAsError)
    {
      DaldaTo.Webview objControl = new DaldaTo.Webview();
      DaldaTo.BACnetSched schedule = new DaldaTo.BACnetSched();

      bool retVal = false;

      errorCode = string.Empty;
      errorDescription = string.Empty;

      logDetailsBuilder.AppendLine("Generating BACnet Schedule object to send events.");

      // The schedule is marked pending before the object is built and sent.
      EnterpriseSchedulerDBAccessor.SetScheduleToPending(scheduleId, logDetailsBuilder);

      // find out the default events
      // this is different since default events don't show in the calendar
      // and if repeat -1 is specified you will still see an error in the object!
      List<Events> defaultEvents = eventsForSchedule.Where(singleEvent => singleEvent.EventType == (int)CEventTypes.Default).ToList();
      this.SetDefaultEvents(ref schedule, defaultEvents, logDetailsBuilder);

      logDetailsBuilder.AppendLine();

      var match = Regex.Match(scheduleMne, @"(\d+)(\D*)");
      // Takes the first run of digits in the mnemonic; for example, 'SCH12' gives 12. A mnemonic
      // without digits gives 0.
      uint intGeneratedSchedInst = (uint)((match.Groups.Count > 1 && !string.IsNullOrEmpty(match.Groups[1].Value)) ? Convert.ToUInt32(match.Groups[1].Value) : 0);

      // The device is looked up by the schedule's instance number, and its DeviceType decides
      // between plain and enhanced special events.
      WVBACnetDevice device = objControl.GetBACnetDevice(this.systemId, (int)intGeneratedSchedInst);

      int deviceType = device.DeviceType;
      // find out if the device type is enhanced
      // 65535 is a setting for an offline device

      // now generate special events
      List<Events> specialEvent = eventsForSchedule.Where(singleEvent => singleEvent.EventType != (int)CEventTypes.Default).ToList();

      // Device types 29 and 65535 get plain special events; every other type gets enhanced special
      // events.
      switch (deviceType)
      {
        case 29:
        case 65535: // Offline Device
          logDetailsBuilder.AppendLine("Device does not support enhanced special events. It's likely a third part device.");
          this.SetSpecialEvents(ref objControl, schedule, specialEvent, logDetailsBuilder);
          break;
        default:
          logDetailsBuilder.AppendLine("Device supports enhanced special events");
          this.SetEnhancedSpecialEvents(ref objControl, ref schedule, specialEvent, logDetailsBuilder);
          break;
      }

      logDetailsBuilder.AppendLine("Finished generating BACnet Schedule object to send events.");

      logDetailsBuilder.AppendLine();

      logDetailsBuilder.AppendLine("Sending BACnet Schedule object to RC-WebView Service.");
      // After this call, schedule.IsGood and schedule.ErrorCodes are read to judge the outcome.
      objControl.SetBACnetSched(systemId, scheduleMne, schedule);
      logDetailsBuilder.AppendLine("Finished Sending BACnet Schedule object to RC-WebView Service.");

      // Key in the form '<schedule instance>|<system id>', for example '12|3'. It must match the
      // key format the caller uses in deviceToCalendarErrorMap.
      string key = intGeneratedSchedInst + "|" + systemId;

      // A calendar error recorded under this key marks the write as failed even when the
      // controller accepted the schedule.
      if (!schedule.IsGood || (deviceToCalendarErrorMap != null && (deviceToCalendarErrorMap.ContainsKey(key))))
      {
        logAsError = true;
        logDetailsBuilder.AppendLine("Error occured while sending BACnet Schedule object.");
        try
        {
          // log it
          JObject jsonObject;

          if (!schedule.IsGood)
          {
            errorCode = schedule.ErrorCodes;
            errorDescription = schedule.Error;

            // When the controller reported the failure, its error codes are parsed; otherwise the
            // stored calendar error is used. Missing class or reason fields convert to 0.
            jsonObject = JObject.Parse(errorCode);
          }
          else
          {
            jsonObject = deviceToCalendarErrorMap[key];
          }

          var errorClass = Convert.ToInt32(jsonObject["class"]);
          var reason = Convert.ToInt32(jsonObject["reason"]);

          logDetailsBuilder.AppendLine(string.Format("Error Class: {0}", errorClass));
          logDetailsBuilder.AppendLine(string.Format("Error Reason: {0}", reason));

          EnterpriseSchedulerDBAccessor.SetEnterpriseScheduleQueueStatus(scheduleId, (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_BACnetError, errorClass, reason, logDetailsBuilder);
        }
        catch (Exception ex)
        {
          // Error data that cannot be read falls back to the unknown status, and the method still
          // returns false.
          GeneralDBAccessor.InsertException(ex);

          EnterpriseSchedulerDBAccessor.SetEnterpriseScheduleQueueStatus(scheduleId, (int)ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_Unknown);
        }
      }
      else
      {
        logDetailsBuilder.AppendLine("Successfully sent BACnet Schedule object.");
        retVal = true;

        // delete changes that are pending: ie current items are those that pass
        EnterpriseSchedulerDBAccessor.DeleteEnterpriseScheduleQueueEntry(scheduleId, logDetailsBuilder);
      }

      return retVal;
    }

    /// <summary>
    /// Fills a calendar entry from a Calendar row. Only the Date and WeekDayAndWeek types are
    /// handled; any other type throws NotImplementedException.
    /// </summary>
    private void SetCalendarEntry(ref CalendarEntry calendarEntry, Calendar singleEvent, StringBuilder logDetails)
    {
      logDetails.AppendLine();
      logDetails.AppendLine("Generating Calendar Entry object: ");

      switch (singleEvent.EventType)
      {
        case (int)CEventTypes.Date:
          calendarEntry.Type = (byte)ECalendarTypes.Date;
          logDetails.AppendLine("Event Type : Date");
          this.SetDateCalendarEntry(ref calendarEntry, singleEvent, logDetails);
          break;

        case (int)CEventTypes.WeekDayAndWeek:
          calendarEntry.Type = (byte)ECalendarTypes.WeekNDay;
          logDetails.AppendLine("Event Type : Week and Date");
          this.SetWeekNDayCalendarEntry(ref calendarEntry, singleEvent, logDetails);
          break;
        default:
          throw new NotImplementedException(string.Format("Unsupported event type {0}", singleEvent.EventType));
      }

      logDetails.AppendLine("Finished generating Calendar Entry object.");
    }

    /// <summary>
    /// Overload for an Events row. Unlike the Calendar overload, it also handles DateRange, whose
    /// entry is filled from the event's date range start and end fields.
    /// </summary>
    private void SetCalendarEntry(ref CalendarEntry calendarEntry, Events singleEvent, StringBuilder logDetails)
    {
      logDetails.AppendLine();
      logDetails.AppendLine("Generating Calendar Entry object: ");

      switch (singleEvent.EventType)
      {
        case (int)CEventTypes.Date:
          calendarEntry.Type = (byte)ECalendarTypes.Date;
          logDetails.AppendLine("Event Type : Date");
          this.SetDateCalendarEntry(ref calendarEntry, singleEvent, logDetails);
          break;

        case (int)CEventTypes.DateRange:
          calendarEntry.Type = (byte)ECalendarTypes.DateRange;
          logDetails.AppendLine("Event Type : Date Range");
          this.SetDateRangeCalendarEntry(ref calendarEntry, singleEvent, logDetails);
          break;

        case (int)CEventTypes.WeekDayAndWeek:
          calendarEntry.Type = (byte)ECalendarTypes.WeekNDay;
          logDetails.AppendLine("Event Type : Week and Date");
          this.SetWeekNDayCalendarEntry(ref calendarEntry, singleEvent, logDetails);
          break;
        default:
          throw new NotImplementedException(string.Format("Unsupported event type {0}", singleEvent.EventType));
      }

      logDetails.AppendLine("Finished generating Calendar Entry object.");
    }

    private void SetCalendarObjectEntry(ref Webview serviceInterface, List<Calendar> databaseCalendars, Events singleEvent, string calendarMnemonic, StringBuilder logDetailsBuilder)
    {
      CalEntryCollection calendarEntries = new CalEntryCollection();

      /*
       * Each calendar is a collection of Calendar Entries, Calendar Entries are specific calendar days + week information from the database.
       *
       * The begin and end datetime for a database calendar event describes a range of dates that the calendar will be active for.
       * The start and end datetime's year,month,day,dow items are not used in building calendar entries.
       *
       * For each event type, we iterate dates in the start and end date range that match the database's year,month,day,dow pattern and create a calendar entry.
       *
       * Calendar entries are created with;
       * Historical collectively exhaustive events (WeekNday)
       * Future collectively exhaustive events (Date)
       *
       * Each calendar entry has a year,month,day,dow pattern, and may be WildCard on all or some or none of the values.
       *
       */
      logDetailsBuilder.AppendLine("Generating the Calender Entry Collection object");
      // The first row's event type decides the expansion for every row. An empty list gives a null
      // type and throws NotSupportedException, although the callers shown pass only non-empty
      // lists.
      var tempCalendar = databaseCalendars.FirstOrDefault();
      int? eventType = null;
      if (tempCalendar != null)
      {
        eventType = tempCalendar.EventType;
      }

      switch (eventType)
      {
        case (int)CEventTypes.Date:
          logDetailsBuilder.AppendLine("Event Type : Date");
          foreach (Calendar databaseCalendar in databaseCalendars)
          {
            // The event's StartDate and EndDate must be set, because .Value throws when either is
            // null.
            this.CreateDateCalendarEntry(databaseCalendar, singleEvent.StartDate.Value, singleEvent.EndDate.Value, ref calendarEntries, logDetailsBuilder);
          }
          break;

        case (int)CEventTypes.WeekDayAndWeek:
          logDetailsBuilder.AppendLine("Event Type : Week and Date");
          foreach (Calendar databaseCalendar in databaseCalendars)
          {
            this.CreateWeekNDayCalendarEntry(databaseCalendar, singleEvent.StartDate.Value, singleEvent.EndDate.Value, ref calendarEntries, logDetailsBuilder);
          }
          break;
        default:
          throw new NotSupportedException(string.Format("{0} is not a supported calendar event type", eventType));
      }

      logDetailsBuilder.AppendLine();
      logDetailsBuilder.AppendLine("Finished generating the Calender Entry Collection object");

      // The entries are not written to the controller here; they are queued with the calendar
      // mnemonic through AddCalendarToUpdate.
      CalendarUpdateOperation upd = new CalendarUpdateOperation(this.entId, this.systemId, calendarMnemonic, calendarEntries, logDetailsBuilder);

      // Before CAL update which may take longer than 30 seconds to avoid query failure for all other's schedule events in that queue.
      EnterpriseSchedulerDBAccessor.AddCalendarToUpdate(upd, logDetailsBuilder);
    }

    /// <summary>
    /// Copies the stored BACnet date fields unchanged, so the wildcard value 255 passes through as
    /// it is.
    /// </summary>
    private void SetDateCalendarEntry(ref CalendarEntry calendarEntry, Calendar singleEvent, StringBuilder logDetails)
    {
      // set the BACnet Date
      RC_BACNET_DATE date = new RC_BACNET_DATE
      {
        year = (byte)singleEvent.DateYear,
        month = (byte)singleEvent.DateMonth,
        day_of_month = (byte)singleEvent.DateDOM,
        day_of_week = (byte)singleEvent.DateDOW
      };
      calendarEntry.Date = date;

      AppendDateToLogDetails(logDetails, date);
    }

    private void SetDateCalendarEntry(ref CalendarEntry calendarEntry, Events singleEvent, StringBuilder logDetails)
    {
      RC_BACNET_DATE date = new RC_BACNET_DATE
      {
        year = (byte)singleEvent.DateYear,
        month = (byte)singleEvent.DateMonth,
        day_of_month = (byte)singleEvent.DateDOM,
        day_of_week = (byte)singleEvent.DateDOW
      };
      calendarEntry.Date = date;
      AppendDateToLogDetails(logDetails, date);
    }

    /// <summary>
    /// Both ends of the range are copied field by field from the stored BACnet values, with no
    /// conversion or validation.
    /// </summary>
    private void SetDateRangeCalendarEntry(ref CalendarEntry calendarEntry, Events singleEvent, StringBuilder logDetails)
    {
      // setup start date
      RC_BACNET_DATE startDate = new RC_BACNET_DATE
      {
        year = (byte)singleEvent.DateRangeStartYear,
        month = (byte)singleEvent.DateRangeStartMonth,
        day_of_month = (byte)singleEvent.DateRangeStartDOM,
        day_of_week = (byte)singleEvent.DateRangeStartDOW
      };

      logDetails.AppendLine("Start Date:");
      AppendDateToLogDetails(logDetails, startDate);

      // setup end date
      RC_BACNET_DATE endDate = new RC_BACNET_DATE
      {
        year = (byte)singleEvent.DateRangeEndYear,
        month = (byte)singleEvent.DateRangeEndMonth,
        day_of_month = (byte)singleEvent.DateRangeEndDOM,
        day_of_week = (byte)singleEvent.DateRangeEndDOW
      };

      logDetails.AppendLine("End Date:");
      AppendDateToLogDetails(logDetails, endDate);

      // setup the dateRange data structure
      RC_BACNET_DATERANGE dateRange = new RC_BACNET_DATERANGE
      {
        StartDate = startDate,
        EndDate = endDate
      };

      calendarEntry.DateRange = dateRange;
    }

    /// <summary>
    /// Builds the weekly schedule from default events keyed by WeeklyDay. Loop days 1 to 6 look up
    /// WeeklyDay 1 to 6, and loop day 7 looks up WeeklyDay 0. Only the first default event for a
    /// day is used, and days without one are inserted with no time values.
    /// </summary>
    private void SetDefaultEvents(ref BACnetSched schedule, List<Events> eventsFromDatabase, StringBuilder logDetails)
    {
      logDetails.AppendLine("Generating Weekly Schedule Collection object:");

      WeeklyScheduleCollection weeklyEvents = new WeeklyScheduleCollection();

      // The data type comes from GetEnterpriseScheduleDataType here, while the special event
      // builders read DataType from GetEnterpriseScheduleById.
      int dataType = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleDataType(entId);

      for (int currentDay = 1; currentDay <= 7; currentDay++)
      {
        int repeatDay = currentDay;
        if (repeatDay > 6)
        {
          repeatDay = 0;
        }

        // We should look up the default's for a day
        Events defaultEvent = eventsFromDatabase.FirstOrDefault(singleEvent => singleEvent.WeeklyDay.Value == repeatDay);

        WeeklySchedDay weeklyday = new WeeklySchedDay();

        logDetails.AppendLine("Generating Weekly Schedule Day object:");
        if (defaultEvent != null)
        {
          logDetails.AppendLine(string.Format("Found matching default event (Id: {0}) for {1}/7 days of the week, where day 1 is Monday.", defaultEvent.Id, repeatDay));

          TimeValueCollection dayCollection = new TimeValueCollection();
          this.GetEventTimeValues(ref dayCollection, defaultEvent.Tvs, dataType, logDetails);

          weeklyday.TimeValues = dayCollection;
        }
        else
        {
          logDetails.AppendLine(string.Format("Nothing scheduled for {0}/7 days of the week, where day 1 is Monday.", repeatDay));
        }

        logDetails.AppendLine("Finished generating Weekly Schedule Day object.");

        // Inserted at position currentDay (1 to 7), not repeatDay, so the WeeklyDay 0 event lands
        // in the seventh slot.
        weeklyEvents.Insert(weeklyday, currentDay);
      }

      schedule.WeeklyEvents = weeklyEvents;

      logDetails.AppendLine("Finished generating Weekly Schedule Collection object.");
    }

    /// <summary>
    /// Sets the schedule's enhanced special events to a new collection built from every non-default
    /// event. Events that the builder skips do not appear in it.
    /// </summary>
    private void SetEnhancedSpecialEvents(ref Webview objControl, ref BACnetSched schedule, List<Events> eventsFromDatabase, StringBuilder logDetails)
    {
      logDetails.AppendLine("Generating Enhanced Special Events collection:");

      // .Value throws if the enterprise schedule has no data type, and that exception ends
      // SendEventsFromDatabase through its catch.
      int scheduleDataType = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleById(entId).DataType.Value;

      ESEventCollection specialEventsCollection = new ESEventCollection();
      // go through each event
      foreach (Events singleEvent in eventsFromDatabase)
      {
        logDetails.AppendLine();
        logDetails.AppendLine(string.Format("Details related to {0}.{1} {2}", "Events", "Id", singleEvent.Id));

        this.AddEnhancedEventToCollection(ref objControl, ref specialEventsCollection, singleEvent, scheduleDataType, logDetails);
      }

      logDetails.AppendLine("Finished generating Enhanced Special Events collection.");

      schedule.EnhancedSpecialEvents = specialEventsCollection;
    }

    /// <summary>
    /// Plain special event counterpart of SetEnhancedSpecialEvents. It assigns SpecialEvents on the
    /// schedule object passed in.
    /// </summary>
    private void SetSpecialEvents(ref Webview objControl, BACnetSched schedule, List<Events> eventsFromDatabase, StringBuilder logDetailsBuilder)
    {
      logDetailsBuilder.AppendLine("Generating Special Events collection:");

      int scheduleDataType = EnterpriseSchedulerDBAccessor.GetEnterpriseScheduleById(entId).DataType.Value;

      SEventCollection specialEventsCollection = new SEventCollection();
      // go through each event
      foreach (Events singleEvent in eventsFromDatabase)
      {
        logDetailsBuilder.AppendLine();
        logDetailsBuilder.AppendLine(string.Format("Details related to {0}.{1} {2}", "Events", "Id", singleEvent.Id));

        AddSpecialEventToCollection(ref objControl, ref specialEventsCollection, singleEvent, scheduleDataType, logDetailsBuilder);
      }

      logDetailsBuilder.AppendLine("Finished generating Special Events collection.");

      schedule.SpecialEvents = specialEventsCollection;
    }

    /// <summary>
    /// Copies month, week of month and day of week from a Calendar row without conversion, so any
    /// wildcard values pass through unchanged.
    /// </summary>
    private void SetWeekNDayCalendarEntry(ref CalendarEntry calendarEntry, Calendar singleEvent, StringBuilder logDetails)
    {
      RC_BACNET_WEEKNDAY calDate = new RC_BACNET_WEEKNDAY
      {
        day_of_week = (byte)singleEvent.WeekNDayDOW,
        month = (byte)singleEvent.WeekNDayMonth,
        week_of_month = (byte)singleEvent.WeekNDayWOM
      };

      logDetails.AppendLine(string.Format("Month : {0}", calDate.month));
      logDetails.AppendLine(string.Format("Week of Month : {0}", calDate.week_of_month));
      logDetails.AppendLine(string.Format("Day of Week : {0}", calDate.day_of_week));

      calendarEntry.WeekNDay = calDate;
    }

    /// <summary>
    /// Same copy as the Calendar overload above, but taken from the week-and-day fields of an
    /// Events row.
    /// </summary>
    private void SetWeekNDayCalendarEntry(ref CalendarEntry calendarEntry, Events singleEvent, StringBuilder logDetails)
    {
      RC_BACNET_WEEKNDAY calDate = new RC_BACNET_WEEKNDAY
      {
        day_of_week = (byte)singleEvent.WeekNDayDOW,
        month = (byte)singleEvent.WeekNDayMonth,
        week_of_month = (byte)singleEvent.WeekNDayWOM
      };

      logDetails.AppendLine(string.Format("Month : {0}", calDate.month));
      logDetails.AppendLine(string.Format("Week of Month : {0}", calDate.week_of_month));
      logDetails.AppendLine(string.Format("Day of Week : {0}", calDate.day_of_week));

      calendarEntry.WeekNDay = calDate;
    }

    #endregion Private Methods
  }
}
