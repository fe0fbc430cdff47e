/*
 * Debounces descriptor change notifications for one system. Each DescriptorsChanged call restarts
 * a five-minute timer, so a burst of changes leads to one rebuild five minutes after the last
 * change. When the timer fires it stops itself, regenerates descriptor data, records a descriptor
 * job and compresses the descriptor files, logging any failure to the database. Points-report
 * changes skip the timer and run at once on a background task.
 */
using System;
using System.Threading;
using System.Timers;
using System.Threading.Tasks;
using Reliable.BusinessDomains.Systems;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models;
using RCWebViewDBLibrary.Models.FileSync;

namespace MelriTia.DescriptorManager
{
    public class SystemDescriptorManager
    {
        private const int ActivityWait = (5 * 60 * 1000); // 5 minutes in milliseconds

        readonly SystemJobConfiguration systemJobConfiguration;
        /// <summary>
        /// The timer is created stopped. AutoReset keeps its default, but OnTimer stops the timer
        /// on its first tick, so each Start yields at most one run.
        /// </summary>
        System.Timers.Timer checkDescriptorFiles;

        public SystemDescriptorManager( SystemJobConfiguration systemJobConfiguration )
        {
            this.systemJobConfiguration = systemJobConfiguration;
            checkDescriptorFiles = new System.Timers.Timer();
            checkDescriptorFiles.Interval = ActivityWait;
            checkDescriptorFiles.Elapsed += OnTimer;
        }

        public void DescriptorsChanged()
        {
            // Stopping first makes Start begin a fresh five-minute countdown from this call.
            if (checkDescriptorFiles.Enabled)
            {
                checkDescriptorFiles.Stop();
            }
            checkDescriptorFiles.Start();
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            if (checkDescriptorFiles.Enabled)
            {
                checkDescriptorFiles.Stop();
                try
                {
                    // A default token is never cancelled, so the descriptor update is not cut
                    // short by cancellation.
                    CancellationToken cancellationToken = new CancellationToken();
                    var descriptorsData = new DescriptorsData();
                    descriptorsData.UpdateDescriptors(systemJobConfiguration, cancellationToken);
                    JobDataAccessor.InsertDescriptorJobDataRecord(systemJobConfiguration);

                    var gZipCompression = new GZipCompression(systemJobConfiguration);
                    gZipCompression.CompressDescriptorFiles();
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }
            }
        }

        public void PointsReportChanged()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    UpdatePointsReportFiles();
                }
                catch (Exception ex)
                {
                    GeneralDBAccessor.InsertException(ex);
                }
            });
        }

        private void UpdatePointsReportFiles()
        {
            var fileSyncSystem = new FileSyncSystem(systemJobConfiguration);
            fileSyncSystem.UpdatePointsReportFiles();

        }
    }
}
