// Stand-in for DaldaTo, the RC-WebView service: when it last reached each system, from the controllers' JSON file,
// answered only while the service runs.
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;

namespace DaldaTo
{
    public partial class Webview
    {
        /// <summary>The name of the service's process (the service control manager runs the service as a process of that name).</summary>
        public static string ServiceName { get; set; } = "RCWEBVIEWSERVICE";

        /// <summary>
        /// When the service last reached a system: LastReached of its row in the controllers' Systems table.
        /// A stopped service does not answer: the call fails as one to an endpoint nobody listens on.
        /// </summary>
        public DateTime LastModified(int systemId)
        {
            var service = new MelriTia.Components.ServiceController(ServiceName);
            service.Refresh();
            if (service.Status != ServiceControllerStatus.Running)
            {
                throw new EndpointNotFoundException("The RC-WebView service " + ServiceName + " is not running.");
            }
            return (DateTime)JsonTableFile.Controllers.Rows<JObject>("Systems").First(system => (int)system["Id"] == systemId)["LastReached"];
        }
    }
}
