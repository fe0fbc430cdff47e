// Stand-in for the maker's Reliable.WebView.Core.Legacy panel file library: panel files are read from the controllers'
// stand-in (JsonTableFile.Controllers, table "PanelFiles") and written to the files asked for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RCWebViewDBLibrary;
using Reliable.BusinessDomains.Systems;

namespace Reliable.WebView.Core.Legacy.PanelFile
{
    public class PanelFileResult
    {
        public class PanelFileStorage
        {
            public int Device { get; set; }
            public string Filename { get; set; }
        }
    }

    /// <summary>Backs up panel files in a background process per process id, whose status can be asked for.</summary>
    public class PanelFileUtilites
    {
        private readonly ConcurrentDictionary<string, Task> processes = new ConcurrentDictionary<string, Task>();

        /// <summary>510 while the process runs, 200 once it is done, 500 when it failed (the other arguments are not modelled).</summary>
        public object GetPanelFileStatus(SystemJobConfiguration jobConfiguration, string processId, string operation, int userId, bool restore, string filter, bool includeFiles, bool includeDevices)
        {
            var process = processes[processId];
            return new MultipleResult { Status = !process.IsCompleted ? 510 : process.IsFaulted ? 500 : 200 };
        }

        /// <summary>Starts backing up each device's panel file (as the controller holds it) to its file name; the flags and texts are not modelled.</summary>
        public void PerformOperation(int systemId, List<PanelFileResult.PanelFileStorage> panelFiles, string processId, bool backup, bool overwrite, string password, string comment)
        {
            processes[processId] = Task.Run(() =>
            {
                var controllerFiles = JsonTableFile.Controllers.Rows<PanelFileRow>("PanelFiles");
                foreach (var panelFile in panelFiles)
                {
                    var controllerFile = controllerFiles.FirstOrDefault(row => row.SystemId == systemId && row.Device == panelFile.Device)
                        ?? throw new InvalidOperationException($"Device {panelFile.Device} of system {systemId} holds no panel file.");
                    Directory.CreateDirectory(Path.GetDirectoryName(panelFile.Filename));
                    File.WriteAllText(panelFile.Filename, controllerFile.Contents);
                }
            });
        }

        /// <summary>A device's panel file as its controller holds it.</summary>
        private class PanelFileRow
        {
            public int SystemId { get; set; }
            public int Device { get; set; }
            public string Contents { get; set; }
        }
    }
}

namespace Reliable.WebView.Core.Legacy
{
    public class MultipleResult
    {
        public int Status { get; set; }
    }
}
