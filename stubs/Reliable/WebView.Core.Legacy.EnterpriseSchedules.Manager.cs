using Newtonsoft.Json.Linq;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager
{
    public class BACnetError
    {
        public BACnetError(JObject jObject)
        {
        }

        public bool UnknownObject { get; set; }
    }

    public class ScheduleReportCreationTask
    {
        public int EventId { get; set; }
        public int ScheduleReportId { get; set; }
    }
}
