// Stand-in for the maker's RCWebViewDBLibrary models: the alarm history and alarm e-mail rows of the JSON stand-in database.
using System;
using System.Linq;

namespace RCWebViewDBLibrary.Models
{
    /// <summary>An alarm that a controller raised (AlarmHistory table).</summary>
    public class AlarmHistory
    {
        public int Id { get; set; }
        public int SystemId { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
    }

    /// <summary>An alarm waiting to be e-mailed (EmailAlarm table); Emailed once the e-mail job has taken it.</summary>
    public class EmailAlarm
    {
        public int Id { get; set; }
        public int AlarmHistoryId { get; set; }
        public bool Emailed { get; set; }
    }

    /// <summary>The e-mail of an alarm sent for a notification rule.</summary>
    public class AlarmEmail
    {
        public AlarmEmail(EmailAlarm emailAlarm, int ruleId)
        {
            var alarm = JsonTableFile.Database.Rows<AlarmHistory>().First(row => row.Id == emailAlarm.AlarmHistoryId);
            SiteId = JsonTableFile.Database.Rows<Systems>().First(system => system.Id == alarm.SystemId).SiteId;
            EmailSubject = $"Alarm on system {alarm.SystemId}: {alarm.Description}";
            EmailBody = $"{alarm.Date:G} {alarm.Description}\r\nSystem {alarm.SystemId}, alarm {alarm.Id}, notification rule {ruleId}";
        }

        public string EmailBody { get; }
        public string EmailSubject { get; }
        public int SiteId { get; }
    }
}
