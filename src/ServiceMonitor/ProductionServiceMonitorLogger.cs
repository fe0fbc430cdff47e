/*
 * Keeps the given error logger but builds its own info logger over a FakeLogWriter, so
 * ServiceMonitor's progress messages go to that writer instead of an injected one.
 */
using Reliable.CrossCuttingServices.Logging;

namespace MelriTia.ServiceMonitor
{
	public class ProductionServiceMonitorLogger : IServiceMonitorLogger
	{
		public ProductionServiceMonitorLogger(IServiceMonitorErrorLogger errorLogger)
		{
			ErrorLogger = errorLogger;
			InfoLogger = new ServiceMonitorInfoLogger(new FakeLogWriter());
		}
		public IServiceMonitorErrorLogger ErrorLogger { get; private set; }
		public IServiceMonitorInfoLogger InfoLogger { get; private set; }
	}
}
