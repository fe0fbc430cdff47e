// Stand-in for the maker's RCWebViewDBLibrary alarm notification rules: rows of the AlarmNotificationRule table.
using System.Collections.Generic;
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;

namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    /// <summary>An alarm notification rule: it takes the alarms of its systems.</summary>
    public class AlarmNotificationItem
    {
        public int Id { get; set; }
        public List<int> SystemIds { get; set; } = new List<int>();

        /// <summary>The rule's recipients for a system (AlarmNotificationRecipient table), comma-separated.</summary>
        public string GetRecipients(int systemId)
        {
            return string.Join(",", JsonTableFile.Database.Rows<AlarmNotificationRecipient>().Where(recipient => recipient.RuleId == Id && recipient.SystemId == systemId).Select(recipient => recipient.Email));
        }

        public bool CanEmailAlarm(int alarmHistoryId)
        {
            return SystemIds.Contains(GeneralDBAccessor.GetSystemIdFromAlarm(alarmHistoryId));
        }
    }

    /// <summary>An e-mail address that a rule sends a system's alarms to.</summary>
    public class AlarmNotificationRecipient
    {
        public int RuleId { get; set; }
        public int SystemId { get; set; }
        public string Email { get; set; }
    }
}
