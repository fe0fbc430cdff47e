using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelriTia.Components;
using MelriTia.ServiceCordinators;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using Xunit;

namespace MelriTia.Tests
{
    public class ServiceMonitorTests
    {
        [Fact]
        public void TheMonitorStartsTheStoppedServiceFindsItResponsiveAndEndsWithTheServiceStop()
        {
            using (var files = new TestFiles(Database(true, true, true), Controllers(0, 0)))
            {
                var entries = Monitor(files, logged => logged.Any(entry => entry.Contains("responsive on all systems")), out bool serviceRunning);

                var expected = new[] { "Service has stopped status", "Starting service", "Service has running status",
                    "Ping operation for system id 1 concluded with success", "Ping operation for system id 2 concluded with success",
                    "Service is responsive on all systems. Next check will be after 10 seconds", "Web App Service is shutting down", "Turning off" };
                Assert.True(serviceRunning);
                Assert.Equal(expected, entries.Select(entry => entry.Substring(entry.LastIndexOf(" : ") + 3)).Where(expected.Contains));
                Assert.All(entries, entry => Assert.StartsWith("Information", entry));
            }
        }

        [Theory]
        [InlineData(false, false, "Error: RC-WebView Service Monitor : Service has outdated data in its map for system id 2. System protocol is DUAL.")]
        [InlineData(true, false, "Error: RC-WebView Service Monitor : Ping operation for system id 2 failed to complete. Service is therefore deemed as unresponsive")]
        [InlineData(false, true, "Error: RC-WebView Service Monitor : Ping operation for system id 1 didn't complete within 5 seconds")]
        public void AStaleFailedOrSlowProbeKillsTheServiceWhichIsStartedAgain(bool unknownSystem, bool busyControllers, string logged)
        {
            using (var files = new TestFiles(Database(true, true, true), Controllers(0, unknownSystem ? (int?)null : -3600)))
            {
                var release = new ManualResetEventSlim();
                var controllersBusy = busyControllers ? Hold(release) : Task.CompletedTask;

                var entries = Monitor(files, all => all.Count(entry => entry.EndsWith("Starting service")) == 2, out _);
                release.Set();
                controllersBusy.Wait();

                int kill = entries.FindIndex(entry => entry == "Error: RC-WebView Service Monitor : A command to kill the service process was just issued");
                Assert.True(entries.IndexOf(logged) >= 0 && entries.IndexOf(logged) < kill);
                Assert.True(entries.IndexOf("Information: RC-WebView Service Monitor : Service has stopped status", kill) > kill);
            }
        }

        [Fact]
        public void AServiceKilledFromOutsideFailsTheNextProbeAndIsStartedAgain()
        {
            using (var files = new TestFiles(Database(true, true, true), Controllers(0, 0)))
            {
                bool killed = false;
                var entries = Monitor(files, all =>
                {
                    if (!killed && all.Any(entry => entry.Contains("responsive on all systems")))
                    {
                        new ServiceControlUtility(DaldaTo.Webview.ServiceName).KillService();
                        killed = true;
                    }
                    return all.Count(entry => entry.EndsWith("Starting service")) == 2;
                }, out bool serviceRunning);

                int responsive = entries.FindIndex(entry => entry.Contains("responsive on all systems"));
                int failed = entries.FindIndex(entry => entry.Contains("Ping operation for system id 1 failed to complete"));
                Assert.True(responsive >= 0 && responsive < failed);
                Assert.True(entries.FindLastIndex(entry => entry.EndsWith("Starting service")) > failed);
                Assert.True(serviceRunning);
            }
        }

        [Theory]
        [InlineData(true, false, "Error")]
        [InlineData(false, true, "Information")]
        public void TheLogConfigChoosesWhichEntriesGoToTheEventLog(bool productionError, bool debug, string onlyType)
        {
            using (var files = new TestFiles(Database(true, productionError, debug), Controllers(0, -3600)))
            {
                var entries = Monitor(files, all => all.Any(entry => entry.Contains("kill") || entry.Contains("Stopping")), out _);

                Assert.NotEmpty(entries);
                Assert.All(entries, entry => Assert.StartsWith(onlyType, entry));
            }
        }

        [Fact]
        public void MonitoringDisabledInTheDatabaseStopsTheMonitorBeforeItStartsTheService()
        {
            using (var files = new TestFiles(Database(false, true, true), Controllers(0, 0)))
            {
                var entries = Monitor(files, all => false, out bool serviceRunning);

                Assert.False(serviceRunning);
                Assert.Equal(new[] { "Starting", "Reloading data", "Disabled" }, entries.Select(entry => entry.Substring(entry.LastIndexOf(" : ") + 3)));
            }
        }

        private static string Database(bool enabled, bool productionError, bool debug)
        {
            return new JObject
            {
                ["WebAppServiceConfig"] = new JArray(new JObject { ["ServiceMonitorEnabled"] = enabled, ["ProductionErrorLogging"] = productionError, ["DebugLogging"] = debug }),
                ["Systems"] = new JArray(new JObject { ["Id"] = 1, ["Protocol"] = "bacnet" }, new JObject { ["Id"] = 2, ["Protocol"] = "dual" })
            }.ToString();
        }

        /// <summary>The controllers file with systems 1 and 2 last reached so many seconds from now (system 2 missing when null).</summary>
        private static string Controllers(int system1, int? system2)
        {
            var systems = new JArray(new JObject { ["Id"] = 1, ["LastReached"] = DateTime.Now.AddSeconds(system1) });
            if (system2 != null)
            {
                systems.Add(new JObject { ["Id"] = 2, ["LastReached"] = DateTime.Now.AddSeconds(system2.Value) });
            }
            return new JObject { ["Systems"] = systems }.ToString();
        }

        /// <summary>
        /// Keeps the controllers file busy until released (or for a minute at most), so the service's answers wait as long.
        /// Returns once the file is held.
        /// </summary>
        private static Task Hold(ManualResetEventSlim release)
        {
            var held = new ManualResetEventSlim();
            var holding = Task.Run(() => JsonTableFile.Controllers.Change<JObject>(rows =>
            {
                held.Set();
                release.Wait(TimeSpan.FromMinutes(1));
            }, "Systems"));
            held.Wait();
            return holding;
        }

        /// <summary>
        /// Runs the monitor as OnStart launches it, on an event log in the test's folder, until the entries satisfy done or
        /// the monitor ends (at most 30 seconds); then shuts it down, kills the service it started and returns the entries.
        /// The controlled service gets a name of its own: its processes are found and killed by name machine-wide, where
        /// other test runs start and kill theirs.
        /// </summary>
        private static List<string> Monitor(TestFiles files, Func<List<string>, bool> done, out bool serviceRunning)
        {
            // The monitor blocks pool threads while each probe waits for another; a cold pool adds threads slowly under load.
            ThreadPool.SetMinThreads(16, 16);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + files.Folder);
            EventLog.CreateEventSource("MelriTia", "Application");
            var eventLog = new EventLog("Application", ".", "MelriTia");
            var shutdown = new CancellationTokenSource();
            var input = new WebViewServiceMonitorInput(eventLog, shutdown);
            string serviceName = "RCWEBVIEWSERVICE" + Guid.NewGuid().ToString("N");
            typeof(WebViewServiceMonitorInput).GetProperty("ServiceController").SetValue(input, new ServiceControlUtility(serviceName));
            DaldaTo.Webview.ServiceName = serviceName;
            var monitor = new ServiceMonitor.ServiceMonitor(input);
            var service = new ServiceControlUtility(serviceName);
            try
            {
                monitor.StartMonitoring();
                var stopwatch = Stopwatch.StartNew();
                while (monitor.IsServiceMonitorRunning && !Done(eventLog, done) && stopwatch.Elapsed.TotalSeconds < 30)
                {
                    Thread.Sleep(100);
                }
                serviceRunning = service.IsServiceRunning();
                shutdown.Cancel();
                while (monitor.IsServiceMonitorRunning)
                {
                    Thread.Sleep(100);
                }
                return Entries(eventLog);
            }
            finally
            {
                service.KillService();
                File.Delete(Path.Combine(Path.GetTempPath(), serviceName));
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
        }

        /// <summary>Whether the entries satisfy done; an entry still being written reads as an empty file, so it counts as not yet.</summary>
        private static bool Done(EventLog eventLog, Func<List<string>, bool> done)
        {
            try
            {
                return done(Entries(eventLog));
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        private static List<string> Entries(EventLog eventLog)
        {
            return eventLog.Entries.Cast<EventLogEntry>().Select(entry => entry.EntryType + ": " + entry.Message).ToList();
        }
    }
}
