// Stand-in for the maker's RCWebViewDBLibrary: the string encoding setting of a system's site (the StringEncoding table).
using System.Linq;
using RCWebViewDBLibrary.Database_Accessors;

namespace RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding
{
    public interface IStringEncoding
    {
        bool UseLegacyEncoding();
    }

    /// <summary>Whether labels are written to a system's controllers in the legacy encoding (yes unless the system's row says no).</summary>
    public class StringEncoding : IStringEncoding
    {
        private readonly int systemId;

        public StringEncoding(IDatabaseAccessor databaseAccessor, int systemId)
        {
            this.systemId = systemId;
        }

        public bool UseLegacyEncoding()
        {
            return JsonTableFile.Database.Rows<StringEncodingRow>("StringEncoding").FirstOrDefault(row => row.SystemId == systemId)?.UseLegacyEncoding ?? true;
        }

        private class StringEncodingRow
        {
            public int SystemId { get; set; }
            public bool UseLegacyEncoding { get; set; }
        }
    }
}
