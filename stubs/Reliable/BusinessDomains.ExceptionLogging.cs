// Stand-in for the maker's Reliable.BusinessDomains.ExceptionLogging library: logs exceptions to the exception log.
using System;

namespace Reliable.BusinessDomains.ExceptionLogging
{
    public interface IExceptionLogDataAccessor
    {
        void InsertException(Exception exception);
    }

    /// <summary>Logs an exception as a row of the exception log.</summary>
    public class ExceptionLogger : Animations.IExceptionLogger, NavigationGroups.IExceptionLogger
    {
        private readonly IExceptionLogDataAccessor exceptionLogDataAccessor;

        public ExceptionLogger(IExceptionLogDataAccessor exceptionLogDataAccessor)
        {
            this.exceptionLogDataAccessor = exceptionLogDataAccessor;
        }

        public void Log(Exception exception)
        {
            exceptionLogDataAccessor.InsertException(exception);
        }
    }
}
