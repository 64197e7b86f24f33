using System;
using System.Collections.Generic;
using IxroTor.SyteVex.Common.AttributesCodeInjector.Interfaces;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Unity;
using PostSharp.Aspects;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity
{
    /// <summary>
    /// Singleton class which stores private properties and methods used by the dependency container.
    /// </summary>
    /// <remarks>
    /// Provides banal operations for storing dependencies.
    ///     <see href="https://postsharp.net/blog/post/Custom-Attributes-Dependency-Injection">
    ///         Custom Attributes Dependency Injection
    ///     </see>
    ///     <see href="https://postsharp.net/articles/custom-attributes-and-dependency-injection">
    ///         CREATE YOUR OWN ATTRIBUTES WITH DEPENDENCY INJECTION
    ///     </see>
    /// </remarks>
    public static class AttsUnityContainer
    {
        /// <summary>
        /// Shared by every caller in the process; all category lists live in one instance
        /// registered under the name "LogEntryCategories".
        /// </summary>
        public static UnityContainer UnityContainer { get; private set; }

        static AttsUnityContainer()
        {
            UnityContainer = new UnityContainer();
        }

        /// <summary>
        /// Add the collection of Enterprise Library Categories.
        /// </summary>
        /// <param name="categories">The EntLibCategories in ENUM format.</param>
        public static void AddLogEntryCategoryCollection(IEnumerable<string> categories)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }

            // Reads the instance already registered, replaces this key's list and registers it
            // again, so lists stored for other namespaces are kept.
            var attsLogEntryCategories = UpdateOrCreateAttsLogEntryCategories(categories, "LogEntryCategories");

            // RegisterInstance keeps this one object, so every later Resolve under
            // "LogEntryCategories" returns the same dictionary.
            UnityContainer.RegisterInstance(typeof(AttsLogEntryCategories), "LogEntryCategories", attsLogEntryCategories); //this is a singleton class!
            UnityContainer.RegisterType<IAttsLogEntryCategories, AttsLogEntryCategories>("AttsLogEntryCategoriesService");
        }

        /// <summary>
        /// Stores the list under "LogEntryCategories-" plus the namespace, for example
        /// "LogEntryCategories-My.Tools" for namespace "My.Tools". A second call with the same
        /// namespace replaces the earlier list.
        /// </summary>
        public static void AddLogEntryCategoryCollection(IEnumerable<string> categories, string namespaceName)
        {
            if (categories == null)
            {
                throw new ArgumentNullException("categories");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            // This key must be built exactly as in GetAttsLogEntryCollection or the lookup will
            // not find it.
            var dictionaryKey = "LogEntryCategories" + "-" + namespaceName;

            var attsLogEntryCategories = UpdateOrCreateAttsLogEntryCategories(categories, dictionaryKey);

            UnityContainer.RegisterInstance(typeof(AttsLogEntryCategories), "LogEntryCategories", attsLogEntryCategories); //this is a singleton class!
            UnityContainer.RegisterType<IAttsLogEntryCategories, AttsLogEntryCategories>("AttsLogEntryCategoriesService");
        }

        /// <summary>
        /// Logs an error using Enterprise Library Logger.
        /// </summary>
        /// <param name="methodExtArgs">
        /// Will pull Enterprise Library Categories associated with the existing namespace.
        /// Will default to the Enterprise Library Category "General" if the namespace is not found.
        /// </param>
        /// <param name="message">Message to be logged.</param>
        /// <remarks>
        /// Dependency provider looks like this:
        ///
        ///     <code>
        /// // Enterprise Library Log Writer.
        /// var logWriter = (LogWriter)container.Resolve(typeof (LogWriter));
        /// RegisterType&lt;LogWriter&gt;(new InjectionMember[] { new InjectionConstructor(logWriter) });
        /// if (LogWriter == null)
        ///     return;
        /// var logEntry = new LogEntry();
        /// logEntry.Message = message;
        /// logEntry.Severity = severity;
        /// logEntry.Priority = priority;
        /// LogWriter.Write(logEntry);
        /// </code>
        /// </remarks>
        public static void LogErrorUsingEnterpriseLogger(PostSharp.Aspects.MethodExecutionArgs methodExtArgs, string message)
        {
            if (methodExtArgs == null)
            {
                throw new ArgumentNullException("methodExtArgs");
            }

            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            // When logging is not configured the entry is dropped without an error, so callers get
            // no sign that nothing was written.
            var logWriter =
                EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
            if (logWriter == null) //if the logging is not configured then skip
                return;

            var logEntry = new LogEntry
            {
                Severity = System.Diagnostics.TraceEventType.Error,
                Message = message,
            };

            // An empty namespace skips the per-namespace lookup and uses the default list stored
            // by the one-argument AddLogEntryCategoryCollection.
            var categoryCollection = GetAttsLogEntryCollection(GetNamespaceName(methodExtArgs));
            // With no list at all the entry is written with the categories LogEntry already holds.
            if (categoryCollection != null)
            {
                foreach (var category in categoryCollection)
                {
                    logEntry.Categories.Add(category);
                }
            }

            logWriter.Write(logEntry);
        }

        /// <summary>
        /// Logs an error using Enterprise Library Logger.
        /// </summary>
        /// <param name="methodIntArgs">
        /// Will pull Enterprise Library Categories associated with the existing namespace.
        /// Will default to the Enterprise Library Category "General" if the namespace is not found.
        /// </param>
        /// <param name="message">Message to be logged.</param>
        /// <remarks>
        /// Dependency provider looks like this:
        ///
        ///     <code>
        /// // Enterprise Library Log Writer.
        /// var logWriter = (LogWriter)container.Resolve(typeof (LogWriter));
        /// RegisterType&lt;LogWriter&gt;(new InjectionMember[] { new InjectionConstructor(logWriter) });
        /// if (LogWriter == null)
        ///     return;
        /// var logEntry = new LogEntry();
        /// logEntry.Message = message;
        /// logEntry.Severity = severity;
        /// logEntry.Priority = priority;
        /// LogWriter.Write(logEntry);
        /// </code>
        /// </remarks>
        public static void LogErrorUsingEnterpriseLogger(PostSharp.Aspects.MethodInterceptionArgs methodIntArgs, string message)
        {
            if (methodIntArgs == null)
            {
                throw new ArgumentNullException("methodIntArgs");
            }

            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            var logWriter =
                EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
            if (logWriter == null) //if the logging is not configured then skip
                return;

            var logEntry = new LogEntry
            {
                Severity = System.Diagnostics.TraceEventType.Error,
                Message = message,
            };

            var categoryCollection = GetAttsLogEntryCollection(GetNamespaceName(methodIntArgs));
            if (categoryCollection != null)
            {
                foreach (var category in categoryCollection)
                {
                    logEntry.Categories.Add(category);
                }
            }

            logWriter.Write(logEntry);
        }

        /// <summary>
        /// Logs an error using Enterprise Library Logger
        /// </summary>
        /// <param name="logEntry">
        /// A pre-populated LogEntry.
        /// Will pull Enterprise Library Categories associated with the existing namespace.
        /// Will default to the Enterprise Library Category "General" if the namespace is not found.
        /// </param>
        /// <param name="namespaceName">Namespace name used to attach categories to log entry.</param>
        public static void LogErrorUsingEnterpriseLogger(LogEntry logEntry, string namespaceName)
        {
            if (logEntry == null)
            {
                throw new ArgumentNullException("logEntry");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            var logWriter =
                EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();
            if (logWriter == null) //if the logging is not configured then skip
                return;

            // Categories are appended to whatever the caller already put on the entry, so the same
            // name can appear twice.
            var categoryCollection = GetAttsLogEntryCollection(namespaceName);
            if (categoryCollection != null)
            {
                foreach (var category in categoryCollection)
                {
                    logEntry.Categories.Add(category);
                }
            }

            logWriter.Write(logEntry);
        }

        /// <summary>
        /// Logs an error using Enterprise Library Logger
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        /// <param name="namespaceName">Namespace name used to attach categories to log entry.</param>
        public static void LogErrorUsingEnterpriseLogger(string message, string namespaceName)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            if (string.IsNullOrEmpty(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }

            var logWriter =
                EnterpriseLibraryContainer.Current.GetInstance<LogWriter>();

            if (logWriter == null) //if the logging is not configured then skip
                return;

            var logEntry = new LogEntry
            {
                Severity = System.Diagnostics.TraceEventType.Error,
                Message = message,
            };

            var categoryCollection = GetAttsLogEntryCollection(namespaceName);
            if (categoryCollection != null)
            {
                foreach (var category in categoryCollection)
                {
                    logEntry.Categories.Add(category);
                }
            }

            logWriter.Write(logEntry);
        }

        /// <summary>
        /// Updates or creates AttsLogEntryCategories implementation for use with updating/creating a new collection.
        /// </summary>
        private static IAttsLogEntryCategories UpdateOrCreateAttsLogEntryCategories(IEnumerable<string> categories, string categoryName)
        {
            // Resolve returns the registered singleton once one exists; the new instance is only
            // for the first call.
            var attsLogEntryCategories = (IAttsLogEntryCategories)UnityContainer.Resolve(typeof(AttsLogEntryCategories), "LogEntryCategories") ?? new AttsLogEntryCategories();

            // Removing first lets Add replace an existing key without throwing on a duplicate.
            if (attsLogEntryCategories.Categories.ContainsKey(categoryName))
                attsLogEntryCategories.Categories.Remove(categoryName);

            attsLogEntryCategories.Categories.Add(categoryName, categories);

            return attsLogEntryCategories;
        }

        /// <summary>
        /// Returns an empty string when the method or its declaring type is null, which makes the
        /// lookup fall back to the default list.
        /// </summary>
        public static string GetNamespaceName(PostSharp.Aspects.MethodExecutionArgs methodExtArgs)
        {
            var namespaceName = System.String.Empty;
            if (methodExtArgs.Method != null && methodExtArgs.Method.DeclaringType != null)
            {
                namespaceName = methodExtArgs.Method.DeclaringType.Namespace;
            }

            return namespaceName;
        }

        public static string GetNamespaceName(PostSharp.Aspects.MethodInterceptionArgs methodIntArgs)
        {
            var namespaceName = System.String.Empty;
            if (methodIntArgs.Method != null && methodIntArgs.Method.DeclaringType != null)
            {
                namespaceName = methodIntArgs.Method.DeclaringType.Namespace;
            }

            return namespaceName;
        }

        /// <summary>
        /// Returns a list of Atts Log Entry Categories.
        /// </summary>
        /// <param name="namespaceName">Used to pull category names for the specified namespace.</param>
        /// <returns>List of Atts Log Entry Categories</returns>
        private static IEnumerable<string> GetAttsLogEntryCollection(string namespaceName)
        {
            //get categories associated with the namespace. If not available fall back to the default collection.
            var attsLogEntryCategories = (IAttsLogEntryCategories)UnityContainer.Resolve(typeof(AttsLogEntryCategories), "LogEntryCategories");
            var dictionaryKey = "LogEntryCategories" + "-" + namespaceName;
            IEnumerable<string> categoryCollection;
            // The key is only tried for a non-empty namespace; "LogEntryCategories-" alone is
            // never looked up.
            if (!string.IsNullOrEmpty(namespaceName) && attsLogEntryCategories.Categories.TryGetValue(dictionaryKey, out categoryCollection))
            {
                return categoryCollection;
            }
            if (!attsLogEntryCategories.Categories.TryGetValue("LogEntryCategories", out categoryCollection))
            {
                return null;
            }

            return categoryCollection;
        }
    }
}
