// Stand-in for the maker's RCWebViewDBLibrary enterprise schedule utility models.
namespace RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities
{
    public class ScheduleUpdateResult
    {
        public int EnterpriseScheduleId { get; set; }
        public int ScheduleId { get; set; }
        public byte Result { get; set; }
    }

    /// <summary>A schedule of an enterprise schedule, with the task that records its clean-up.</summary>
    public class CreateESSave
    {
        public int ScheduleId { get; set; }
        public int SystemId { get; set; }
        public string ScheduleMne { get; set; }
        public string Label { get; set; }
        public int TaskId { get; set; }
    }
}
