using System;

namespace RCWebViewDBLibrary.Models.AlarmNotification
{
    public class AlarmNotificationItem
    {
        public string GetRecipients(int id)
        {
            throw new NotImplementedException();
        }

        public bool CanEmailAlarm(int id)
        {
            throw new NotImplementedException();
        }
    }
}
