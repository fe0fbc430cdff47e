using System;
using System.Linq;
using System.Collections.Generic;
using Reliable.WebView.Core.Legacy;
using DaldaTo;
using Daily = RCWebViewDBLibrary.Models.CBACnetDaily;
using DailyEvent = RCWebViewDBLibrary.Models.Events;
using Devices = RCWebViewDBLibrary.Models.Device;
using Enterprise = RCWebViewDBLibrary.Models.EnterpriseSchedule;
using EntTag = RCWebViewDBLibrary.Models.EntTags;
using RC = RCWebViewDBLibrary.Models.RC_DT_VALTAGS;
using Schedule = RCWebViewDBLibrary.Models.CSchedule;
using TimeVal = RCWebViewDBLibrary.Models.CBACnetTimeValues;
using Weekly = RCWebViewDBLibrary.Models.CBACnetWeekly;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>An collection of CWeeklyEvents.  This data is use for Enterprise Editing.</summary>
    public class CWeeklyEvents
    {
        /// <summary>The total number of days one would see in a weeklyEvent.</summary>  
        private const int DaysInWeek = 7;

        /// <summary>The event type stored for weekly events.</summary>  
        private const int WeeklyEventType = 0;

        /// <summary>An array of Seven CWeeklyEvent containing Time Value Data.</summary>  
        private CWeeklyEvent[] list;

        /// <summary>ReadOnlyConstructor for Retrieving Enterprise Schedule data from SQL.</summary>  
        /// <param name="eventsFromDatabase">A list of events from the Enterprise Scheduling database tables.</param>
        /// <param name="entId">The enterprise schedule identification number.</param>
        public CWeeklyEvents(List<DailyEvent> eventsFromDatabase, int entId)
        {
            try
            {
                // The array always has seven slots. Slots 0 to 5 hold days 1 to 6, and slot 6
                // holds day 0.
                list = new CWeeklyEvent[DaysInWeek];

                //Grab all entries that are weekly events
                var eventsOnly =
                    eventsFromDatabase.Where(singleEvent => singleEvent.EventType == WeeklyEventType).ToList();

                var enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(entId);

                //CB 007939 we are performing fault correction while assigning defaults.
                //This makes the Enterprise schedule more functional while allowing functional schedules to be untouched.
                //Let it be noted that the new upgraded panel Result allows us to remove this behavior.
                for (var i = 1; i <= DaysInWeek; i++)
                {
                    var repeatDay = (byte)i;

                    // Day 7 wraps to 0, so days are numbered 0 to 6.
                    if (repeatDay > 6)
                        repeatDay = 0;

                    // Only the first event for a day is used, and later duplicates are ignored. A
                    // null WeeklyDay throws here.
                    var eventForDay = eventsOnly.Where(singleEvent => singleEvent.WeeklyDay.Value == repeatDay)
                        .FirstOrDefault();
                    if (eventForDay != null)
                        list[i - 1] = new CWeeklyEvent(eventForDay, (RC)enterpriseSchedule.DataType.Value);
                    else
                        list[i - 1] = new CWeeklyEvent(repeatDay);
                }
            }
            catch (Exception)
            {
            } //Suppress this error.  CB 007269
        }

        /// <summary>ReadOnlyConstructor for Retrieving Basic Schedule data from SQL.</summary>
        /// <param name="weeklyEvents">List of weekly daily events</param>
        /// <param name="entId"></param>
        public CWeeklyEvents(WeeklyScheduleCollection weeklyEvents, int entId)
        {
            try
            {
                list = new CWeeklyEvent[DaysInWeek];

                var enterpriseSchedule = LegacyDataAccessor.GetEnterpriseSchedule(entId);
                // Items are read starting at index 1. When there are fewer than seven, the
                // trailing slots stay null.
                for (var i = 1; i <= weeklyEvents.Count && i <= DaysInWeek; i++)
                {
                    var repeatDay = (byte)i;

                    if (repeatDay > 6)
                        repeatDay = 0;
                    var dailyEvent = weeklyEvents[i];
                    list[i - 1] = new CWeeklyEvent(dailyEvent, repeatDay, (RC)enterpriseSchedule.DataType.Value);
                }
            }
            catch (Exception)
            {
            } //Suppress this error.  CB 007269
        }

        /// <summary>Accessor for List.</summary>  
        public CWeeklyEvent[] List
        {
            get => list;
            set => list = value;
        }

        /// <summary>
        /// Compares the slots in day order and stops at the first difference. A null slot in this
        /// list throws.
        /// </summary>
        public bool Equals(CWeeklyEvents events)
        {
            var retVal = true;
            for (var i = 0; i < DaysInWeek; i++)
            {
                if (!List[i].Equals(events.List[i]))
                {
                    retVal = false;
                    break;
                }
            }

            return retVal;
        }
    }
}
