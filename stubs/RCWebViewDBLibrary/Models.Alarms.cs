// Stand-in for the maker's RCWebViewDBLibrary models: rows of the JSON stand-in database and the BACnet value classes.

namespace RCWebViewDBLibrary.Models
{
    public class EmailAlarm
    {
        public int Id { get; set; }
        public int AlarmHistoryId { get; set; }
    }

    public class AlarmEmail
    {
        public AlarmEmail(EmailAlarm emailAlarm, int id)
        {
        }

        public string EmailBody { get; set; }
        public string EmailSubject { get; set; }
        public int SiteId { get; set; }
    }
}
