// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule manager types.
using Newtonsoft.Json.Linq;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager
{
    /// <summary>A BACnet error answered by a controller ({"type":..,"class":..,"reason":..}).</summary>
    public class BACnetError
    {
        public BACnetError(JObject error)
        {
            UnknownObject = (int?)error["reason"] == 31;
        }

        public bool UnknownObject { get; set; }
    }
}
