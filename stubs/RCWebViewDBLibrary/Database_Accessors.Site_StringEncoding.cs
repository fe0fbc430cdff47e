using System;
using RCWebViewDBLibrary.Database_Accessors;

namespace RCWebViewDBLibrary.Database_Accessors.Site_StringEncoding
{
    public interface IStringEncoding
    {
        bool UseLegacyEncoding();
    }

    public class StringEncoding : IStringEncoding
    {
        public StringEncoding(IDatabaseAccessor databaseAccessor, int id)
        {
        }

        public bool UseLegacyEncoding()
        {
            throw new NotImplementedException();
        }
    }
}
