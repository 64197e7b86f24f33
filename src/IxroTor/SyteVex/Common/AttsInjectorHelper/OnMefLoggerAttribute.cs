/*
 * Writes entry, exit, success and exception messages for decorated methods, sending each one
 * twice: to the logger type chosen in the constructor and to the trace logger. The method name is
 * built once at weave time. The logger container and the assembly name used in the messages are
 * static and are created by the first RuntimeInitialize under a lock on the attribute type. Each
 * runtime-initialized instance raises a live count that its finalizer lowers, and the container is
 * disposed when the count returns to zero. The LoggerVerbosity flags decide which of the four
 * handlers write anything, defaulting to entry and exceptions, while CompileTimeValidate keeps the
 * aspect off methods marked DoNotUseLogger and, unless LogPropertyCalls is set, off special-name
 * members.
 */
using System;
using System.Reflection;
using IxroTor.SyteVex.Common.AttributesCodeInjector;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.LogWinEvents;
using IxroTor.SyteVex.Common.MEFLogger;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces;
using PostSharp.Extensibility;
using PostSharp.Aspects;
using LoggerVerbosityEnum = AttsInjectorHelper.Enums.LoggerVerbosityEnum;

namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    [Serializable]
    [MulticastAttributeUsage(MulticastTargets.Method)]
    public class OnMefLoggerAttribute : OnMethodBoundaryAspect
    {
        readonly LoggerTypeEnum _loggerType;

        [NonSerialized]
        private static ILoggerCompositionContainer _miniLoggerComposition;

        private static bool _wcfIsServiceChecked;
        private static bool _nonWcfIsFileDeleteChecked;

        /// <summary>
        /// Not marked NonSerialized, since it is filled at weave time and must survive
        /// serialization to be present at run time.
        /// </summary>
        private string _entireMethodName;

        /// <summary>
        /// Holds the simple name of the first initialized method's assembly, not a qualified name;
        /// it is empty when that method has no declaring type.
        /// </summary>
        private static string _assemblyQualifiedName;

        private static bool _getAssemblyNameChecked;

        private static int _liveInstances;

        /// <summary>
        /// Set only in RuntimeInitialize, so the finalizer lowers the count just for instances that
        /// raised it.
        /// </summary>
        [NonSerialized]
        private bool _isLive;

        /// <summary>
        /// Exposes the shared container's logger to other code; it is replaced each time a new
        /// container is created.
        /// </summary>
        public static ILogger Logger { get; private set; }
       

        public LoggerVerbosityEnum LoggerVerbosity
        {
            get { return _loggerVerbosity; }
            set { _loggerVerbosity = value; }
        }
        readonly string _attributeKeyName;

        public bool LogPropertyCalls { get; set; }
        public string TraceLoggerOutputPath { get; set; }

        public int WpfLogWindowInstanceId { get; set; }

        private LoggerVerbosityEnum _loggerVerbosity = LoggerVerbosityEnum.LogEntry | LoggerVerbosityEnum.LogExceptions;

        /// <summary>
        /// Static event raised by OnResetTraceListenerIds; with no handlers attached that call does
        /// nothing.
        /// </summary>
        static event Action _resetTraceListenerIds;
        public static bool IsRunningInWcfService { get; private set; }

        /// <summary>
        /// Logs to the EverNoteDropper logger type.
        /// </summary>
        public OnMefLoggerAttribute() : this(LoggerTypeEnum.EverNoteDropper, "EverNoteDropper")
        {
        }

        public OnMefLoggerAttribute(LoggerTypeEnum loggerType, string attributeKeyName)
        {
            // Empty as well as null is rejected, and both are reported as ArgumentNullException.
            if (string.IsNullOrEmpty(attributeKeyName))
            {
                throw new ArgumentNullException("attributeKeyName");
            }

            _loggerType = loggerType;
            _attributeKeyName = attributeKeyName;
        }

        /// <summary>
        /// Disposes the shared static container when the last attribute instance that started
        /// logging is finalized; a later RuntimeInitialize starts a new one.
        /// </summary>
        ~OnMefLoggerAttribute()
        {
            lock (typeof(OnMefLoggerAttribute))
            {
                if (_isLive && --_liveInstances == 0 && _miniLoggerComposition != null)
                {
                    _miniLoggerComposition.Dispose();
                    _miniLoggerComposition = null;
                }
            }
        }

        public override void OnEntry(MethodExecutionArgs args)
        {
            // A bitwise test: with LoggerVerbosity set to LogExit | LogSuccess (6), the entry
            // message is skipped because 6 & 1 is 0.
            if ((LoggerVerbosity & LoggerVerbosityEnum.LogEntry) == 0)
            {
                return;
            }

            var nameSpace = AttsUnityContainer.GetNamespaceName(args);

            string messageToLog = string.Format("{0} :On Entry to {1}", 
                _assemblyQualifiedName, _entireMethodName);
            // The same text goes first to the configured logger type, then to the trace logger,
            // both tagged with the caller's namespace.
            _miniLoggerComposition.Logger.WriteItem(_loggerType, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
            _miniLoggerComposition.Logger.WriteItem(LoggerTypeEnum.TraceLogger, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
        }

        public override void OnExit(MethodExecutionArgs args)
        {
            if ((LoggerVerbosity & LoggerVerbosityEnum.LogExit) == 0)
            {
                return;
            }

            var nameSpace = AttsUnityContainer.GetNamespaceName(args);
            string messageToLog = string.Format("{0} :On Exit from {1}", 
                _assemblyQualifiedName, _entireMethodName);
            _miniLoggerComposition.Logger.WriteItem(_loggerType, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
            _miniLoggerComposition.Logger.WriteItem(LoggerTypeEnum.TraceLogger, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
        }

        public override void OnSuccess(MethodExecutionArgs args)
        {
            base.OnSuccess(args);

            if ((LoggerVerbosity & LoggerVerbosityEnum.LogSuccess) == 0)
            {
                return;
            }
            var nameSpace = AttsUnityContainer.GetNamespaceName(args);
            string messageToLog = string.Format("{0} :Result: Success for {1}",
                _assemblyQualifiedName, _entireMethodName);

            _miniLoggerComposition.Logger.WriteItem(_loggerType, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
            _miniLoggerComposition.Logger.WriteItem(LoggerTypeEnum.TraceLogger, MessageTypeEnum.Information, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
        }

        public override void OnException(MethodExecutionArgs args)
        {
            base.OnException(args);

            if ((LoggerVerbosity & LoggerVerbosityEnum.LogExceptions) == 0)
            {
                return;
            }

            // args.Exception is formatted through its ToString, so the message includes the type,
            // message and stack trace.
            string messageToLog = string.Format("{0} :Result: Error for {1} with exception = {2}",
                _assemblyQualifiedName, _entireMethodName, args.Exception);
            var nameSpace = AttsUnityContainer.GetNamespaceName(args);
            _miniLoggerComposition.Logger.WriteItem(_loggerType, MessageTypeEnum.Error, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
            _miniLoggerComposition.Logger.WriteItem(LoggerTypeEnum.TraceLogger, MessageTypeEnum.Error, 
                messageToLog, TraceLoggerOutputPath, nameSpace);
        }

        /// <summary>
        /// Determines if this attribute is valid.
        /// If so, returns a value indicating whether the instrumentation is required.
        /// </summary>
        public override bool CompileTimeValidate(MethodBase method)
        {
            // Looked up on the method only, with inherit false; a DoNotUseLogger placed on the
            // class is not consulted here.
            if (method.IsDefined(typeof(DoNotUseLoggerAttribute), false))
            {
                return false;
            }

            // IsSpecialName covers property getters and setters, and other compiler-named members
            // such as operators and event accessors.
            if ((!LogPropertyCalls) && (method.IsSpecialName))
            {
                return false;
            }

            return base.CompileTimeValidate(method);
        }

        /// <summary>
        /// The purpose of CompileTimeInitialize is to construct the _entireMethodName
        /// when CompileTimeInitialize is called rather than maintaining the concatenation
        /// overhead at run-time.
        /// </summary>
        public override void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
        {
            base.CompileTimeInitialize(method, aspectInfo);

            // Example: method Save on class Order gives "Order.Save"; a method without a declaring
            // type gives "UnKnownType.Save".
            _entireMethodName = method.DeclaringType != null 
                ? method.DeclaringType.Name + "." + method.Name 
                : "UnKnownType." + method.Name;
        }

        /// <summary>
        /// The first method to run with this attribute starts the shared logger and sets the
        /// assembly name used in the messages.
        /// </summary>
        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);

            lock (typeof(OnMefLoggerAttribute))
            {
                _isLive = true;
                _liveInstances++;

                // Only the first live instance creates the container; later ones reuse it and just
                // add themselves to the count.
                if (_miniLoggerComposition == null)
                {
                    _miniLoggerComposition = new LoggerCompositionContainer();
                    Logger = _miniLoggerComposition.Logger;
                }

                // The flag makes the first method's assembly name stick for all later instances,
                // even ones from other assemblies.
                if (!_getAssemblyNameChecked)
                {
                    _assemblyQualifiedName = method.DeclaringType != null ? method.DeclaringType.Assembly.GetName().Name : string.Empty;
                    _getAssemblyNameChecked = true;
                }
            }
        }

        public static void OnResetTraceListenerIds()
        {
            if (_resetTraceListenerIds != null)
                _resetTraceListenerIds();
        }
    }
}
