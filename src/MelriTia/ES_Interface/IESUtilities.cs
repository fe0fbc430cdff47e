using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;

namespace MelriTia.ES_Interface
{
    /* These are the possible return codes from the enterprise scheduler */
    [DataContract]
    public enum ErrorStatusEnterpriseSched
    {
        /// <summary>
        /// Each EnumMember has no Value, so members cross the wire by name. Renaming one changes
        /// the contract.
        /// </summary>
        [EnumMember]
        ErrorStatusEnterpriseSched_Zero = 0,                                /* No error status, no change */
        [EnumMember]
        ErrorStatusEnterpriseSched_Success = 200,                           /* No network API, immediate change = success */
        [EnumMember]
        ErrorStatusEnterpriseSched_Pending = 202,                           /* Request queued */
        [EnumMember]
        ErrorStatusEnterpriseSched_Duplicate = 501,                         /* Record already furnished */
        [EnumMember]
        ErrorStatusEnterpriseSched_NotExist = 502,                          /* Object does not exist */
        [EnumMember]
        ErrorStatusEnterpriseSched_Unknown = 504,                           /* Unknown error, maybe time out */
        [EnumMember]
        ErrorStatusEnterpriseSched_SiteDoesNotExist = 505,
        [EnumMember]
        ErrorStatusEnterpriseSched_Insufficient = 506,                      /* Will never find this point */
        [EnumMember]
        ErrorStatusEnterpriseSched_WrongDataType = 507,
        [EnumMember]
        ErrorStatusEnterpriseSched_BACnetError = 508,
        [EnumMember]
        ErrorStatusEnterpriseSched_BlockAlreadyExists = 509,                /* Assignment block name already exists in this schedule */
        [EnumMember]
        ErrorStatusEnterpriseSched_ValidationInProgress = 510,              /* Controller currently doing validation */
        [EnumMember]
        ErrorStatusEnterpriseSched_UserCancelled = 511,                     /* User cancelled cleanup operation */
        /// <summary>
        /// Shares its meaning with 506 but uses a separate code. 512 is not assigned.
        /// </summary>
        [EnumMember]
        ErrorStatusEnterpriseSched_Insufficient_Protocol = 513,             /* Will never find this point */
        [EnumMember]
        ErrorStatusEnterpriseSched_NoScheduleTree = 514,    /* Assignment block not a part of any schedule tree */
        [EnumMember]
        ErrorStatusEnterpriseSched_EventNotFound = 515,     /* Modifier event not find within schedule tree */
        [EnumMember]
        ErrorStatusEnterpriseSched_ScheduleEventNotFound = 516,   /* Schedule entry not found in event */
        [EnumMember]
        ErrorStatusEnterpriseSched_SystemDoesNotExist = 517
    }

    /// <summary>
    /// Default parameter values are compile-time C# only. Remote clients do not get them through
    /// the contract.
    /// </summary>
    [ServiceContract]
    public interface IESUtilities
    {
        [OperationContract]
        string CleanupEntSchedule(int entId, int daysOfDormancy,  int? userId = null, string ipAddress = null, string changeReason = "");

        [OperationContract]
        ESCleanupResult CleanupStatus(string processId, int abort = 0);

        [OperationContract]
        bool PingService();

        /// <summary>
        /// Not one-way, so the client waits for the reply. The implementations start background
        /// work and return at once.
        /// </summary>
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
        /// <summary>
        /// A fresh result reports validation in progress with zero counts. A status query made
        /// before any progress therefore reads as still running.
        /// </summary>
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

        /// <summary>
        /// Order 1 places this member after the unordered ones. When it is null, it is left out of
        /// the message.
        /// </summary>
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
