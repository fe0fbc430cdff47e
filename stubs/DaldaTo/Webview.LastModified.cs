// Stand-in for DaldaTo, the RC-WebView service: when it last reached each system, from the controllers' JSON file.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RCWebViewDBLibrary;

namespace DaldaTo
{
    public partial class Webview
    {
        /// <summary>When the service last reached a system: LastReached of its row in the controllers' Systems table.</summary>
        public DateTime LastModified(int systemId)
        {
            return (DateTime)JsonTableFile.Controllers.Rows<JObject>("Systems").First(system => (int)system["Id"] == systemId)["LastReached"];
        }
    }
}
