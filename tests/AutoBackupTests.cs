using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelriTia.PanelFileInterface;
using Newtonsoft.Json;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.WebApp.BootStrapper.SystemConfiguration;
using Reliable.WebView.Core.Legacy.PanelFile;
using Xunit;

namespace MelriTia.Tests
{
    public class AutoBackupTests
    {
        [Fact]
        public void ADueBackupWritesTheAcceptedDevicesPanelFilesOnceAndRecordsLastRan()
        {
            var devices = new[] { "BACnet", "BACnet", "Conet", "FCSpinUp", "Unmapped" };
            var database = JsonConvert.SerializeObject(new
            {
                User = new[] { new { Id = 3, IsAdmin = true } },
                Device = devices.Select((type, index) => new { SystemId = 1, BACnetDeviceNumber = 1001 + index, PanelType = type }),
                AutoNetworkBackupPreference = new[]
                {
                    new { Id = 1, SystemId = 1, Enabled = true, Type = 0, Time = "00:00:00", LastRan = DateTime.Now.AddDays(-2), FilenamePrefix = "Nightly_" }
                }
            });
            var controllers = JsonConvert.SerializeObject(new { PanelFiles = devices.Select((type, index) => new { SystemId = 1, Device = 1001 + index, Contents = "panel " + (1001 + index) }) });
            using (var files = new TestFiles(database, controllers))
            {
                JsonTableFile.Database.Insert(new { Id = 1, ImagesPath = Path.Combine(files.Folder, "Images\\pic") }, "Systems");
                var manager = new AutoBackupManager(new PanelFileUtilites(), new SystemJobConfigurationFactory(new DatabaseAccessProvider()));
                manager.OnTimer(null, null);

                var backupFolder = Path.Combine(files.Folder, "Images\\pan");
                var lastFile = Path.Combine(backupFolder, "Nightly_1002.pan");
                for (var wait = 0; wait < 300 && !(File.Exists(lastFile) && File.ReadAllText(lastFile) == "panel 1002"); wait++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(new[] { "Nightly_1001.pan", "Nightly_1002.pan" }, Directory.GetFiles(backupFolder).Select(Path.GetFileName).OrderBy(name => name));
                Assert.Equal("panel 1001", File.ReadAllText(Path.Combine(backupFolder, "Nightly_1001.pan")));
                var lastRan = (DateTime)files.Database["AutoNetworkBackupPreference"][0]["LastRan"];
                Assert.True(DateTime.Now - lastRan < TimeSpan.FromMinutes(1));

                manager.OnTimer(null, null);
                manager.Close();
                Assert.Equal(lastRan, (DateTime)files.Database["AutoNetworkBackupPreference"][0]["LastRan"]);
            }
        }

        [Fact]
        public void ABackupThatFailsIsLoggedWhileTheOthersRunAndTheTimerGoesOn()
        {
            var database = JsonConvert.SerializeObject(new
            {
                User = new[] { new { Id = 3, IsAdmin = true } },
                Systems = new[] { new { Id = 1, ImagesPath = "Images\\pic" } },
                AutoNetworkBackupPreference = new[] { 9, 1 }.Select(systemId => new { Id = systemId, SystemId = systemId, Enabled = true, Type = 0, Time = "00:00:00", LastRan = DateTime.Now.AddDays(-2) })
            });
            using (var files = new TestFiles(database))
            {
                var manager = new AutoBackupManager(new PanelFileUtilites(), new SystemJobConfigurationFactory(new DatabaseAccessProvider()));
                manager.OnTimer(null, null);
                manager.OnTimer(null, null);
                manager.Close();

                Assert.Equal(2, files.Database["ExceptionLog"].Count());
                Assert.True(DateTime.Now - (DateTime)files.Database["AutoNetworkBackupPreference"][1]["LastRan"] < TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>At Thursday 10 December 2026, 10:30: is a backup of the type (0 daily, 1 weekly, 2 monthly) due?</summary>
        [Theory]
        [InlineData(0, 0, 0, "10:30", null, true)]
        [InlineData(0, 0, 0, "10:31", null, false)]
        [InlineData(0, 0, 0, "11:00", null, false)]
        [InlineData(0, 0, 0, "10:00", 25, true)]
        [InlineData(0, 0, 0, "10:00", 12, false)]
        [InlineData(0, 0, 0, "10:00", null, false)]
        [InlineData(1, 4, 0, "10:30", null, true)]
        [InlineData(1, 3, 0, "10:30", null, false)]
        [InlineData(2, 0, 10, "10:30", null, true)]
        [InlineData(2, 0, 11, "10:30", null, false)]
        [InlineData(5, 4, 10, "10:30", null, false)]
        public void ABackupIsDueOnItsDayAtItsTimeOrOnceADayLater(int type, int dayOfWeek, int dayOfMonth, string time, int? hoursSinceLastRan, bool due)
        {
            var now = new DateTime(2026, 12, 10, 10, 30, 20);
            var preference = new AutoNetworkBackupPreference
            {
                Type = type,
                DayOfWeek = dayOfWeek,
                DayOfMonth = dayOfMonth,
                Time = TimeSpan.Parse(time),
                LastRan = now.AddHours(-hoursSinceLastRan ?? 0)
            };
            if (hoursSinceLastRan == null)
            {
                preference.LastRan = null;
            }
            var manager = new AutoBackupManager(new PanelFileUtilites(), null);
            manager.Close();

            var timeHasElapsed = typeof(AutoBackupManager).GetMethod("TimeHasElasped", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(due, timeHasElapsed.Invoke(manager, new object[] { preference, now }));
        }
    }
}
