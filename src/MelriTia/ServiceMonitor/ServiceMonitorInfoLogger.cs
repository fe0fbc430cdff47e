/*
 * Writes the service monitor's progress messages to an injected ILogWriter. Each method emits one
 * fixed or formatted line through WriteLogEntry, which adds the same prefix that the error logger
 * uses, so entries from the two loggers read alike in one log. ServiceMonitor calls these at each
 * step of its cycle: reloading data, checking status, pinging, waiting, starting and stopping. The
 * numeric arguments are the waits and intervals in seconds that the monitor passes in.
 */
using Reliable.CrossCuttingServices.Logging;

namespace MelriTia.ServiceMonitor
{
	public class ServiceMonitorInfoLogger : IServiceMonitorInfoLogger
	{
		private const string LogPrefix = "RC-WebView Service Monitor : ";

		private readonly ILogWriter logger;

		public ServiceMonitorInfoLogger(ILogWriter logWriter)
		{
			logger = logWriter;
		}

		public void CheckingForRunningStatus()
		{
			WriteLogEntry("Checking if service has running status");
		}

		public void CheckingForStoppedStatus()
		{
			WriteLogEntry("Checking if service has stopped status");
		}

		public void InitiatingPingForAllSystems()
		{
			WriteLogEntry("Initiating ping for all systems");
		}

		public void InitiatingPingForSystem(int systemId)
		{
			string message = $"Initiating ping for system id {systemId}";

			WriteLogEntry(message);
		}

		public void MakingSureServiceIsResponsive()
		{
			WriteLogEntry("Ensuring service is responsive");
		}

		public void MonitorDisabled()
		{
			WriteLogEntry("Disabled");
		}

		public void MonitorStarting()
		{
			WriteLogEntry("Starting");
		}

		public void MonitorTurningOff()
		{
			WriteLogEntry("Turning off");
		}

		public void ReloadingData()
		{
			WriteLogEntry("Reloading data");
		}

		public void ServiceDoesNotHaveRunningStatus()
		{
			WriteLogEntry("Service does not have running status");
		}

		public void ServiceDoesNotHaveStoppedStatus()
		{
			WriteLogEntry("Service does not have stopped status");
		}

		public void ServiceHasRunningStatus()
		{
			WriteLogEntry("Service has running status");
		}

		public void ServiceHasStoppedStatus()
		{
			WriteLogEntry("Service has stopped status");
		}

		public void ServiceResponsiveForAllSystems(int nextCheckTimeInSeconds)
		{
			// ServiceMonitor passes its ping interval here, which is 10 seconds.
			string message = $"Service is responsive on all systems. Next check will be after {nextCheckTimeInSeconds} seconds";

			WriteLogEntry(message);
		}

		public void StartingService()
		{
			WriteLogEntry("Starting service");
		}

		public void StoppingService()
		{
			WriteLogEntry("Stopping service");
		}

		public void SystemPingSuccessful(int systemId)
		{
			string message = $"Ping operation for system id {systemId} concluded with success";

			WriteLogEntry(message);
		}

		public void WaitingExtraBeforeNextCycle(int timeInSeconds)
		{
			// Receives the extra wait already converted from milliseconds to seconds.
			string message = $"We have not had a successful initial cycle since start. So, waiting extra for {timeInSeconds} seconds before next cycle.";

			WriteLogEntry(message);
		}

		public void WaitingForServiceRunningStatus(int timeInSeconds)
		{
			// ServiceMonitor passes its limit for reaching running status, which is 30 seconds.
			string message = $"Waiting for service to show as running within {timeInSeconds} seconds";

			WriteLogEntry(message);
		}

		public void WebAppServiceShuttingDown()
		{
			WriteLogEntry("Web App Service is shutting down");
		}

		private void WriteLogEntry(string message)
		{
			// Every progress message passes through here with the shared prefix.
			logger.Write(LogPrefix + message);
		}
	}
}
