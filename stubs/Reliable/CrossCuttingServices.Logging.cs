// Stand-in for the maker's Reliable.CrossCuttingServices.Logging library: log writers, code locations
// and a BugSplat crash reporter that reports nowhere.
using System.Diagnostics;

namespace Reliable.CrossCuttingServices.Logging
{
    public interface ILogWriter
    {
        void Write(string message);
    }

    /// <summary>A log writer that drops every message.</summary>
    public class FakeLogWriter : ILogWriter
    {
        public void Write(string message)
        {
        }
    }

    /// <summary>A log writer that writes each message to a Windows event log as entries of one type.</summary>
    public class WindowsEventLogWriter : ILogWriter
    {
        private readonly EventLog eventLog;
        private readonly EventLogEntryType entryType;

        public WindowsEventLogWriter(EventLog eventLog, EventLogEntryType entryType)
        {
            this.eventLog = eventLog;
            this.entryType = entryType;
        }

        public void Write(string message)
        {
            eventLog.WriteEntry(message, entryType);
        }
    }

    public interface ICodeLocation
    {
    }

    public class CodeLocation : ICodeLocation
    {
        public string ClassName { get; set; }
        public string FunctionName { get; set; }

        public override string ToString()
        {
            return $"{ClassName}.{FunctionName}";
        }
    }

    /// <summary>Stand-in for BugSplat crash reporting: setting it up reports nowhere.</summary>
    public static class BugSplatReporter
    {
        public static void SetUpBugSplat(string database, string version, string directory)
        {
        }
    }
}
