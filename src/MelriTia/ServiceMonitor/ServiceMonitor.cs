/*
 * Runs a watchdog on a background task that keeps the monitored service running and responsive
 * until shutdown is requested or the refreshed data disables monitoring. Each EnsureServiceRunning
 * cycle starts the service if it is stopped and waits for running status. It then loops in
 * EnsureServiceIsResponsive: acquire the service interface within 30 s, probe each system id with
 * 5 s allowed for each, then pause 10 s. A failed acquisition or probe cancels a linked token and
 * ends that loop. The service is then killed unless shutdown, disablement or a stopped status is
 * seen. Until one round has succeeded, each kill lengthens the wait before the next check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MelriTia.ServiceMonitor
{
	public class ServiceMonitor
	{
		private const string ConnectWithServiceThreadName = "ConnectWithServiceThreadForSystemId";
		private const string GetLastModifiedThreadName = "GetLatModifiedTimeThreadForSystemId";
		/// <summary>
		/// All of these limits are in seconds.
		/// </summary>
		private const byte SecondAllowedToAquireServiceInterface = 30;
		private const byte SecondsAllowedToBecomeRunning = 30;
		private const byte SecondsToWaitAfterKill = 2;
		private const string ServiceMonitorThreadName = "ServiceMonitorThread";
		private const byte ServicePingIntervalInSeconds = 10;
		private const string SystemHangDetectionThreadName = "HangDetectionThreadForSystemId";
		private const byte SystemPingTimeoutInSeconds = 5;

		private readonly IServiceMonitorErrorLogger errorLogger;
		private readonly IServiceMonitorInfoLogger infoLogger;
		private readonly IServiceMonitorInput runContext;
		private IServiceMonitorDataAccess dataAccess;
		/// <summary>
		/// Set after the first fully successful probe round and never reset.
		/// </summary>
		private bool firstCycleRanToSuccess;
		/// <summary>
		/// Counts kills made before the first successful round and sets the size of the extra wait
		/// in EnsureServiceRunning.
		/// </summary>
		private int initialFailedCycles;
		private IServiceController serviceController;
		private IServiceBeingMonitoredProvider serviceToMonitorProvider;

		public ServiceMonitor(IServiceMonitorInput runContext)
		{
			this.runContext = runContext;
			infoLogger = this.runContext.Logger.InfoLogger;
			errorLogger = this.runContext.Logger.ErrorLogger;
			dataAccess = this.runContext.DataAccess;
			serviceController = this.runContext.ServiceController;
			serviceToMonitorProvider = this.runContext.TargetServiceProvider;
			firstCycleRanToSuccess = false;
		}

		public bool IsServiceMonitorRunning { get; private set; }

		public void StartMonitoring()
		{
			// Set before the task starts so callers see true at once; the ContinueWith below
			// clears it however the task ends, including a cancellation before it starts.
			IsServiceMonitorRunning = true;

			infoLogger.MonitorStarting();

			Task.Run(() =>
				{
					try
					{
						NameCurrentThread(ServiceMonitorThreadName);

						while (!runContext.ServiceShutdownToken.IsCancellationRequested)
						{
							infoLogger.ReloadingData();
							dataAccess.RefreshInput();

							if (!dataAccess.IsServiceMonitorEnabled())
							{
								infoLogger.MonitorDisabled();
								// Returning ends monitoring for good, because nothing here
								// restarts the loop.
								return;
							}

							EnsureServiceRunning();
						}

						infoLogger.MonitorTurningOff();
					}
					catch (Exception e)
					{
						LogExceptionDetails(e);
					}
				}
				, runContext.ServiceShutdownToken.Token)
				.ContinueWith(lastTask => IsServiceMonitorRunning = false);
		}

		/// <summary>
		/// True when shutdown is requested, monitoring is disabled, or the service reports stopped;
		/// EnsureServiceRunning kills the service only when all three are false.
		/// </summary>
		private bool AnyLastWish()
		{
			return runContext.ServiceShutdownToken.IsCancellationRequested ||
				!dataAccess.IsServiceMonitorEnabled() ||
				serviceController.IsServiceStopped();
		}

		private void DoHangDetectionPerSystem(CancellationTokenSource serviceResponsiveToken, int systemId, IServiceBeingMonitored serviceBeingMonitored)
		{
			// Once one system's probe has failed, the remaining systems in the round are skipped.
			if (serviceResponsiveToken.IsCancellationRequested)
			{
				return;
			}

			infoLogger.InitiatingPingForSystem(systemId);

			bool pingFailed = PerformServiceProbe(serviceResponsiveToken, serviceBeingMonitored, systemId);

			if (pingFailed == true)
			{
				// Cancelling the shared token ends the responsiveness loop and leads to a kill
				// unless AnyLastWish holds.
				serviceResponsiveToken.Cancel();
			}
		}

		private void EnsureServiceIsResponsive()
		{
			infoLogger.MakingSureServiceIsResponsive();

			using CancellationTokenSource serviceResponsiveToken = CancellationTokenSource.CreateLinkedTokenSource(runContext.ServiceShutdownToken.Token);

			// The token is linked to shutdown, so either a failed check or shutdown ends this
			// loop.
			while (!serviceResponsiveToken.IsCancellationRequested)
			{
				infoLogger.ReloadingData();
				dataAccess.RefreshInput();

				if (!dataAccess.IsServiceMonitorEnabled())
				{
					// Breaking leaves the service running, and AnyLastWish then sees monitoring
					// disabled and skips the kill.
					break;
				}

				infoLogger.InitiatingPingForAllSystems();
				IReadOnlyCollection<int> systemIds = dataAccess.GetAllSysemIds();

				try
				{
					(bool successful, IServiceBeingMonitored serviceBeingMonitored) = GetServiceBeingMonitored(serviceResponsiveToken);

					if (!successful)
					{
						// If no interface is obtained within 30 s, the service counts as hung.
						serviceResponsiveToken.Cancel();
						break;
					}

					foreach (int systemId in systemIds)
					{
						DoHangDetectionPerSystem(serviceResponsiveToken, systemId, serviceBeingMonitored);
					}
				}
				catch (OperationCanceledException)
				{
					// Raised by the Wait calls when the linked token is cancelled mid-round.
					HandleOperationCanceledException(serviceResponsiveToken);
				}

				if (!serviceResponsiveToken.IsCancellationRequested)
				{
					infoLogger.ServiceResponsiveForAllSystems(ServicePingIntervalInSeconds);
					// Reached only when every system answered this round, which ends the extra
					// start-up delays.
					firstCycleRanToSuccess = true;

					try
					{
						var waitTask = Task.Delay(TimeSpan.FromSeconds(ServicePingIntervalInSeconds), serviceResponsiveToken.Token);

						// Waiting with the token makes a cancellation end the 10 s pause early by
						// throwing.
						waitTask.Wait(serviceResponsiveToken.Token);
					}
					catch (OperationCanceledException)
					{
						HandleOperationCanceledException(serviceResponsiveToken);
					}
				}
			}
		}

		private void EnsureServiceRunning()
		{
			infoLogger.CheckingForStoppedStatus();
			
			if (serviceController.IsServiceStopped())
			{
				StartService();
			}
			else
			{
				infoLogger.ServiceDoesNotHaveStoppedStatus();
			}

			infoLogger.WaitingForServiceRunningStatus(SecondsAllowedToBecomeRunning);
			serviceController.WaitForServiceRunningStatus(SecondsAllowedToBecomeRunning);

			// Example: after two kills without a successful round, initialFailedCycles is 2, so
			// extraTime is 10000 * 3 = 30000 ms, logged as 30 s.
			if (!firstCycleRanToSuccess && initialFailedCycles > 0)
			{
				int extraTime = 10 * 1000; // 10 seconds
				extraTime *= initialFailedCycles + 1;
				infoLogger.WaitingExtraBeforeNextCycle(extraTime / 1000); // convert to seconds for logging purposes

				// On shutdown this Wait throws, and the exception leaves through StartMonitoring's
				// catch.
				Task.Delay(extraTime)
					.Wait(runContext.ServiceShutdownToken.Token);
			}

			infoLogger.CheckingForRunningStatus();

			if (serviceController.IsServiceRunning())
			{
				infoLogger.ServiceHasRunningStatus();
				EnsureServiceIsResponsive();
			}
			else
			{
				infoLogger.ServiceDoesNotHaveRunningStatus();
			}

			// The service should be up but did not stay responsive, so it is killed.
			if (!AnyLastWish())
			{
				KillTheService();

				if (!firstCycleRanToSuccess)
				{
					initialFailedCycles++;
				}

				// 2 * 1000 = 2000 ms before the next cycle.
				Task.Delay(SecondsToWaitAfterKill * 1000)
					.Wait(runContext.ServiceShutdownToken.Token);
			}
		}

		/// <summary>
		/// Returns (true, service) only if GetService completes within 30 s with a non-null result;
		/// an exception inside GetService becomes null.
		/// </summary>
		private (bool, IServiceBeingMonitored) GetServiceBeingMonitored(CancellationTokenSource tokenSource)
		{
			(bool, IServiceBeingMonitored) result = (false, null);

			try
			{
				using CancellationTokenSource aquireServiceInterface = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token);

				// Runs on a pool thread so a GetService call that hangs delays this method for
				// only the 30 s limit; the token stops the work only if it has not started.
				Task<IServiceBeingMonitored> aquireTask = Task.Run(() =>
					{
						NameCurrentThread(ConnectWithServiceThreadName);

						try
						{
							return serviceToMonitorProvider.GetService();
						}
						catch
						{
							return null;
						}
					},
					tokenSource.Token);
				Task waitTask = Task.Delay(TimeSpan.FromSeconds(SecondAllowedToAquireServiceInterface), aquireServiceInterface.Token);
				List<Task> tasks = new List<Task>();
				tasks.Add(aquireTask);
				tasks.Add(waitTask);

				Task<Task> firstCompletedTask = Task.WhenAny(tasks);

				// Throws OperationCanceledException if the caller's token is cancelled, and the
				// catch below logs it and rethrows it.
				firstCompletedTask.Wait(tokenSource.Token);

				if (firstCompletedTask.Result == aquireTask)
				{
					// Stops the timeout delay once the interface call has finished first.
					aquireServiceInterface.Cancel();

					if (aquireTask.Status == TaskStatus.RanToCompletion &&
						aquireTask.Result != null)
					{
						result.Item2 = aquireTask.Result;
						result.Item1 = true;
					}
				}
			}
			catch (Exception e)
			{
				errorLogger.UnableToInterfaceWithService();
				// An OperationCanceledException reaches EnsureServiceIsResponsive's catch; any
				// other exception leaves the monitor loop through StartMonitoring's catch.
				throw e;
			}

			// A timeout, a faulted task and a null result are all logged as a timeout.
			if (!result.Item1)
			{
				errorLogger.ServiceInterfaceTimeout(SecondAllowedToAquireServiceInterface);
			}

			return result;
		}

		private void HandleOperationCanceledException(CancellationTokenSource serviceResponsiveToken)
		{
			if (runContext.ServiceShutdownToken.Token.IsCancellationRequested)
			{
				infoLogger.WebAppServiceShuttingDown();
			}
			else
			{
				// This exception would be invoked in one of two situations.
				// One: an individual ping operation failing.
				// Two: the whole service hanging.
				// We only care about logging the second of the two scenarios.
				if (serviceResponsiveToken.Token.IsCancellationRequested) 
				{
					errorLogger.ServiceNotResponsive();
				}
			}
		}

		private void KillTheService()
		{
			infoLogger.StoppingService();

			try
			{
				serviceController.KillService();
			}
			catch (Exception e)
			{
				errorLogger.ErrorWhileKillingService();
				LogExceptionDetails(e);
			}

			errorLogger.KillServiceCommandIssued();
		}

		private void LogExceptionDetails(Exception exception)
		{
			if (exception == null)
			{
				return;
			}

			try
			{
				// Each inner exception is logged first, then the aggregate itself; Handle
				// returning true keeps it from rethrowing.
				if (exception is AggregateException)
				{
					(exception as AggregateException).Handle(innerException =>
					{
						LogExceptionDetails(innerException);

						return true;
					});
				}

				errorLogger.LogException(exception);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Names the current thread unless it already has a name: a thread's name can be set only once.
		/// </summary>
		private static void NameCurrentThread(string name)
		{
			// Pool threads are reused, so a thread may already carry a name from an earlier run.
			if (Thread.CurrentThread.Name == null)
			{
				Thread.CurrentThread.Name = name;
			}
		}

		/// <summary>
		/// Returns whether the ping operation failed or not for the specific system id.
		/// </summary>
		private bool PerformServiceProbe(CancellationTokenSource serviceResponsiveToken, IServiceBeingMonitored serviceBeingMonitored, int systemId)
		{
			bool pingFailed = true;

			try
			{
				using CancellationTokenSource timeoutTaskTokenSource = CancellationTokenSource.CreateLinkedTokenSource(serviceResponsiveToken.Token);

				// The probe runs on a pool thread named with the system id appended, so a hung
				// probe can lose only to the timeout.
				Task<bool> serviceProbeTask = Task.Run(() =>
					{
						NameCurrentThread(GetLastModifiedThreadName + systemId.ToString());

						return serviceBeingMonitored.CanServiceReachSystem(systemId);
					},
					serviceResponsiveToken.Token);
				// Linked to the round's token, so cancelling the round also ends this delay.
				Task timeOutTask = Task.Delay(TimeSpan.FromSeconds(SystemPingTimeoutInSeconds), timeoutTaskTokenSource.Token);
				List<Task> tasks = new List<Task>();
				tasks.Add(serviceProbeTask);
				tasks.Add(timeOutTask);
				Task<Task> firstCompletedTask = Task.WhenAny(tasks);

				firstCompletedTask.Wait(serviceResponsiveToken.Token);

				pingFailed = ProcessServiceProbeResult(systemId, serviceProbeTask, firstCompletedTask, timeoutTaskTokenSource);

			}
			catch (Exception e)
			{
				// Looked up only for the log message before the exception is rethrown;
				// cancellations of the round also pass through here.
				string protocol = dataAccess.GetSystemNetworkProtocolFor(systemId);

				errorLogger.ErrorInteractingWithService(systemId, protocol);

				throw e;
			}

			return pingFailed;
		}

		/// <summary>
		/// Returns whether the result of the service probe represents a failure or not.
		/// </summary>
		private bool ProcessServiceProbeResult(int systemId, Task<bool> serviceProbTask,
			Task<Task> firstCompletedTask, CancellationTokenSource timeoutTaskTokenSource)
		{
			bool pingFailed = true;

			// If the 5 s delay finished first, the probe counts as timed out.
			if (firstCompletedTask.Result == serviceProbTask)
			{
				timeoutTaskTokenSource.Cancel();

				// A faulted or cancelled probe counts as a failure.
				if (serviceProbTask.Status == TaskStatus.RanToCompletion)
				{
					// A false result leaves pingFailed true as well, so outdated data also cancels
					// the round.
					if (serviceProbTask.Result)
					{
						pingFailed = false;

						infoLogger.SystemPingSuccessful(systemId);
					}
					else
					{
						// This means the host responsible for the system doesn't have it
						// in its data map. It is possible that this host doesn't need
						// to care about this system. Still, we log it.
						string protocol = dataAccess.GetSystemNetworkProtocolFor(systemId);

						errorLogger.ServiceHasOutdatedDataFor(systemId, protocol);
					}
				}
				else
				{
					errorLogger.PingFailedForSystem(systemId);
				}
			}
			else
			{
				errorLogger.PingTimedoutForSystem(systemId, SystemPingTimeoutInSeconds);
			}

			return pingFailed;
		}
		private void StartService()
		{
			infoLogger.ServiceHasStoppedStatus();
			infoLogger.StartingService();

			try
			{
				// A start failure is only logged, and EnsureServiceRunning still goes on to wait
				// for running status.
				serviceController.StartService();
			}
			catch (Exception e)
			{
				errorLogger.ErrorWhileStartingService();
				LogExceptionDetails(e);
			}
		}
	}
}
