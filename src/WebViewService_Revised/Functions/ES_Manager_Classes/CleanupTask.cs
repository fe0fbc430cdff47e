using System;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>A class that turns an Enterprise schedule into a Unique task that can be added to a hash and will NOT cause a safe fault when called 
    /// multiple times.</summary>
    public class CleanupTask
    {
        /// <summary>
        /// The schedule manager is created straight away for this schedule.
        /// </summary>
        public CleanupTask(int entId, int daysDormant)
        {
            EnterpriseSchedId = entId;
            DaysDormant = daysDormant;
            ScheduleManager = new EnterpriseScheduleManagerTalleNex(entId, false, null);
        }

        public EnterpriseScheduleManagerTalleNex ScheduleManager { get; set; }

        /// <summary>The Id of the Enterprise Schedule.</summary>  
        public int EnterpriseSchedId { get; set; }

        /// <summary>The Id of the process at the panel level.</summary>  
        public string ProcessId { get; set; }

        /// <summary>Count of how many days a Network By SQL setting has not been ran.</summary>  
        public int DaysDormant { get; set; }

        /// <summary>
        /// The hash is the schedule id, matching Equals. A hash set therefore holds at most one
        /// task per schedule, whatever its ProcessId or DaysDormant.
        /// </summary>
        public override int GetHashCode()
        {
            return EnterpriseSchedId;
        }

        /// <summary>Checks the Equality of the Object.</summary>  
        public bool Equals(CleanupTask task)
        {
            // A null argument gives false.
            return task != null && EnterpriseSchedId == task.EnterpriseSchedId;
        }

        /// <summary>Checks the Equality of an Object.</summary>  
        public override bool Equals(object obj)
        {
            return Equals(obj as CleanupTask);
        }
    }
}
