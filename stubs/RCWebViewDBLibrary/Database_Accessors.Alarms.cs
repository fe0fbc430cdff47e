// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using System.Collections.Generic;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.AlarmNotification;
using Reliable.BusinessDomains.Users;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public static partial class GeneralDBAccessor
    {
        public static List<int> GetAllAlarmRuleIds()
        {
            throw new NotImplementedException();
        }

        public static List<EmailAlarm> GetAlarmsToEmail()
        {
            throw new NotImplementedException();
        }

        public static AlarmNotificationItem GetAlarmRule(IUserInfoFactory userInfoFactory, int id)
        {
            throw new NotImplementedException();
        }

        public static int GetSystemIdFromAlarm(int id)
        {
            throw new NotImplementedException();
        }
    }
}
