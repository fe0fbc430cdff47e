using System;

namespace Reliable.BusinessDomains.ExceptionLogging
{
    public interface IExceptionLogDataAccessor
    {
    }

    public class ExceptionLogger : Animations.IExceptionLogger, NavigationGroups.IExceptionLogger
    {
        public ExceptionLogger(IExceptionLogDataAccessor exceptionLogDataAccessor)
        {
        }

        public void Log(Exception exception)
        {
            throw new NotImplementedException();
        }
    }
}
