// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using Reliable.BusinessDomains.Systems;

namespace RCWebViewDBLibrary.Database_Accessors
{
    public static class JobDataAccessor
    {
        public static void InsertDescriptorJobDataRecord(SystemJobConfiguration systemJobConfiguration)
        {
            throw new NotImplementedException();
        }
    }
}
