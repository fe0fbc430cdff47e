// Stand-in for the maker's RCWebViewDBLibrary file-sync library: a system's descriptor, points report and file-sync
// folders, written from the descriptors its controllers hold (the Descriptors table of JsonTableFile.Controllers).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.Systems;
using Reliable.BusinessDomains.Users;

namespace RCWebViewDBLibrary.Models.FileSync
{
    /// <summary>The descriptor a controller holds for one object (by mnemonic) of one of a system's devices.</summary>
    public class ObjectDescriptor
    {
        public int SystemId { get; set; }
        public int Device { get; set; }
        public string Mnemonic { get; set; }
        public string Descriptor { get; set; }

        /// <summary>The system's descriptors, by device.</summary>
        public static List<IGrouping<int, ObjectDescriptor>> ByDevice(int systemId)
        {
            return JsonTableFile.Controllers.Rows<ObjectDescriptor>("Descriptors").Where(row => row.SystemId == systemId).GroupBy(row => row.Device).ToList();
        }
    }

    /// <summary>Brings the file-sync folder of every system up to date in the background when the service starts.</summary>
    public class FileSyncManager
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Task task;

        public FileSyncManager(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory)
        {
            task = Task.Run(() =>
            {
                foreach (var system in JsonTableFile.Database.Rows<Systems>().TakeWhile(system => !cancellation.IsCancellationRequested))
                {
                    try
                    {
                        new FileSyncSystem(systemJobConfigurationFactory.GetJobConfiguration(system.Id)).UpdateFileSync(false);
                    }
                    catch (Exception ex)
                    {
                        GeneralDBAccessor.InsertException(ex);
                    }
                }
            });
        }

        /// <summary>Stops after the system being synced.</summary>
        public void Shutdown()
        {
            cancellation.Cancel();
            task.Wait();
        }
    }

    /// <summary>A system's points report files and file-sync folder.</summary>
    public class FileSyncSystem
    {
        private readonly SystemJobConfiguration configuration;

        public FileSyncSystem(SystemJobConfiguration systemJobConfiguration)
        {
            configuration = systemJobConfiguration;
        }

        /// <summary>Mirrors the system's images, descriptors and points reports folders into the Images, Descriptors and
        /// PointsReports folders of its file-sync folder (nothing when it has none). With runAsync in the background,
        /// failures then going to the exception log.</summary>
        public void UpdateFileSync(bool runAsync)
        {
            if (runAsync)
            {
                Task.Run(() =>
                {
                    try
                    {
                        UpdateFileSync(false);
                    }
                    catch (Exception ex)
                    {
                        GeneralDBAccessor.InsertException(ex);
                    }
                });
            }
            else if (configuration.FileSyncPath != null)
            {
                Mirror(configuration.ImagesPath, "Images");
                Mirror(configuration.DescriptorsPath, "Descriptors");
                Mirror(configuration.PointsReportsPath, "PointsReports");
            }
        }

        /// <summary>Rewrites the system's points report files: per device a CSV file of its objects' mnemonics and descriptors.</summary>
        public void UpdatePointsReportFiles()
        {
            var folder = configuration.PointsReportsPath;
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(folder, "*.csv"))
            {
                File.Delete(file);
            }
            foreach (var device in ObjectDescriptor.ByDevice(configuration.SystemId))
            {
                var lines = device.Select(row => row.Mnemonic + ",\"" + row.Descriptor.Replace("\"", "\"\"") + "\"");
                File.WriteAllLines(Path.Combine(folder, device.Key + ".csv"), new[] { "Mnemonic,Descriptor" }.Concat(lines));
            }
        }

        /// <summary>Copies the files of source that differ from their copies under the file-sync folder and deletes copies of files gone.</summary>
        private void Mirror(string source, string name)
        {
            var target = Path.Combine(configuration.FileSyncPath, name);
            var files = RelativeFiles(source);
            foreach (var gone in RelativeFiles(target).Except(files))
            {
                File.Delete(Path.Combine(target, gone));
            }
            foreach (var file in files)
            {
                var from = Path.Combine(source, file);
                var to = Path.Combine(target, file);
                if (File.GetLastWriteTimeUtc(to) != File.GetLastWriteTimeUtc(from))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(from, to, true);
                }
            }
        }

        private static List<string> RelativeFiles(string folder)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(file => file.Substring(folder.Length).TrimStart(Path.DirectorySeparatorChar)).ToList()
                : new List<string>();
        }
    }

    /// <summary>A system's descriptor files: per device a JSON object of its objects' descriptors by mnemonic.</summary>
    public class DescriptorsData
    {
        /// <summary>Writes the descriptor files that differ from what the controllers hold and deletes those of devices gone.</summary>
        public void UpdateDescriptors(SystemJobConfiguration systemJobConfiguration, CancellationToken cancellationToken)
        {
            var folder = systemJobConfiguration.DescriptorsPath;
            Directory.CreateDirectory(folder);
            var devices = ObjectDescriptor.ByDevice(systemJobConfiguration.SystemId);
            foreach (var gone in Directory.GetFiles(folder, "*.json").Where(file => devices.All(device => device.Key + ".json" != Path.GetFileName(file))))
            {
                File.Delete(gone);
                File.Delete(gone + ".gz");
            }
            foreach (var device in devices)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var file = Path.Combine(folder, device.Key + ".json");
                var text = new JObject(device.Select(row => new JProperty(row.Mnemonic, row.Descriptor))).ToString();
                if (!File.Exists(file) || File.ReadAllText(file) != text)
                {
                    File.WriteAllText(file, text);
                }
            }
        }
    }

    /// <summary>Keeps a gzip copy (name.json.gz) beside each of a system's descriptor files.</summary>
    public class GZipCompression
    {
        private readonly SystemJobConfiguration configuration;

        public GZipCompression(SystemJobConfiguration systemJobConfiguration)
        {
            configuration = systemJobConfiguration;
        }

        public void CompressDescriptorFiles()
        {
            foreach (var file in Directory.GetFiles(configuration.DescriptorsPath, "*.json"))
            {
                using (var source = File.OpenRead(file))
                using (var gzip = new GZipStream(File.Create(file + ".gz"), CompressionMode.Compress))
                {
                    source.CopyTo(gzip);
                }
            }
        }
    }
}
