using System;
using System.IO;
using System.Linq;
using MelriTia.ES_Interface;
using MelriTia.ES_Manager_Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;
using Xunit;

namespace MelriTia.Tests
{
    public class ScheduleReportTests
    {
        private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);

        [Fact]
        public void UpdateScheduleReportAddsTheEndedOnOffPairsOfTheScheduleOrOfAllReportsOnce()
        {
            var weekNDay = new { Id = 2, EventType = 4, WeekNDayMonth = 255, WeekNDayWOM = 255, WeekNDayDOW = ((int)Yesterday.DayOfWeek + 6) % 7 + 1, EventTimeValues = TimeValues("07:30", "17:00") };
            using (var files = new TestFiles(Database(Yesterday, weekNDay)))
            {
                new ESUtilities().UpdateScheduleReport(11);
                Assert.Equal(new[] { "1 13:00:00 1 2.5", "1 08:00:00 2 5", "2 07:30:00 9.5 23.75" }, Entries(files));

                new ESUtilities().UpdateScheduleReport(11);
                Assert.Equal(3, Entries(files).Length);

                new ESUtilities().UpdateScheduleReport(null);
                Assert.Equal("3 07:30:00 9.5 23.75", Entries(files).Last());
                Assert.Equal(Yesterday, (DateTime)files.Database["ScheduleReportTimeEntry"].Last["EventDate"]);
            }
        }

        [Fact]
        public void NoEntryStartsBeforeTheCreationDate()
        {
            using (var files = new TestFiles(Database(Yesterday.AddHours(9))))
            {
                new ESUtilities().UpdateScheduleReport(11);

                Assert.Equal("13:00:00", string.Join(",", files.Database["ScheduleReportTimeEntry"].Select(row => row["EventStartTime"])));
            }
        }

        [Fact]
        public void AnUpdateThatFailsOnTheDatabaseLeavesTheNextUpdatesRunning()
        {
            using (var files = new TestFiles(Database(Yesterday)))
            using (var manager = new ScheduleReportManger())
            {
                File.WriteAllText(JsonTableFile.Database.FilePath, "{");
                Assert.ThrowsAny<Exception>(() => manager.UpdateReports());
                Assert.ThrowsAny<Exception>(() => manager.UpdateReportsForSchedule(11));

                File.WriteAllText(JsonTableFile.Database.FilePath, Database(Yesterday));
                manager.UpdateReports();
                Assert.Equal(3, Entries(files).Length);
            }
        }

        [Theory]
        [InlineData("{EventType:1,DateYear:126,DateMonth:12,DateDOM:10,DateDOW:255}", "2026-12-10")]
        [InlineData("{EventType:1,DateYear:255,DateMonth:2,DateDOM:29,DateDOW:255}", "2024-02-29")]
        [InlineData("{EventType:1,DateYear:255,DateMonth:255,DateDOM:32,DateDOW:255}", "2026-11-30")]
        [InlineData("{EventType:1,DateYear:126,DateMonth:13,DateDOM:255,DateDOW:5}", "2026-11-27")]
        [InlineData("{EventType:1,DateYear:127,DateMonth:255,DateDOM:255,DateDOW:255}", null)]
        [InlineData("{EventType:2,DateRangeStartYear:126,DateRangeStartMonth:12,DateRangeStartDOM:1,DateRangeStartDOW:255,DateRangeEndYear:255,DateRangeEndMonth:255,DateRangeEndDOM:255,DateRangeEndDOW:255}", "2026-12-10")]
        [InlineData("{EventType:2,DateRangeStartYear:255,DateRangeStartMonth:6,DateRangeStartDOM:1,DateRangeStartDOW:255,DateRangeEndYear:255,DateRangeEndMonth:8,DateRangeEndDOM:32,DateRangeEndDOW:255}", "2026-08-31")]
        [InlineData("{EventType:4,WeekNDayMonth:255,WeekNDayWOM:6,WeekNDayDOW:1}", "2026-11-30")]
        [InlineData("{EventType:4,WeekNDayMonth:13,WeekNDayWOM:2,WeekNDayDOW:3}", "2026-11-11")]
        [InlineData("{EventType:3,Id:7,StartDate:'2026-11-01',EndDate:'2026-12-31'}", "2026-12-07")]
        [InlineData("{EventType:3,Id:7,StartDate:'2026-11-01',EndDate:'2026-12-06'}", "2026-11-30")]
        public void GetLastStartDateFromFindsTheLastMatchingDayOfEachPattern(string eventJson, string expected)
        {
            var calendars = "{ScheduleEvent:[{Id:5,EventId:7,ScheduleId:11}],Calendar:[{ScheduleEventId:5,EventType:4,WeekNDayMonth:255,WeekNDayWOM:255,WeekNDayDOW:1}]}";
            using (new TestFiles(calendars))
            {
                var evt = JsonConvert.DeserializeObject<Events>(eventJson);
                var reference = new DateTime(2026, 12, 10, 15, 0, 0);
                var lastStart = evt.EventType == 1 ? new CBACnetDate(evt).GetLastStartDateFrom(reference)
                    : evt.EventType == 2 ? new CBACnetDateRange(evt).GetLastStartDateFrom(reference)
                    : evt.EventType == 4 ? new CBACnetWeekNDay(evt).GetLastStartDateFrom(reference)
                    : new CBACnetCalendar(evt, false).GetLastStartDateFrom(reference);

                Assert.Equal(expected == null ? (DateTime?)null : DateTime.Parse(expected), lastStart);
            }
        }

        /// <summary>Schedule 11 holds event 1 (a single date: 08-10 and 13-14) with report 1 and the optional event 2 with report 2; schedule 12 holds event 3 (every day until yesterday, 07:30-17:00) with report 3.</summary>
        private static string Database(DateTime creationDate, object secondEvent = null)
        {
            var single = new { Id = 1, EventType = 1, DateYear = Yesterday.Year - 1900, DateMonth = Yesterday.Month, DateDOM = Yesterday.Day, DateDOW = 255, EventTimeValues = TimeValues("13:00", "14:00", "08:00", "10:00") };
            var untilYesterday = new { Id = 3, EventType = 2, DateRangeStartYear = 255, DateRangeStartMonth = 255, DateRangeStartDOM = 255, DateRangeStartDOW = 255, DateRangeEndYear = Yesterday.Year - 1900, DateRangeEndMonth = Yesterday.Month, DateRangeEndDOM = Yesterday.Day, DateRangeEndDOW = 255, EventTimeValues = TimeValues("07:30", "17:00") };
            return JsonConvert.SerializeObject(new
            {
                EnterpriseSchedule = new[] { new { Id = 1, DataType = 0 } },
                ScheduleEvent = new[] { new { Id = 1, EventId = 1, ScheduleId = 11 }, new { Id = 2, EventId = 2, ScheduleId = 11 }, new { Id = 3, EventId = 3, ScheduleId = 12 } },
                Events = new[] { single, secondEvent, untilYesterday }.Where(row => row != null),
                ScheduleReport = Enumerable.Range(1, 3).Select(id => new { Id = id, EventId = id, EnterpriseScheduleId = 1, CreationDate = creationDate, Rate = 2.5 })
            });
        }

        private static object[] TimeValues(params string[] times)
        {
            return times.Select((time, i) => new { Time = time + ":00", Value = i % 2 == 0 ? "1" : "0" }).ToArray<object>();
        }

        private static string[] Entries(TestFiles files)
        {
            return files.Database["ScheduleReportTimeEntry"].Select(row => $"{row["ScheduleReportId"]} {row["EventStartTime"]} {row["TotalHours"]} {row["Cost"]}").ToArray();
        }
    }
}
