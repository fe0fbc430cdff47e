using System;
using RCWebViewDBLibrary.Database_Accessors;
using Reliable.BusinessDomains.ExceptionLogging;

namespace Reliable.WebView.DataPersistence.Logs
{
    public class ExceptionLoggerFactory
    {
        public ExceptionLoggerFactory(IDatabaseAccessor databaseAccessor)
        {
        }

        public IExceptionLogDataAccessor GetExceptionLogAccessor()
        {
            throw new NotImplementedException();
        }
    }
}
