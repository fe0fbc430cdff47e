

namespace RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities
{
    public class ScheduleUpdateResult
    {
        public int EnterpriseScheduleId { get; set; }
        public int ScheduleId { get; set; }
        public byte Result { get; set; }
    }

    public class CreateESSave
    {
    }
}
