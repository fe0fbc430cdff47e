// Stand-in for the maker's RCWebViewDBLibrary: database accessors over the JSON stand-in database (JsonTableFile.Database).
using System;
using Reliable.BusinessDomains.Systems;

namespace RCWebViewDBLibrary.Database_Accessors
{
    /// <summary>Records of the jobs run on systems (the JobData table).</summary>
    public static class JobDataAccessor
    {
        /// <summary>Records that the system's descriptor files were brought up to date now.</summary>
        public static void InsertDescriptorJobDataRecord(SystemJobConfiguration systemJobConfiguration)
        {
            JsonTableFile.Database.Insert(new { systemJobConfiguration.SystemId, Job = "Descriptors", Date = DateTime.Now }, "JobData");
        }
    }
}
