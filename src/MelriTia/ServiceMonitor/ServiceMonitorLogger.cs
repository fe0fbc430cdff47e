/*
 * Bundles an info logger and an error logger behind IServiceMonitorLogger, since ServiceMonitor
 * takes both from its run context's Logger.
 */
namespace MelriTia.ServiceMonitor
{
	public class ServiceMonitorLogger : IServiceMonitorLogger
	{
		public ServiceMonitorLogger(IServiceMonitorInfoLogger infoLogger, IServiceMonitorErrorLogger errorLogger)
		{
			InfoLogger = infoLogger;
			ErrorLogger = errorLogger;
		}

		public IServiceMonitorErrorLogger ErrorLogger { get; }
		public IServiceMonitorInfoLogger InfoLogger { get; }
	}
}
