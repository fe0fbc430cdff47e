using System;
using System.Threading;
using Reliable.BusinessDomains.Systems;
using Reliable.BusinessDomains.Users;

namespace RCWebViewDBLibrary.Models.FileSync
{
    public class FileSyncManager
    {
        public FileSyncManager(ISystemJobConfigurationFactory systemJobConfigurationFactory, IUserInfoFactory userInfoFactory)
        {
        }

        public void Shutdown()
        {
        }
    }

    public class FileSyncSystem
    {
        public FileSyncSystem(SystemJobConfiguration systemJobConfiguration)
        {
        }

        public void UpdateFileSync(bool flag)
        {
            throw new NotImplementedException();
        }

        public void UpdatePointsReportFiles()
        {
            throw new NotImplementedException();
        }
    }

    public class DescriptorsData
    {
        public void UpdateDescriptors(SystemJobConfiguration systemJobConfiguration, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }
    }

    public class GZipCompression
    {
        public GZipCompression(SystemJobConfiguration systemJobConfiguration)
        {
        }

        public void CompressDescriptorFiles()
        {
            throw new NotImplementedException();
        }
    }
}
