// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using System.Collections.Concurrent;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.Enterprise_Schedule_Utilities;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public static partial class GeneralDBAccessor
    {
        public static void ExceptionIfAsyncStatusAborted(string text)
        {
            throw new NotImplementedException();
        }
    }

    public static class EnterpriseSchedulesDBAccessor
    {
        public static ConcurrentDictionary<string, ScheduleUpdateResult> UpdateResultsInMemory { get; set; }

        public static EnterpriseSchedule GetEnterpriseScheduleByScheduleId(int id)
        {
            throw new NotImplementedException();
        }
    }
}
