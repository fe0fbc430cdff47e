using System;
using System.Collections.Generic;
using Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Utilities
{
    public static class SupportDateRangeUpdater
    {
        public static void UpdateSchedulesDateRangeFlag(List<int> items, IEnterpriseScheduleLogService enterpriseScheduleLogService)
        {
            throw new NotImplementedException();
        }
    }
}
