// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.AlarmNotification;
using Reliable.BusinessDomains.Users;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public static partial class GeneralDBAccessor
    {
        /// <summary>The ids of the alarm notification rules (AlarmNotificationRule table).</summary>
        public static List<int> GetAllAlarmRuleIds()
        {
            return JsonTableFile.Database.Rows<AlarmNotificationItem>("AlarmNotificationRule").Select(rule => rule.Id).ToList();
        }

        /// <summary>Takes the alarms waiting to be e-mailed off the EmailAlarm queue: each is handed out once.</summary>
        public static List<EmailAlarm> GetAlarmsToEmail()
        {
            var waiting = JsonTableFile.Database.Rows<EmailAlarm>().Where(alarm => !alarm.Emailed).ToList();
            if (waiting.Count > 0)
            {
                var ids = waiting.Select(alarm => alarm.Id).ToList();
                JsonTableFile.Database.Change<EmailAlarm>(alarms => alarms.Where(alarm => ids.Contains(alarm.Id)).ToList().ForEach(alarm => alarm.Emailed = true));
            }
            return waiting;
        }

        public static AlarmNotificationItem GetAlarmRule(IUserInfoFactory userInfoFactory, int ruleId)
        {
            return JsonTableFile.Database.Rows<AlarmNotificationItem>("AlarmNotificationRule").First(rule => rule.Id == ruleId);
        }

        public static int GetSystemIdFromAlarm(int alarmHistoryId)
        {
            return JsonTableFile.Database.Rows<AlarmHistory>().First(alarm => alarm.Id == alarmHistoryId).SystemId;
        }
    }
}
