// Stand-in for the maker's Reliable.WebView.DataPersistence.Logs library: the ExceptionLog table of the JSON stand-in database.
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
            return new ExceptionLogAccessor();
        }
    }

    /// <summary>Adds rows to the ExceptionLog table.</summary>
    public class ExceptionLogAccessor : IExceptionLogDataAccessor
    {
        public void InsertException(Exception exception)
        {
            GeneralDBAccessor.InsertException(exception);
        }
    }
}
