// Stand-in for the maker's Reliable.WebView.Core.Legacy data access over the JSON stand-in database.
using System;
using System.Collections.Generic;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace Reliable.WebView.Core.Legacy
{
    public static class LegacyDataAccessor
    {
        public static void InsertException(Exception exception)
        {
            GeneralDBAccessor.InsertException(exception);
        }

        public static EnterpriseSchedule GetEnterpriseSchedule(int id)
        {
            throw new NotImplementedException();
        }

        public static bool DeleteAsyncStatus(string text, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        /// <summary>Marks every schedule event as no longer being processed.</summary>
        public static void ResetAllProcessingScheduleEvents(IEnterpriseScheduleLogService logService)
        {
            JsonTableFile.Database.Change<ScheduleEvent>(events => events.ForEach(scheduleEvent => scheduleEvent.Processing = false));
        }

        public static void CreateAsynStatus(ref List<CreateESSave> items, string text, int? id, string text2, string text3, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }

        public static void UpdateRemoveProcessingScheduleEvents(IEnumerable<ScheduleEvent> items, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }
    }
}
