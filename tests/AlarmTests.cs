using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelriTia.Alarm_Email;
using Newtonsoft.Json.Linq;
using Reliable.WebAppService.AlarmHistoryCleanup;
using Xunit;
using Timer = System.Timers.Timer;

namespace MelriTia.Tests
{
    public class AlarmTests
    {
        private const string Systems = "'Systems': [ { 'Id': 1, 'SiteId': 1 }, { 'Id': 2, 'SiteId': 2 }, { 'Id': 3, 'SiteId': 1 } ]";

        private static readonly string MailFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mail");

        [Fact]
        public void EachAlarmIsMailedOnceToTheRecipientsOfEachRuleTakingIt()
        {
            var database = "{ " + Systems + @",
                'AlarmNotificationRule': [ { 'Id': 1, 'SystemIds': [ 1 ] }, { 'Id': 2, 'SystemIds': [ 2 ] }, { 'Id': 3, 'SystemIds': [ 2 ] } ],
                'AlarmNotificationRecipient': [ { 'RuleId': 1, 'SystemId': 1, 'Email': 'ann@example.com' },
                    { 'RuleId': 1, 'SystemId': 1, 'Email': 'bob@example.com' }, { 'RuleId': 2, 'SystemId': 2, 'Email': 'cat@example.com' } ],
                'AlarmHistory': [ { 'Id': 11, 'SystemId': 1, 'Description': 'Boiler hot' }, { 'Id': 12, 'SystemId': 1, 'Description': 'Pump failed' },
                    { 'Id': 13, 'SystemId': 2, 'Description': 'Office cold' } ],
                'EmailAlarm': [ { 'Id': 1, 'AlarmHistoryId': 11 }, { 'Id': 2, 'AlarmHistoryId': 12 }, { 'Id': 3, 'AlarmHistoryId': 13 } ] }";
            using (var files = new TestFiles(database))
            {
                var mails = RunAlarmEmails(2);

                Assert.Equal(new[] { "Boiler hot|ann@example.com, bob@example.com", "Office cold|cat@example.com", "Pump failed|ann@example.com, bob@example.com" },
                    mails.Select(mail => Header(mail, "Subject: ").Split(':')[1].Trim() + "|" + Header(mail, "To: ")).OrderBy(mail => mail));
                Assert.Null(files.Database["ExceptionLog"]);
            }
        }

        [Theory]
        [InlineData(1, "ann@example.com, bob@example.com")]
        [InlineData(2, null)]
        [InlineData(3, null)]
        public void ARuleMailsTheAlarmsOfItsSystemsToTheirRecipients(int systemId, string recipients)
        {
            var database = "{ " + Systems + @",
                'AlarmNotificationRule': [ { 'Id': 1, 'SystemIds': [ 1, 2 ] } ],
                'AlarmNotificationRecipient': [ { 'RuleId': 1, 'SystemId': 1, 'Email': 'ann@example.com' },
                    { 'RuleId': 1, 'SystemId': 1, 'Email': 'bob@example.com' }, { 'RuleId': 1, 'SystemId': 3, 'Email': 'dan@example.com' } ],
                'AlarmHistory': [ { 'Id': 11, 'SystemId': " + systemId + @", 'Description': 'Boiler hot' } ],
                'EmailAlarm': [ { 'Id': 1, 'AlarmHistoryId': 11 } ] }";
            using (new TestFiles(database))
            {
                var mails = RunAlarmEmails(1);

                Assert.Equal(recipients, mails.Select(mail => Header(mail, "To: ")).SingleOrDefault());
            }
        }

        [Fact]
        public void AnAlarmThatFailsIsLoggedAndTheNextOneIsMailed()
        {
            var database = "{ " + Systems + @",
                'AlarmNotificationRule': [ { 'Id': 1, 'SystemIds': [ 1 ] } ],
                'AlarmNotificationRecipient': [ { 'RuleId': 1, 'SystemId': 1, 'Email': 'ann@example.com' } ],
                'AlarmHistory': [ { 'Id': 12, 'SystemId': 1, 'Description': 'Pump failed' } ],
                'EmailAlarm': [ { 'Id': 1, 'AlarmHistoryId': 11 }, { 'Id': 2, 'AlarmHistoryId': 12 } ] }";
            using (var files = new TestFiles(database))
            {
                var mails = RunAlarmEmails(1);

                Assert.Contains("Pump failed", Header(mails.Single(), "Subject: "));
                Assert.Single(files.Database["ExceptionLog"]);
            }
        }

        [Fact]
        public void AStopDuringATickWaitsForItsMails()
        {
            var database = "{ " + Systems + @",
                'AlarmNotificationRule': [ { 'Id': 1, 'SystemIds': [ 1 ] } ],
                'AlarmNotificationRecipient': [ { 'RuleId': 1, 'SystemId': 1, 'Email': 'ann@example.com' } ],
                'AlarmHistory': [ { 'Id': 11, 'SystemId': 1 }, { 'Id': 12, 'SystemId': 1 }, { 'Id': 13, 'SystemId': 1 } ],
                'EmailAlarm': [ { 'Id': 1, 'AlarmHistoryId': 11 }, { 'Id': 2, 'AlarmHistoryId': 12 }, { 'Id': 3, 'AlarmHistoryId': 13 } ] }";
            using (new TestFiles(database))
            {
                if (Directory.Exists(MailFolder))
                {
                    Directory.Delete(MailFolder, true);
                }
                var manager = new AlarmEmailManager(null);
                manager.OnTimer(null, null);
                manager.Close();

                Assert.Equal(3, Directory.GetFiles(MailFolder).Length);
            }
        }

        [Fact]
        public void TheCleanupDeletesOnlyTheOldAlarmHistoryOfSitesWithAutomaticCleanup()
        {
            var database = "{ " + Systems + @",
                'AlarmHistoryCleanupSetting': [ { 'SiteId': 1, 'DaysToKeep': 30 } ],
                'AlarmHistoryCleanupTask': [ { 'Id': 1, 'Completed': true }, { 'Id': 2, 'Completed': false } ],
                'AlarmHistory': [ " + History(1, 1, 10) + ", " + History(2, 1, 40) + ", " + History(3, 2, 10) + ", " + History(4, 2, 40) + " ] }";
            using (var files = new TestFiles(database))
            {
                RunAlarmHistoryCleanup(2);

                var db = files.Database;
                Assert.Equal(new[] { 1, 3, 4 }, db["AlarmHistory"].Select(row => (int)row["Id"]));
                Assert.Equal(new[] { 2 }, db["AlarmHistoryCleanupTask"].Select(row => (int)row["Id"]));
                Assert.Contains("Site 1: 1 alarm history", (string)db["AuditLogEntry"].Single()["Details"]);
                Assert.Null(db["ExceptionLog"]);
            }
        }

        [Theory]
        [InlineData(30, 29, true)]
        [InlineData(30, 31, false)]
        [InlineData(5, 10, false)]
        public void AlarmHistoryOlderThanTheSiteSettingIsDeleted(int daysToKeep, int daysOld, bool kept)
        {
            var database = "{ " + Systems + @",
                'AlarmHistoryCleanupSetting': [ { 'SiteId': 1, 'DaysToKeep': " + daysToKeep + @" } ],
                'AlarmHistory': [ " + History(1, 3, daysOld) + " ] }";
            using (var files = new TestFiles(database))
            {
                RunAlarmHistoryCleanup(1);

                Assert.Equal(kept, files.Database["AlarmHistory"].Any());
            }
        }

        [Fact]
        public void ACleanupFailureGoesToTheExceptionLog()
        {
            using (var files = new TestFiles("{ 'AlarmHistoryCleanupSetting': [ { 'SiteId': 'one', 'DaysToKeep': 30 } ] }"))
            {
                RunAlarmHistoryCleanup(1);

                Assert.Contains("one", (string)files.Database["ExceptionLog"].Single()["Message"]);
            }
        }

        private static string History(int id, int systemId, int daysOld)
        {
            return new JObject { ["Id"] = id, ["SystemId"] = systemId, ["Date"] = DateTime.Now.AddDays(-daysOld) }.ToString();
        }

        /// <summary>Runs the e-mail manager's timer the given times, each run to its end, and returns the mails it dropped.</summary>
        private static string[] RunAlarmEmails(int runs)
        {
            if (Directory.Exists(MailFolder))
            {
                Directory.Delete(MailFolder, true);
            }
            var manager = new AlarmEmailManager(null);
            var timer = (Timer)typeof(AlarmEmailManager).GetField("checkAlarmsTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            for (int run = 0; run < runs; run++)
            {
                manager.OnTimer(null, null);
                for (int wait = 0; wait < 100 && !timer.Enabled; wait++)
                {
                    Thread.Sleep(100);
                }
            }
            manager.Close();
            return Directory.Exists(MailFolder) ? Directory.GetFiles(MailFolder).Select(File.ReadAllText).ToArray() : new string[0];
        }

        private static void RunAlarmHistoryCleanup(int runs)
        {
            var manager = new AlarmHistoryCleanupManager();
            for (int run = 0; run < runs; run++)
            {
                manager.OnTimer(null, null);
            }
            manager.Close();
        }

        private static string Header(string mail, string name)
        {
            return mail.Split('\n').First(line => line.StartsWith(name)).Substring(name.Length).Trim();
        }
    }
}
