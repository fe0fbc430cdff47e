// Stand-in for the maker's Reliable.WebView.Core.Legacy system tree: device facts read from the JSON stand-in database.
using System.Linq;
using RCWebViewDBLibrary;
using RCWebViewDBLibrary.Models;

namespace Reliable.WebView.Core.Legacy.SystemTree
{
    /// <summary>How a device's panel file can be handled; Unmapped when the device's type is not known.</summary>
    public enum PanelFileCompatibilityTypes
    {
        Unmapped,
        Conet,
        FCSpinUp,
        BACnet
    }

    public static class SystemTree
    {
        /// <summary>The panel file type of a system's device (its Device row's PanelType), Unmapped for an unknown device.</summary>
        public static PanelFileCompatibilityTypes GetPanelFileCompatibilityType(int systemId, int deviceNumber)
        {
            var device = JsonTableFile.Database.Rows<Device>().FirstOrDefault(row => row.SystemId == systemId && row.BACnetDeviceNumber == deviceNumber);
            return device?.PanelType ?? PanelFileCompatibilityTypes.Unmapped;
        }
    }
}
