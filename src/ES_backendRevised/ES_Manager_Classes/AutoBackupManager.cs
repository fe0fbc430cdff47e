using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Reliable.WebView.Core.Legacy.PanelFile;
using Reliable.WebView.Core.Legacy.SystemTree;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using Reliable.BusinessDomains.Systems;
using Reliable.CrossCuttingServices;
using Timer = System.Timers.Timer;

namespace MelriTia.PanelFileInterface
{
    /// <summary>
    /// Polls once a minute for enabled auto backups, starts each one whose schedule is due, then
    /// records when it last ran.
    /// </summary>
    public class AutoBackupManager
    {
        /// <summary>Status reported while a panel file process is still running.</summary>
        private const int ProcessRunning = 510;

        private readonly Timer backupTimer;

        private readonly PanelFileUtilites panelFileUtilites;

        private readonly ISystemJobConfigurationFactory systemJobConfigurationFactory;

        private bool closed;

        //Panel files that are being rejected.
        private readonly List<PanelFileCompatibilityTypes> _rejectedPanelFileTypes = new List<PanelFileCompatibilityTypes>()
        {
            0//Unmapped
            ,PanelFileCompatibilityTypes.Conet//Conet
            ,PanelFileCompatibilityTypes.FCSpinUp//MNCOMPATIBLE
        };

        public AutoBackupManager(PanelFileUtilites panelFileUtilities, ISystemJobConfigurationFactory systemJobConfigurationFactory)
        {
            panelFileUtilites = panelFileUtilities;
            // The interval is 60000 ms, one minute. ShouldRunBasedOnTimePortion matches on the
            // exact hour and minute, so a tick of about one minute normally lands inside each
            // scheduled minute.
            backupTimer = new Timer { Interval = 60000 };
            backupTimer.Elapsed += OnTimer;
            backupTimer.Start();
            this.systemJobConfigurationFactory = systemJobConfigurationFactory;
        }

        public void Close()
        {
            closed = true;
            backupTimer.Stop();
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            // System.Timers.Timer raises Elapsed on pool threads, so callbacks can overlap.
            // Disabling the timer here stops new ticks during a long pass. The Enabled check drops
            // a tick that was already queued before the timer was disabled.
            if (backupTimer.Enabled)
            {
                backupTimer.Enabled = false;
                try
                {
                    // One timestamp is taken for the whole pass, so every backup is judged against
                    // the same time.
                    var currentTime = DateTime.Now;

                    var backupsToRun = GeneralDBAccessor.GetEnabledAutoBackups();

                    foreach (var enableAutoBackup in backupsToRun)
                    {
                        // Each backup has its own try, so one failure is logged and the rest still
                        // run. A failed backup skips UpdateLastRan.
                        try
                        {
                            if (TimeHasElasped(enableAutoBackup, currentTime))
                            {
                                InitializeBackup(enableAutoBackup);

                                //Update the last time we ran.
                                GeneralDBAccessor.UpdateLastRan(enableAutoBackup);
                            }
                        }
                        catch (Exception ex)
                        {
                            GeneralDBAccessor.InsertException(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }

                // The timer is re-enabled only if Close was not called during the pass; otherwise
                // Close's Stop would be undone.
                backupTimer.Enabled = !closed;
            }
        }

        /// <summary>
        /// Polls and waits until the backup completes.
        /// </summary>
        private void CheckBackupStatus(string processId, int systemId)
        {
            //Since we are in a thread.
            var user = GeneralDBAccessor.GetAdminUser();
            var jobConfig = systemJobConfigurationFactory.GetJobConfiguration(systemId);
            var retVal = panelFileUtilites.GetPanelFileStatus(jobConfig, processId, "backup", user.Id, false, null, true, true);

            // Polls every half second. It returns on the first status other than ProcessRunning,
            // whatever that status means.
            while (((Reliable.WebView.Core.Legacy.MultipleResult)retVal).Status == ProcessRunning)
            {
                Thread.Sleep(500);
                retVal = panelFileUtilites.GetPanelFileStatus(jobConfig, processId, "backup", user.Id, false, null, true, true);
            }
        }

        /// <summary>
        /// Calculates if it's ok to run based on query time and the difference between last time ran
        /// </summary>
        /// <param name="currentTime"></param>
        /// <param name="enableAutoBackup"></param>
        /// <returns></returns>
        private bool ShouldRunBasedOnTimePortion(DateTime currentTime, AutoNetworkBackupPreference enableAutoBackup)
        {
            //Case 1: We are running before the query time
            if (currentTime.Hour < enableAutoBackup.Time.Hours ||
                (currentTime.Hour == enableAutoBackup.Time.Hours &&
                 currentTime.Minute < enableAutoBackup.Time.Minutes))
            {
                return false;
            }

            //Case 2: We are == the query time.
            if (currentTime.Hour == enableAutoBackup.Time.Hours &&
                currentTime.Minute == enableAutoBackup.Time.Minutes)
            {
                return true;
            }

            //Case 3: We are after the query time so let's see if we ran already to see if we should run
            var lastDateTimeRan = enableAutoBackup.LastRan ?? DateTime.Now;
            var currentTimeSpanRan = currentTime - lastDateTimeRan;

            // The backup runs only when more than a full day has passed. For example, with LastRan
            // on Monday at 02:00 and the current time Tuesday at 02:01, the span is about 1.0007
            // days, so it runs.
            return currentTimeSpanRan.TotalDays > 1;
        }

        private void InitializeBackup(AutoNetworkBackupPreference enableAutoBackup)
        {
            var systemId = enableAutoBackup.SystemId;

            var panelFileList = GeneralDBAccessor.GetDevicesForSystem(systemId, false, -1);

            var system = GeneralDBAccessor.GetSystem(systemId);

            // 'pic' is the LIVE AREA of the images folder.  WE need to select the OFFLINE AREA.
            var backupRoot = system.ImagesPath.Replace("\\pic", "\\pan");

            var panFiles = new List<Reliable.WebView.Core.Legacy.PanelFile.PanelFileResult.PanelFileStorage>();
            foreach (var panelFile in panelFileList)
            {
                // Devices without a BACnet device number throw here. The outer catch in OnTimer
                // then skips this whole backup.
                var deviceNum = panelFile.BACnetDeviceNumber.Value;

                var compatibilityType = SystemTree.GetPanelFileCompatibilityType(systemId, deviceNum);

                //Ignore bad panel file types
                if (_rejectedPanelFileTypes.Contains(compatibilityType))
                    continue;
                panFiles.Add(new Reliable.WebView.Core.Legacy.PanelFile.PanelFileResult.PanelFileStorage
                {
                    Device = deviceNum,
                    Filename = Path.Combine(backupRoot, $"{enableAutoBackup.FilenamePrefix}{deviceNum}.pan")
                });
            }

            var processId = Guid.NewGuid().ToString();

            panelFileUtilites.PerformOperation(enableAutoBackup.SystemId, panFiles, processId, true, true, string.Empty, "");

            //Kick off a separate thread that will wait until the backup completes
            Task.Factory.StartNew(() => CheckBackupStatus(processId, enableAutoBackup.SystemId));
        }

        /// <summary>
        /// Verifies that the schedule should run.
        /// </summary>
        private bool TimeHasElasped(AutoNetworkBackupPreference enableAutoBackup, DateTime currentTime)
        {
            var backupTime = false;

            // Type values other than Monthly, Weekly or Daily never run.
            switch (enableAutoBackup.Type)
            {
                case (int)AutoBackupQueryType.Monthly:
                {
                    // A DayOfMonth the current month lacks, such as 31 in April, does not match
                    // that month.
                    if (currentTime.Day == enableAutoBackup.DayOfMonth)
                        backupTime = true;
                    break;
                }
                case (int)AutoBackupQueryType.Weekly:
                {
                    // DayOfWeek numbers Sunday as 0 through Saturday as 6, so the stored day must
                    // use that numbering.
                    if ((int)currentTime.DayOfWeek == enableAutoBackup.DayOfWeek)
                        backupTime = true;
                    break;
                }
                case (int)AutoBackupQueryType.Daily:
                {
                    backupTime = true;
                    break;
                }
            }

            //Make sure Time Restriction is Okay too
            return backupTime && ShouldRunBasedOnTimePortion(currentTime, enableAutoBackup);
        }
    }
}
