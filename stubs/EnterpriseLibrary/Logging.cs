// Stand-in for Enterprise Library's logging block, which no registry serves: the container and
// the log writer this project calls. Entries go to System.Diagnostics.Trace.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public class EnterpriseLibraryContainer
    {
        private static readonly EnterpriseLibraryContainer CurrentContainer = new EnterpriseLibraryContainer();
        private readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

        public static EnterpriseLibraryContainer Current
        {
            get { return CurrentContainer; }
        }

        /// <summary>
        /// One shared instance per type.
        /// </summary>
        public T GetInstance<T>()
        {
            return (T)_instances.GetOrAdd(typeof(T), Activator.CreateInstance);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry()
        {
            Severity = TraceEventType.Information;
            Categories = new List<string>();
        }

        public TraceEventType Severity { get; set; }
        public string Message { get; set; }
        public ICollection<string> Categories { get; set; }
    }

    public class LogWriter
    {
        /// <summary>
        /// Written as "Categories: Severity: Message" through Trace, for its listeners.
        /// </summary>
        public void Write(LogEntry log)
        {
            Trace.WriteLine(log.Severity + ": " + log.Message, string.Join(", ", log.Categories));
        }
    }
}
