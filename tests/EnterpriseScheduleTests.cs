using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DaldaTo;
using MelriTia.ES_Interface;
using MelriTia.ES_Manager_Classes;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;
using Xunit;

namespace MelriTia.Tests
{
    /// <summary>The enterprise schedule jobs: sending schedules to the controllers and cleaning them up.</summary>
    public class EnterpriseScheduleTests
    {
        /// <summary>Enterprise schedule 1 (real values): schedules 1 (device 1, enhanced) and 2 (device 2, special events only)
        /// with a Monday and a Sunday default, a single date (3) and a date range event (4) written with calendar objects.</summary>
        private const string Database = @"{
            'EnterpriseSchedule': [ { 'Id': 1, 'DataType': 1 } ],
            'Schedule': [ { 'Id': 1, 'ScheduleBacnetMne': '1SCHED1', 'SystemId': 1, 'EnterpriseScheduleId': 1 },
                          { 'Id': 2, 'ScheduleBacnetMne': '2SCHED1', 'SystemId': 1, 'EnterpriseScheduleId': 1 } ],
            'Events': [ { 'Id': 1, 'EventType': 0, 'WeeklyDay': 1, 'EventTimeValues': [ { 'Time': '08:00:00', 'Value': '72' }, { 'Time': '17:00:00' } ] },
                        { 'Id': 2, 'EventType': 0, 'WeeklyDay': 0, 'EventTimeValues': [ { 'Time': '10:00:00', 'Value': '65.5' } ] },
                        { 'Id': 3, 'Label': 'Holiday', 'EventType': 1, 'DateYear': 255, 'DateMonth': 12, 'DateDOM': 25, 'DateDOW': 255,
                          'EventTimeValues': [ { 'Time': '00:00:00', 'Value': '60' } ] },
                        { 'Id': 4, 'Label': 'Inventory', 'EventType': 3, 'StartDate': '2099-01-05', 'EndDate': '2099-01-07',
                          'EventTimeValues': [ { 'Time': '06:00:00', 'Value': '70' } ] } ],
            'ScheduleEvent': [ { 'Id': 1, 'EventId': 1, 'ScheduleId': 1 }, { 'Id': 2, 'EventId': 2, 'ScheduleId': 1 },
                               { 'Id': 3, 'EventId': 3, 'ScheduleId': 1, 'EventPriority': 10 }, { 'Id': 4, 'EventId': 4, 'ScheduleId': 1, 'EventPriority': 12 },
                               { 'Id': 5, 'EventId': 1, 'ScheduleId': 2 }, { 'Id': 6, 'EventId': 2, 'ScheduleId': 2 },
                               { 'Id': 7, 'EventId': 3, 'ScheduleId': 2, 'EventPriority': 10 }, { 'Id': 8, 'EventId': 4, 'ScheduleId': 2, 'EventPriority': 12 } ],
            'Calendar': [ { 'ScheduleEventId': 4, 'EventType': 1, 'DateYear': 255, 'DateMonth': 255, 'DateDOM': 255, 'DateDOW': 255 },
                          { 'ScheduleEventId': 8, 'EventType': 1, 'DateYear': 255, 'DateMonth': 255, 'DateDOM': 255, 'DateDOW': 255 } ],
            'EnterpriseScheduleQueue': [ { 'EnterpriseScheduleId': 1, 'ScheduleId': 1 }, { 'EnterpriseScheduleId': 1, 'ScheduleId': 2 } ] }";

        /// <summary>The same with an event of schedule 1 that ended in 2020 (5), reported on by a report not run yet.</summary>
        private static readonly string CleanupDatabase = Database
            .Replace("'Id': 2, 'ScheduleBacnetMne'", "'Id': 2, 'Label': 'Office', 'ScheduleBacnetMne'")
            .Replace("'EnterpriseScheduleQueue': [ { 'EnterpriseScheduleId': 1, 'ScheduleId': 1 }, { 'EnterpriseScheduleId': 1, 'ScheduleId': 2 } ]",
                "'ScheduleReport': [ { 'Id': 1, 'EventId': 5 } ]")
            .Replace("'Events': [", "'Events': [ { 'Id': 5, 'Label': 'Audit', 'EventType': 1, 'DateYear': 120, 'DateMonth': 3, 'DateDOM': 2, 'DateDOW': 255 },")
            .Replace("'ScheduleEvent': [", "'ScheduleEvent': [ { 'Id': 9, 'EventId': 5, 'ScheduleId': 1 },");

        private const string Controllers = @"{
            'BACnetDevices': [ { 'SystemId': 1, 'Instance': 1, 'DeviceType': 8 }, { 'SystemId': 1, 'Instance': 2, 'DeviceType': 29 } ],
            'BACnetSchedules': [ { 'SystemId': 1, 'Mne': '1SCHED1' }, { 'SystemId': 1, 'Mne': '2SCHED1' } ] }";

        [Fact]
        public void SaveEventsToControllerSendsTheSchedulesWithTheirCalendars()
        {
            using (new TestFiles(Database, Controllers))
            {
                new ESUtilities().SaveEventsToController(new List<int> { 1, 2 }, 1);
                WaitForUpdates(1);

                var enhanced = Schedule("1SCHED1");
                var days = (JArray)enhanced["WeeklyEvents"]["Days"];
                Assert.Equal(new[] { 8, 17 }, days[0]["TimeValues"].Select(timeValue => (int)timeValue["Time"]["hour"]));
                Assert.Equal(10, (int)days[6]["TimeValues"][0]["Time"]["hour"]);
                Assert.Equal(65.5, (double)days[6]["TimeValues"][0]["Data"]);
                Assert.Equal(new[] { "#Holiday", "#Inventory" }, enhanced["EnhancedSpecialEvents"].Select(special => (string)special["Label"]));
                Assert.Equal("1CAL1", (string)enhanced["EnhancedSpecialEvents"][1]["CalendarReference"]);
                Assert.Equal(2, Schedule("2SCHED1")["SpecialEvents"].Count());

                var calendar = Rows("BACnetCalendars", true).Single(row => (string)row["Mne"] == "1CAL1");
                Assert.Equal(new[] { 5, 6, 7 }, calendar["DateList"].Select(entry => (int)entry["Date"]["day_of_month"]));
                Assert.Equal("1CAL1", (string)Rows("ScheduleEvent").Single(row => (int)row["Id"] == 4)["CalendarMne"]);
                Assert.Empty(Rows("EnterpriseScheduleQueue"));
                Assert.Equal("Enterprise schedule saved", (string)Rows("AuditLogEntry").Single()["Action"]);
            }
        }

        [Fact]
        public void ACalendarOnADayOfEveryMonthSkipsShorterMonthsAndACalendarBeingCreatedIsNotReferenced()
        {
            var database = Database.Replace("'2099-01-05', 'EndDate': '2099-01-07'", "'2099-01-01', 'EndDate': '2099-05-31'")
                .Replace("'ScheduleEventId': 4, 'EventType': 1, 'DateYear': 255, 'DateMonth': 255, 'DateDOM': 255", "'ScheduleEventId': 4, 'EventType': 1, 'DateYear': 255, 'DateMonth': 255, 'DateDOM': 31")
                .Replace("'Id': 8, 'EventId': 4, 'ScheduleId': 2, 'EventPriority': 12", "'Id': 8, 'EventId': 4, 'ScheduleId': 2, 'EventPriority': 12, 'CalendarMne': 'Processing', 'Processing': true");
            using (new TestFiles(database, Controllers))
            {
                new ESUtilities().SaveEventsToController(new List<int> { 1, 2 }, 1);
                WaitForUpdates(1);

                var calendar = Rows("BACnetCalendars", true).Single(row => (string)row["Mne"] == "1CAL1");
                Assert.Equal(new[] { "1/31", "3/31", "5/31" }, calendar["DateList"].Select(entry => $"{entry["Date"]["month"]}/{entry["Date"]["day_of_month"]}"));
                Assert.Single(Schedule("2SCHED1")["SpecialEvents"]);
            }
        }

        [Fact]
        public void UpdateScheduleOfAScheduleTheControllerLacksLeavesItsQueueEntryAt508()
        {
            using (new TestFiles(Database, Controllers.Replace("'Mne': '2SCHED1'", "'Mne': '2SCHED9'")))
            {
                new ESUtilities().UpdateSchedule(2, 1);
                WaitFor(() => Rows("AuditLogEntry").Any() && Rows("BACnetCalendars", true).Any(calendar => calendar["DateList"].HasValues));

                var queued = Rows("EnterpriseScheduleQueue").Single(row => (int)row["ScheduleId"] == 2);
                Assert.Equal(new[] { 508, 1, 31 }, new[] { (int)queued["Status"], (int)queued["ErrorClass"], (int)queued["ErrorReason"] });
                Assert.Equal("Schedule update error", (string)Rows("AuditLogEntry").Single()["Action"]);
                Assert.False(Schedule("1SCHED1")["WeeklyEvents"].HasValues);
            }
        }

        [Fact]
        public void TheRetryAtStartAndTheSyncTimerSendTheQueuedSchedules()
        {
            using (new TestFiles(Database, Controllers))
            {
                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    WaitForUpdates(1);
                    Assert.Empty(Rows("EnterpriseScheduleQueue"));

                    JsonTableFile.Database.Change<Events>(events => events[0].EventTimeValues[0].Time = "07:00:00");
                    JsonTableFile.Database.Insert(new EnterpriseScheduleQueue { EnterpriseScheduleId = 1, ScheduleId = 2, Status = 508 });
                    manager.OnSyncDBRecordsTimer(null, null);
                    WaitForUpdates(2);

                    Assert.Equal(7, (int)Schedule("2SCHED1")["WeeklyEvents"]["Days"][0]["TimeValues"][0]["Time"]["hour"]);
                    Assert.Equal(8, (int)Schedule("1SCHED1")["WeeklyEvents"]["Days"][0]["TimeValues"][0]["Time"]["hour"]);
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        [Fact]
        public void SchedulesOfOneDeviceShareTheCalendarOfAnEventAndADuplicateNameIsRetried()
        {
            var database = Database.Replace("'2SCHED1'", "'1SCHED2'");
            var controllers = Controllers.Replace("'2SCHED1'", "'1SCHED2'").Replace("'BACnetSchedules'", "'BACnetCalendars': [ { 'SystemId': 1, 'Mne': '1CAL1', 'Name': 'AUTO_4' } ], 'BACnetSchedules'");
            using (new TestFiles(database, controllers))
            {
                new ESUtilities().SaveEventsToController(new List<int> { 1, 2 }, 1);
                WaitForUpdates(1);

                Assert.Equal(new[] { "AUTO_4", "AUTO1__4" }, Rows("BACnetCalendars", true).Select(row => (string)row["Name"]));
                Assert.All(Rows("ScheduleEvent").Where(row => (int)row["EventId"] == 4), row => Assert.Equal("1CAL2", (string)row["CalendarMne"]));
                Assert.Empty(Rows("EnterpriseScheduleQueue"));
            }
        }

        [Fact]
        public void CalendarsTheControllerNoLongerHoldsCountAsDeleted()
        {
            var database = "{ 'CalendarsToDelete': [ { 'CalendarMnemonic': '1CAL1', 'SystemId': 1 }, { 'CalendarMnemonic': '1CAL2', 'SystemId': 1 } ] }";
            using (new TestFiles(database, "{ 'BACnetCalendars': [ { 'SystemId': 1, 'Mne': '1CAL1' } ] }"))
            {
                var manager = new ScheduleManager(1, 1);
                Assert.True(manager.DeleteCalendarObjects(JsonTableFile.Database.Rows<CalendarsToDelete>()));

                Assert.Empty(Rows("BACnetCalendars", true));
                Assert.Empty(Rows("CalendarsToDelete"));
                Assert.Empty(Rows("AuditLogEntry"));
            }
        }

        [Fact]
        public void OnlySchedulesThatDifferFromTheDatabaseAreWritten()
        {
            using (new TestFiles(Database, Controllers))
            {
                var utilities = new ESUtilities();
                utilities.SaveEventsToController(new List<int> { 1, 2 }, 1);
                WaitForUpdates(1);

                JsonTableFile.Database.Insert(new EnterpriseScheduleQueue { EnterpriseScheduleId = 1, ScheduleId = 1 });
                // The update replaces this placeholder result and takes it out when it ends, having written nothing.
                EnterpriseSchedulesDBAccessor.UpdateResultsInMemory["1_1"] = new ScheduleUpdateResult();
                utilities.SaveEventsToController(new List<int> { 1 }, 1);
                WaitFor(() => EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.IsEmpty);
                Assert.Empty(Rows("EnterpriseScheduleQueue"));
                Assert.Single(Rows("AuditLogEntry"));

                JsonTableFile.Database.Change<Events>(events => events[2].EventTimeValues[0].Time = "01:30:00");
                utilities.SaveEventsToController(new List<int> { 1 }, 1);
                WaitForUpdates(2);
                Assert.Equal(30, (int)Schedule("1SCHED1")["EnhancedSpecialEvents"][0]["TimeValues"][0]["Time"]["minute"]);

                JsonTableFile.Database.Change<Events>(events => events[2].Label = "Christmas");
                utilities.SaveEventsToController(new List<int> { 1 }, 1);
                WaitForUpdates(3);
                Assert.Equal("#Christmas", (string)Schedule("1SCHED1")["EnhancedSpecialEvents"][0]["Label"]);
            }
        }

        [Fact]
        public void CleanupEntScheduleDeletesTheOldEventsAndWritesTheSchedules()
        {
            using (new TestFiles(CleanupDatabase, Controllers))
            {
                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    var utilities = new ESUtilities();
                    var processId = utilities.CleanupEntSchedule(1, 7, 5, "10.0.0.9", "tidy");
                    Assert.StartsWith("(1)-", processId);
                    WaitFor(() => utilities.CleanupStatus(processId).error == "success");

                    var status = utilities.CleanupStatus(processId);
                    Assert.Equal(new[] { 2, 2 }, new[] { status.completeSchedules, status.totalSchedules });
                    Assert.Equal(new[] { 1, 2, 3, 4 }, Rows("Events").Select(row => (int)row["Id"]));
                    Assert.Empty(Rows("ScheduleReport"));
                    Assert.Equal(new[] { "#Holiday" }, Schedule("1SCHED1")["EnhancedSpecialEvents"].Select(special => (string)special["Label"]));
                    Assert.Equal(10, (int)Schedule("2SCHED1")["SpecialEvents"].Single()["EventPriority"]);
                    var audit = Rows("AuditLogEntry").Single();
                    Assert.Equal(new[] { "Enterprise schedule manual clean-up", "5" }, new[] { (string)audit["Action"], (string)audit["UserId"] });
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        [Fact]
        public void EnterpriseSchedulesDueForCleanUpAreCleanedAutomatically()
        {
            var due = DateTime.Now.ToString("HH:mm:00");
            using (new TestFiles(CleanupDatabase.Replace("'DataType': 1", "'DataType': 1, 'CleanupEnabled': true, 'CleanupTime': '" + due + "'"), Controllers))
            {
                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    manager.OnTimer(null, null);
                    WaitFor(() => Rows("AuditLogEntry").Any());
                    manager.OnTimer(null, null);

                    Assert.NotNull(JsonTableFile.Database.Rows<EnterpriseSchedule>().Single().LastCleaned);
                    Assert.DoesNotContain(Rows("Events"), row => (int)row["Id"] == 5);
                    Assert.Equal("Enterprise schedule automatic clean-up", (string)Rows("AuditLogEntry").Single()["Action"]);
                    Assert.Equal(new[] { 0, 1, 2, 3 }, Rows("ScheduleEvent").Where(row => (int)row["ScheduleId"] == 1).Select(row => (int)row["ControllerIndex"]));
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        [Fact]
        public void AnEnterpriseScheduleWithoutCleanUpTimeDoesNotHideTheOnesDue()
        {
            var due = DateTime.Now.ToString("HH:mm:00");
            using (new TestFiles("{ 'EnterpriseSchedule': [ { 'Id': 1 }, { 'Id': 2, 'CleanupEnabled': true, 'CleanupTime': '" + due + "' } ] }"))
            {
                var tasks = EnterpriseSchedulerDBAccessorTalleNex.GetEnterpriseSchedulesForCleanup(new FakeEnterpriseScheduleLogService());
                Assert.Equal(2, tasks.Single().EnterpriseSchedId);
            }
        }

        [Fact]
        public void TheCleanUpToControllerTimerRunsAgainAfterADatabaseFailure()
        {
            using (new TestFiles(CleanupDatabase, Controllers))
            {
                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    File.WriteAllText(JsonTableFile.Database.FilePath, "{");
                    Thread.Sleep(2500);
                    File.WriteAllText(JsonTableFile.Database.FilePath, CleanupDatabase);

                    var utilities = new ESUtilities();
                    var processId = utilities.CleanupEntSchedule(1, 7);
                    WaitFor(() => utilities.CleanupStatus(processId).completeSchedules == 2);
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        [Theory]
        [InlineData("'EventType': 0, 'WeeklyDay': 1", 7, false)]
        [InlineData("'EventType': 0, 'WeeklyDay': 1", -1, true)]
        [InlineData("'EventType': 1, 'DateYear': 120, 'DateMonth': 5, 'DateDOM': 4, 'DateDOW': 255", 7, true)]
        [InlineData("'EventType': 1, 'DateYear': 255, 'DateMonth': 5, 'DateDOM': 4, 'DateDOW': 255", 7, false)]
        [InlineData("'EventType': 2, 'DateRangeStartYear': 120, 'DateRangeStartMonth': 1, 'DateRangeStartDOM': 1, 'DateRangeStartDOW': 255, 'DateRangeEndYear': 120, 'DateRangeEndMonth': 2, 'DateRangeEndDOM': 1, 'DateRangeEndDOW': 255", 7, true)]
        [InlineData("'EventType': 3, 'StartDate': '2020-01-01', 'EndDate': '2020-02-01'", 7, true)]
        [InlineData("'EventType': 3, 'StartDate': '2020-01-01', 'EndDate': '2099-02-01'", 7, false)]
        [InlineData("'EventType': 4, 'WeekNDayDOW': 1, 'WeekNDayMonth': 255, 'WeekNDayWOM': 255", 7, false)]
        public void ClearEventsDeletesTheEventsOutOfTheViewFromTodayLessTheDaysOfDormancy(string pattern, int daysOfDormancy, bool deleted)
        {
            var database = "{ 'AsyncStatus': [ { 'ProcessId': 'p' } ], 'Events': [ { 'Id': 1, " + pattern + " } ], "
                + "'ScheduleEvent': [ { 'Id': 1, 'EventId': 1, 'ScheduleId': 1, 'CalendarMne': '1CAL7' } ] }";
            using (new TestFiles(database))
            {
                string error = null, description = null;
                Assert.True(new ScheduleManager(1, 1, 1, "1SCHED1").ClearEvents(daysOfDormancy, ref error, ref description, "p", new StringBuilder()));

                Assert.Equal(deleted, !Rows("Events").Any());
                Assert.Equal(deleted && pattern.Contains("'EventType': 3"), Rows("CalendarsToDelete").Any());
            }
        }

        [Fact]
        public void AnAbortedCleanUpStopsTheTasksNotYetDone()
        {
            using (new TestFiles(CleanupDatabase, Controllers))
            {
                var utilities = new ESUtilities();
                var processId = utilities.CleanupEntSchedule(1, 7);
                Assert.Equal("incomplete", utilities.CleanupStatus(processId, 1).error);

                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    WaitFor(() => utilities.CleanupStatus(processId).completeSchedules == 2);
                    Assert.Equal("error", utilities.CleanupStatus(processId).error);
                    Assert.Contains(Rows("Events"), row => (int)row["Id"] == 5);
                    Assert.DoesNotContain(Rows("AuditLogEntry"), row => ((string)row["Action"]).StartsWith("Enterprise schedule"));
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        [Fact]
        public void ACleanUpOfAScheduleTheControllerLacksEndsInError()
        {
            using (new TestFiles(CleanupDatabase, Controllers.Replace("'2SCHED1'", "'2SCHED9'")))
            {
                var manager = new ScheduledCleanupManager(new FakeEnterpriseScheduleLogService());
                try
                {
                    var utilities = new ESUtilities();
                    var processId = utilities.CleanupEntSchedule(1, 7);
                    WaitFor(() => utilities.CleanupStatus(processId).completeSchedules == 2);

                    var status = utilities.CleanupStatus(processId);
                    Assert.Equal("error", status.error);
                    Assert.True(status.hasError);
                    var error = status.errors.Single();
                    Assert.Equal(new[] { "2SCHED1", "Office" }, new[] { error.scheduleMne, error.block });
                    Assert.Contains("\"reason\":31", error.error);
                    Assert.Contains(Rows("AuditLogEntry"), row => (string)row["Details"] == "Enterprise schedule 1 was cleaned up with errors. Reason: ");
                    Assert.DoesNotContain(Rows("Events"), row => (int)row["Id"] == 5);
                }
                finally
                {
                    manager.Close();
                }
            }
        }

        private static JToken Schedule(string mne)
        {
            return Rows("BACnetSchedules", true).Single(row => (string)row["Mne"] == mne);
        }

        /// <summary>The rows of a table of the database (or the controllers), read under the file's lock.</summary>
        private static List<JObject> Rows(string table, bool controllers = false)
        {
            return (controllers ? JsonTableFile.Controllers : JsonTableFile.Database).Rows<JObject>(table);
        }

        /// <summary>Waits for the audit entries of the updates and for the updates to end: the last thing an update does
        /// is take its schedules' results out of the in-memory results.</summary>
        private static void WaitForUpdates(int auditEntries)
        {
            WaitFor(() => Rows("AuditLogEntry").Count == auditEntries && EnterpriseSchedulesDBAccessor.UpdateResultsInMemory.IsEmpty);
        }

        private static void WaitFor(Func<bool> done)
        {
            for (var waited = 0; !done() && waited < 600; waited++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }
    }
}
