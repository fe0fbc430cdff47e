/*
 * Turns each error event of the service monitor into text lines written to an injected ILogWriter.
 * Each method formats its own message and passes it to WriteLogEntry, which adds the shared
 * prefix. LogException writes three separate entries, for the message, the stack trace and the
 * source. The protocol-bearing methods upper-case the protocol they are given, so they expect a
 * non-null string.
 */
using Reliable.CrossCuttingServices.Logging;
using System;

namespace MelriTia.ServiceMonitor
{
	public class ServiceMonitorErrorLogger : IServiceMonitorErrorLogger
	{
		private const string LogPrefix = "RC-WebView Service Monitor : ";

		private readonly ILogWriter logger;

		public ServiceMonitorErrorLogger(ILogWriter logWriter)
		{
			logger = logWriter;
		}

		public void ErrorInteractingWithService(int systemId, string networkProtocol)
		{
			// ToUpper is called on networkProtocol, so it must not be null here.
			string message = $"Error while interacting with service for system id {systemId}. System protocol is {networkProtocol.ToUpper()}.";

			WriteLogEntry(message);
		}

		public void ErrorWhileKillingService()
		{
			WriteLogEntry("Error while attempting to kill the service");
		}

		public void ErrorWhileStartingService()
		{
			WriteLogEntry("Error while attempting to start the service");
		}

		public void KillServiceCommandIssued()
		{
			string message = "A command to kill the service process was just issued";

			WriteLogEntry(message);
		}

		/// <summary>
		/// Three separate entries, each carrying the prefix.
		/// </summary>
		public void LogException(Exception exception)
		{
			WriteLogEntry("Message: " + exception.Message);
			WriteLogEntry("StackTrace: " + exception.StackTrace);
			WriteLogEntry("Source: " + exception.Source);
		}

		public void PingFailedForSystem(int systemId)
		{
			string message = $"Ping operation for system id {systemId} failed to complete. Service is therefore deemed as unresponsive";

			WriteLogEntry(message);
		}

		public void PingTimedoutForSystem(int systemId, int timeoutInSeconds)
		{
			string message = $"Ping operation for system id {systemId} didn't complete within {timeoutInSeconds} seconds";

			WriteLogEntry(message);
		}

		public void ServiceHasOutdatedDataFor(int systemId, string networkProtocol)
		{
			string message = $"Service has outdated data in its map for system id {systemId}. System protocol is {networkProtocol.ToUpper()}.";

			WriteLogEntry(message);
		}

		public void ServiceInterfaceTimeout(int timeoutInSeconds)
		{
			string message = $"Failed to interface with service within {timeoutInSeconds} seconds. Service is therefore deemed as unresponsive";

			WriteLogEntry(message);
		}

		public void ServiceNotResponsive()
		{
			string message = "Service is no longer responsive";
			WriteLogEntry(message);
		}

		public void UnableToInterfaceWithService()
		{
			string message = "Error while interfacing with service";
			WriteLogEntry(message);
		}

		private void WriteLogEntry(string message)
		{
			// Every error message passes through here, so each one carries the same prefix.
			logger.Write(LogPrefix + message);
		}
	}
}
