// Stand-in for DaldaTo, the RC-WebView service: when it last reached each system, from the controllers' JSON file.
using System;

namespace DaldaTo
{
    public partial class Webview
    {
        public DateTime LastModified(int systemId)
        {
            throw new NotImplementedException();
        }
    }
}
