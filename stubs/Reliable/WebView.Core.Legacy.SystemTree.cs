using System;

namespace Reliable.WebView.Core.Legacy.SystemTree
{
    public enum PanelFileCompatibilityTypes
    {
        Conet,
        FCSpinUp
    }

    public static class SystemTree
    {
        public static PanelFileCompatibilityTypes GetPanelFileCompatibilityType(int id, int id2)
        {
            throw new NotImplementedException();
        }
    }
}
