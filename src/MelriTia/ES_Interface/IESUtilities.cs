using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using Reliable.WebView.Core.Legacy.Controller.ControllerResponse;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;

namespace MelriTia.ES_Interface
{
    [ServiceContract]
    public interface IESUtilities
    {
        [OperationContract]
        string CleanupEntSchedule(int entId, int daysOfDormancy,  int? userId = null, string ipAddress = null, string changeReason = "");

        [OperationContract]
        ESCleanupResult CleanupStatus(string processId, int abort = 0);

        [OperationContract]
        bool PingService();

        [OperationContract] 
        void SaveEventsToController(List<int> scheduleIdsToUpdate, int enterpriseScheduleId);

        [OperationContract]
        void UpdateSchedule(int scheduleId, int enterpriseScheduleId);

        [OperationContract]
        void UpdateScheduleReport(int? scheduleId);
    }

    [DataContract]
    public class ESCleanupResult
    {
        public ESCleanupResult()
        {
            entId = 0;
            errors = new List<ScheduleError>();
            status = ErrorStatusEnterpriseSched.ErrorStatusEnterpriseSched_ValidationInProgress;
            completeSchedules = 0;
            totalSchedules = 0;
        }

        [DataMember]
        public int completeSchedules { get; set; }

        [DataMember]
        public int entId { get; set; }

        [DataMember]
        public string error { get; set; }

        [DataMember(Order = 1, IsRequired = false, EmitDefaultValue = false)]
        public List<ScheduleError> errors { get; set; }

        [DataMember]
        public bool hasError { get; set; }

        [DataMember]
        public string processId { get; set; }
        [DataMember]
        public ErrorStatusEnterpriseSched status {get;set;}
        [DataMember]
        public int totalSchedules {get; set;}  
    }

    [DataContract]
    public class ScheduleError
    {
        [DataMember] public string block { get; set; }
        [DataMember] public int blockId { get; set; }
        [DataMember] public string error { get; set; }
        [DataMember] public string scheduleMne { get; set; }
        [DataMember] public ErrorStatusEnterpriseSched status { get; set; }
        [DataMember] public int systemId { get; set; }
    }
}
