using System;
using System.Collections.Generic;
using DaldaTo;
using DailyEvent = RCWebViewDBLibrary.Models.Events;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>The weekly and special events of one schedule, from the controller or from the database, for comparing the two.</summary>
    public class CScheduleEvents
    {
        /// <summary>Reads the events of a schedule as the controller holds them.</summary>
        /// <param name="schedule">The schedule read from the controller.</param>
        /// <param name="entId">The enterprise schedule identification number.</param>
        public CScheduleEvents(ref BACnetSched schedule, int entId)
        {
            throw new NotImplementedException();
        }

        /// <summary>Reads the events of a schedule as the database holds them.</summary>
        /// <param name="eventsFromDatabase">The events of the schedule.</param>
        /// <param name="entId">The enterprise schedule identification number.</param>
        /// <param name="supportsDateRange">Whether the controller takes date range events.</param>
        /// <param name="scheduleId">The schedule identification number.</param>
        public CScheduleEvents(List<DailyEvent> eventsFromDatabase, int entId, bool supportsDateRange, int scheduleId)
        {
            throw new NotImplementedException();
        }
    }
}
