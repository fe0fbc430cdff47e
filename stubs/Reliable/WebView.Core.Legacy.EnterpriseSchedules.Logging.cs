// Stand-in for the maker's enterprise schedule logging (Reliable.WebView.Core.Legacy): the service's log
// writes to its Windows event log, the fake one drops everything.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Reliable.CrossCuttingServices.Logging;

namespace Reliable.WebView.Core.Legacy.EnterpriseSchedules.Logging
{
    public interface IEnterpriseScheduleLogService
    {
        IEnterpriseScheduleInfoLogger InfoLogger { get; }
        IEnterpriseScheduleErrorLogger ErrorLogger { get; }
    }

    public interface IEnterpriseScheduleInfoLogger
    {
        void EnterFunction(ICodeLocation location, params KeyValuePair<string, string>[] parameters);
        void ExitFunction(ICodeLocation location, params KeyValuePair<string, string>[] results);
        void LogMessage(string message, ICodeLocation location = null);
    }

    public interface IEnterpriseScheduleErrorLogger
    {
        void LogException(Exception exception, ICodeLocation location, string message);
        void LogMessage(string message, ICodeLocation location);
    }

    /// <summary>Writes enterprise schedule log entries through a log writer.</summary>
    public class EnterpriseScheduleLogger : IEnterpriseScheduleInfoLogger, IEnterpriseScheduleErrorLogger
    {
        private readonly ILogWriter writer;

        public EnterpriseScheduleLogger(ILogWriter writer)
        {
            this.writer = writer;
        }

        public void EnterFunction(ICodeLocation location, params KeyValuePair<string, string>[] parameters)
        {
            writer.Write($"Entering {location} {Format(parameters)}");
        }

        public void ExitFunction(ICodeLocation location, params KeyValuePair<string, string>[] results)
        {
            writer.Write($"Exiting {location} {Format(results)}");
        }

        public void LogMessage(string message, ICodeLocation location = null)
        {
            writer.Write(location == null ? message : $"{location}: {message}");
        }

        public void LogException(Exception exception, ICodeLocation location, string message)
        {
            writer.Write($"{location}: {message}{Environment.NewLine}{exception}");
        }

        private static string Format(KeyValuePair<string, string>[] pairs)
        {
            return string.Join(", ", pairs.Select(pair => $"{pair.Key} = {pair.Value}"));
        }
    }

    public class FakeEnterpriseScheduleLogService : IEnterpriseScheduleLogService
    {
        public FakeEnterpriseScheduleLogService()
        {
            var logger = new EnterpriseScheduleLogger(new FakeLogWriter());
            InfoLogger = logger;
            ErrorLogger = logger;
        }

        public IEnterpriseScheduleInfoLogger InfoLogger { get; }
        public IEnterpriseScheduleErrorLogger ErrorLogger { get; }
    }

    public class EnterpriseScheduleLogService : IEnterpriseScheduleLogService
    {
        public EnterpriseScheduleLogService(EventLog eventLog)
        {
            InfoLogger = new EnterpriseScheduleLogger(new WindowsEventLogWriter(eventLog, EventLogEntryType.Information));
            ErrorLogger = new EnterpriseScheduleLogger(new WindowsEventLogWriter(eventLog, EventLogEntryType.Error));
        }

        public IEnterpriseScheduleInfoLogger InfoLogger { get; }
        public IEnterpriseScheduleErrorLogger ErrorLogger { get; }
    }
}
