using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DaldaTo;
using MelriTia.ES_Interface;
using MelriTia.ES_Manager_Classes;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;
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

        private const string Controllers = @"{
            'BACnetDevices': [ { 'SystemId': 1, 'Instance': 1, 'DeviceType': 8 }, { 'SystemId': 1, 'Instance': 2, 'DeviceType': 29 } ],
            'BACnetSchedules': [ { 'SystemId': 1, 'Mne': '1SCHED1' }, { 'SystemId': 1, 'Mne': '2SCHED1' } ] }";

        [Fact]
        public void SaveEventsToControllerSendsTheSchedulesWithTheirCalendars()
        {
            using (new TestFiles(Database, Controllers))
            {
                new ESUtilities().SaveEventsToController(new List<int> { 1, 2 }, 1);
                WaitFor(() => Rows("AuditLogEntry").Any());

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
        public void UpdateScheduleOfAScheduleTheControllerLacksLeavesItsQueueEntryAt508()
        {
            using (new TestFiles(Database, Controllers.Replace("'Mne': '2SCHED1'", "'Mne': '2SCHED9'")))
            {
                new ESUtilities().UpdateSchedule(2, 1);
                WaitFor(() => Rows("AuditLogEntry").Any());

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
                    WaitFor(() => Rows("AuditLogEntry").Any());
                    Assert.Empty(Rows("EnterpriseScheduleQueue"));

                    JsonTableFile.Database.Change<Events>(events => events[0].EventTimeValues[0].Time = "07:00:00");
                    JsonTableFile.Database.Insert(new EnterpriseScheduleQueue { EnterpriseScheduleId = 1, ScheduleId = 2, Status = 508 });
                    manager.OnSyncDBRecordsTimer(null, null);
                    WaitFor(() => Rows("AuditLogEntry").Count() == 2);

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
                WaitFor(() => Rows("AuditLogEntry").Any());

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

        private static JToken Schedule(string mne)
        {
            return Rows("BACnetSchedules", true).Single(row => (string)row["Mne"] == mne);
        }

        /// <summary>The rows of a table of the database (or the controllers), read under the file's lock.</summary>
        private static List<JObject> Rows(string table, bool controllers = false)
        {
            return (controllers ? JsonTableFile.Controllers : JsonTableFile.Database).Rows<JObject>(table);
        }

        private static void WaitFor(Func<bool> done)
        {
            for (var waited = 0; !done() && waited < 200; waited++)
            {
                Thread.Sleep(100);
            }
            Assert.True(done());
        }
    }
}
