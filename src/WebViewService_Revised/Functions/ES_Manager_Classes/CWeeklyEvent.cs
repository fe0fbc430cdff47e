using System;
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
using WeeklyEvent = RCWebViewDBLibrary.Models.Events;

namespace MelriTia.ES_Manager_Classes
{
    /// <summary>A class representing a collection of TimeValues, Exceptions, and Enterprise info related to a weekly event (Useful for Enterprise Editing).</summary>
    public class CWeeklyEvent
    {
        /// <summary>A structure contain Time values, Exception Events, and Daily Schedule information.</summary>  
        private Weekly weekly;

        /// <summary>Default Constructor</summary>  
        public CWeeklyEvent()
        {
            weekly = new Weekly();
            Tvs = new TimeVal();
        }

        /// <summary>Pseudo-Constructor that assigns a day value</summary>  
        /// <param name="day">Day (1-7)</param>  
        public CWeeklyEvent(byte day)
        {
            // Day 0 is also passed in, for the week's last slot.
            weekly = new Weekly(day);
            Tvs = new TimeVal();
        }

        /// <summary>Pseudo-Constructor accepting a WeeklyEvent and Datatype.</summary>  
        /// <param name="evt">Object containing the Day and Time values</param>  
        /// <param name="dataType">The device type for the Enterprise Schedule</param>   
        public CWeeklyEvent(WeeklyEvent evt, RC dataType)
        {
            weekly = new Weekly(evt);
            Tvs = new TimeVal(evt.Tvs, dataType);
        }

        /// <summary>Pseudo-Constructor accepting one set of time values on one day.</summary>  
        /// <param name="dailySched">Time values and Exceptions...</param>  
        /// <param name="day">Day of event.</param>  
        /// <param name="dataType">Device Offline/Virtual/Normal.</param>  
        public CWeeklyEvent(WeeklySchedDay dailySched, byte day, RC dataType)
        {
            var tempTvs = dailySched.TimeValues;
            weekly = new Weekly(day);
            // The time values are passed through a local, so anything TimeVal does to the ref
            // argument lands on tempTvs and not on dailySched.
            Tvs = new TimeVal(ref tempTvs, dataType);
        }

        /// <summary>Accessor for Time Values.</summary>  
        public TimeVal Tvs { get; set; }

        /// <summary>Accessor for Weekly Object.</summary>  
        public Weekly Weekly
        {
            get => weekly;
            set => weekly = value;
        }

        /// <summary>
        /// This overloads Equals and does not override object.Equals, so collections and == still
        /// compare references. A null argument throws.
        /// </summary>
        public bool Equals(CWeeklyEvent weekly)
        {
            return Tvs.Equals(weekly.Tvs) &&
                   Weekly.Equals(weekly.Weekly);
        }
    }
} 
