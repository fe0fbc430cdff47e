/*
 * Pairs the given error and info loggers behind IServiceMonitorLogger, taking the error logger
 * first and exposing both through private setters.
 */
namespace MelriTia.ServiceMonitor
{
	public class DebugServiceMonitorLogger : IServiceMonitorLogger
	{
		public DebugServiceMonitorLogger(IServiceMonitorErrorLogger errorLogger, IServiceMonitorInfoLogger infoLogger)
		{
			ErrorLogger = errorLogger;
			InfoLogger = infoLogger;
		}

		public IServiceMonitorErrorLogger ErrorLogger { get; private set; }
		public IServiceMonitorInfoLogger InfoLogger { get; private set; }
	}
}
