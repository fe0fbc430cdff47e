// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule utilities.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DaldaTo;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    public static class SupportDateRangeUpdater
    {
        /// <summary>Records on each schedule whether its device (the digits its mnemonic starts with) takes date range
        /// events; schedules whose device is not reached keep their flag.</summary>
        public static void UpdateSchedulesDateRangeFlag(List<int> scheduleIds, IEnterpriseScheduleLogService logService)
        {
            JsonTableFile.Database.Change<Schedule>(schedules =>
            {
                foreach (var schedule in schedules.Where(row => scheduleIds.Contains(row.Id)))
                {
                    var device = Regex.Match(schedule.ScheduleBacnetMne ?? string.Empty, @"^\d+");
                    var held = device.Success ? Webview.FindDevice(schedule.SystemId ?? 0, int.Parse(device.Value)) : null;
                    schedule.SupportDateRange = held?.SupportsDateRange ?? schedule.SupportDateRange;
                }
            });
        }
    }
}
