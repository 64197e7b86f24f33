using System.Diagnostics;

namespace IxroTor.SyteVex.Common.LogWinEvents
{
    /// <summary>
    /// Writes messages to the Windows event log under LogSourceName.
    /// </summary>
    public static class LogWinEventsHelper
    {
        private static string _logSourceName = "IxroTor";

        /// <summary>
        /// The event source the entries are written under; it is registered in the Application
        /// log on first use.
        /// </summary>
        public static string LogSourceName
        {
            get { return _logSourceName; }
            set { _logSourceName = value; }
        }

        public static void LogErrorMessage(string message)
        {
            WriteEntry(message, EventLogEntryType.Error);
        }

        public static void LogWarningMessage(string message)
        {
            WriteEntry(message, EventLogEntryType.Warning);
        }

        public static void LogInformationMessage(string message)
        {
            WriteEntry(message, EventLogEntryType.Information);
        }

        private static void WriteEntry(string message, EventLogEntryType entryType)
        {
            if (!EventLog.SourceExists(LogSourceName))
            {
                EventLog.CreateEventSource(LogSourceName, "Application");
            }

            EventLog.WriteEntry(LogSourceName, message, entryType);
        }
    }
}
