using System;
using System.IO;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelriTia.Tests
{
    /// <summary>Points the stand-in database and controllers files at new files in a folder of their own.</summary>
    public sealed class TestFiles : IDisposable
    {
        public TestFiles(string database = "{}", string controllers = "{}")
        {
            Folder = Path.Combine(Path.GetTempPath(), "MelriTia.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "Database.json"), database);
            File.WriteAllText(Path.Combine(Folder, "Controllers.json"), controllers);
            JsonTableFile.Database.FilePath = Path.Combine(Folder, "Database.json");
            JsonTableFile.Controllers.FilePath = Path.Combine(Folder, "Controllers.json");
        }

        public string Folder { get; }

        public JObject Database => JObject.Parse(File.ReadAllText(JsonTableFile.Database.FilePath));

        public JObject Controllers => JObject.Parse(File.ReadAllText(JsonTableFile.Controllers.FilePath));

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
