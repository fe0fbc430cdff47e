using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.WebApp.BootStrapper.SystemConfiguration;
using Xunit;

namespace MelriTia.Tests
{
    using DescriptorService = global::MelriTia.DescriptorManager.DescriptorManager;
    using SystemDescriptorManager = global::MelriTia.DescriptorManager.SystemDescriptorManager;

    /// <summary>The DescriptorManager service and the file sync. The service keeps its managers for good, so each test uses systems of its own.</summary>
    public class DescriptorTests
    {
        [Fact]
        public void DescriptorsChangedWritesOneSystemsCompressedDescriptorFilesAndAJobRecordWhenItsTimerFires()
        {
            using (var files = Files(11, 12))
            {
                var service = new DescriptorService();
                service.DescriptorsChanged(11);
                Assert.False(Directory.Exists(Folder(files, 11, "desc")));

                Managers[11].OnTimer(null, null);

                var descriptors = Path.Combine(Folder(files, 11, "desc"), "1101.json");
                Assert.Equal("Room \"1\"", (string)JObject.Parse(File.ReadAllText(descriptors))["AV1"]);
                using (var gzip = new GZipStream(File.OpenRead(descriptors + ".gz"), CompressionMode.Decompress))
                {
                    Assert.Equal(File.ReadAllText(descriptors), new StreamReader(gzip).ReadToEnd());
                }
                Assert.Equal(11, (int)files.Database["JobData"].Single()["SystemId"]);
                Assert.False(Directory.Exists(Folder(files, 12, "desc")));
            }
        }

        [Fact]
        public void DescriptorsChangedWaitsForTheLastChangeAndUpdatesOnce()
        {
            using (var files = Files(13))
            {
                var manager = new SystemDescriptorManager(new SystemJobConfigurationFactory(new DatabaseAccessProvider()).GetJobConfiguration(13));
                manager.OnTimer(null, null);
                Assert.Null(files.Database["JobData"]);

                manager.DescriptorsChanged();
                manager.DescriptorsChanged();
                manager.OnTimer(null, null);
                manager.OnTimer(null, null);
                Assert.Single(files.Database["JobData"]);
            }
        }

        [Fact]
        public void PointsReportChangedRewritesTheSystemsPointsReportFiles()
        {
            using (var files = Files(21))
            {
                var report = Path.Combine(Folder(files, 21, "reports"), "2101.csv");
                var expected = new[] { "Mnemonic,Descriptor", "AV1,\"Room \"\"1\"\"\"" };
                new DescriptorService().PointsReportChanged(21);
                for (var wait = 0; wait < 300 && !(File.Exists(report) && File.ReadAllLines(report).SequenceEqual(expected)); wait++)
                {
                    Thread.Sleep(100);
                }

                Assert.Equal(expected, File.ReadAllLines(report));
            }
        }

        [Fact]
        public void ADescriptorUpdateThatFailsIsLogged()
        {
            using (var files = Files(14))
            {
                var manager = new SystemDescriptorManager(new SystemJobConfigurationFactory(new DatabaseAccessProvider()).GetJobConfiguration(14));
                File.WriteAllText(Path.Combine(files.Folder, "Controllers.json"), "{");
                manager.DescriptorsChanged();
                manager.OnTimer(null, null);

                Assert.Single(files.Database["ExceptionLog"]);
                Assert.Null(files.Database["JobData"]);
            }
        }

        [Fact]
        public void APointsReportUpdateThatFailsIsLogged()
        {
            using (var files = Files(23))
            {
                File.WriteAllText(Path.Combine(files.Folder, "Controllers.json"), "{");
                new DescriptorService().PointsReportChanged(23);
                for (var wait = 0; wait < 100 && !JsonTableFile.Database.Rows<JObject>("ExceptionLog").Any(); wait++)
                {
                    Thread.Sleep(100);
                }

                Assert.Single(files.Database["ExceptionLog"]);
            }
        }

        [Fact]
        public void EachSystemHasOneManagerAndAnUnknownSystemIsLogged()
        {
            using (var files = Files(22))
            {
                var service = new DescriptorService();
                service.DescriptorsChanged(22);
                var manager = Managers[22];
                service.DescriptorsChanged(22);
                Assert.Same(manager, Managers[22]);
                manager.OnTimer(null, null);

                service.DescriptorsChanged(99);
                Assert.False(Managers.ContainsKey(99));
                Assert.Equal("There is no system 99.", (string)files.Database["ExceptionLog"].Single()["Message"]);
            }
        }

        [Fact]
        public void UpdateFileSyncFolderMirrorsTheSystemsFolders()
        {
            using (var files = Files(31))
            {
                Directory.CreateDirectory(Folder(files, 31, "pic"));
                File.WriteAllText(Path.Combine(Folder(files, 31, "pic"), "floor.png"), "image");
                Directory.CreateDirectory(Folder(files, 31, "sync/Images"));
                File.WriteAllText(Path.Combine(Folder(files, 31, "sync/Images"), "gone.png"), "old");

                new DescriptorService().UpdateFileSyncFolder(31, false);

                Assert.Equal(new[] { "floor.png" }, Directory.GetFiles(Folder(files, 31, "sync/Images")).Select(Path.GetFileName));
                Assert.Equal("image", File.ReadAllText(Path.Combine(Folder(files, 31, "sync/Images"), "floor.png")));
            }
        }

        [Fact]
        public void TheServiceSyncsEverySystemWhenItStarts()
        {
            using (var files = Files(41))
            {
                Directory.CreateDirectory(Folder(files, 41, "reports"));
                File.WriteAllText(Path.Combine(Folder(files, 41, "reports"), "4101.csv"), "report");
                var container = (IContainer)typeof(Program).GetMethod("BuildContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                var service = container.Resolve<MelriTia>();
                var copy = Path.Combine(Folder(files, 41, "sync/PointsReports"), "4101.csv");
                typeof(MelriTia).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
                for (var wait = 0; wait < 300 && !File.Exists(copy); wait++)
                {
                    Thread.Sleep(100);
                }
                typeof(MelriTia).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);

                Assert.Equal("report", File.ReadAllText(copy));
            }
        }

        private static Dictionary<int, SystemDescriptorManager> Managers => (Dictionary<int, SystemDescriptorManager>)typeof(DescriptorService)
            .GetField("systemsDescriptorManagerMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static string Folder(TestFiles files, int systemId, string name) => Path.Combine(files.Folder, "sys" + systemId, name);

        /// <summary>Systems with their folders under the test's folder, each with one device (id * 100 + 1) holding AV1.</summary>
        private static TestFiles Files(params int[] systemIds)
        {
            var files = new TestFiles();
            foreach (var id in systemIds)
            {
                JsonTableFile.Database.Insert(new
                {
                    Id = id,
                    ImagesPath = Folder(files, id, "pic"),
                    DescriptorsPath = Folder(files, id, "desc"),
                    PointsReportsPath = Folder(files, id, "reports"),
                    FileSyncPath = Folder(files, id, "sync"),
                }, "Systems");
                JsonTableFile.Controllers.Insert(new { SystemId = id, Device = id * 100 + 1, Mnemonic = "AV1", Descriptor = "Room \"1\"" }, "Descriptors");
            }
            return files;
        }
    }
}
