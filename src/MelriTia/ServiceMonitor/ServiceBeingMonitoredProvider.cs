/*
 * Gives the service monitor a new WebViewService instance on each GetService call.
 */
using MelriTia.Components;

namespace MelriTia.ServiceMonitor
{
	public class ServiceBeingMonitoredProvider : IServiceBeingMonitoredProvider
	{
		public IServiceBeingMonitored GetService()
		{
			return new WebViewService();
		}
	}
}
