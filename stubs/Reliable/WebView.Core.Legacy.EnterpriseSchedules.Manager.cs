// Stand-in for the maker's Reliable.WebView.Core.Legacy enterprise schedule manager types.
using Newtonsoft.Json.Linq;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Manager
{
    public class BACnetError
    {
        public BACnetError(JObject jObject)
        {
        }

        public bool UnknownObject { get; set; }
    }
}
