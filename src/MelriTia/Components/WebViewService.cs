/*
 * Judges whether a system is reachable by comparing its last-modified time with the local clock.
 */
using System;
using MelriTia.ServiceMonitor;
using DaldaTo;

namespace MelriTia.Components
{
    public class WebViewService : IServiceBeingMonitored
    {
        private const byte ToleratedSystemLastReachedTimeDifferenceInSeconds = 60;
        private readonly Webview webViewService;

        public WebViewService()
        {
            webViewService = new Webview();
        }

        public bool CanServiceReachSystem(int systemId)
        {
            var systemLastReachedTime = webViewService.LastModified(systemId);

            // Example: a gap of 45 s gives 45 <= 60, which is true; a gap of 61 s is false. A
            // future time gives a negative gap, which is also true.
            var missedPingTimeDifferenceInSeconds = ( DateTime.Now - systemLastReachedTime ).TotalSeconds;

            return missedPingTimeDifferenceInSeconds <= ToleratedSystemLastReachedTimeDifferenceInSeconds;
        }
    }
}
