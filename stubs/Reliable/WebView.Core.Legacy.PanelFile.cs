// Stand-in for the maker's Reliable.WebView.Core.Legacy panel file library.
using System;
using System.Collections.Generic;
using RCWebViewDBLibrary.Models;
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

    public class PanelFileUtilites
    {
        public object GetPanelFileStatus(SystemJobConfiguration systemJobConfiguration, string text, string text2, int id, bool flag, string text3, bool flag2, bool flag3)
        {
            throw new NotImplementedException();
        }

        public void PerformOperation(int id, List<PanelFileResult.PanelFileStorage> items, string text, bool flag, bool flag2, string text2, string text3)
        {
            throw new NotImplementedException();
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
