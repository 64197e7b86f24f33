/*
 * Intercepts a decorated method and runs its body on a thread-pool task. At weave time it finds
 * the method's ManualResetEvent parameter and records its position. At run time it takes that
 * event from the call's arguments, and the task resets it before running the original body. When
 * built to wait, the task also polls the event until something sets it, and the caller blocks on
 * the task; otherwise the caller returns at once and a fault continuation handles errors. Failures
 * are logged through the shared container and can be replaced by a configured return value.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IxroTor.SyteVex.Common.AttributesCodeInjector;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using IxroTor.SyteVex.Common.LogWinEvents;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;


namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    // ref:  http://stackoverflow.com/questions/1116101/howto-check-a-specific-argument-passed-to-a-method-in-an-inherited-using-postsha
    [Serializable]
    public class AsyncTaskAttribute : MethodInterceptionAspect, IInstanceScopedAspect
    {
        [NonSerialized]
        private string _entireMethodName;

        /// <summary>
        /// When true, OnException converts _valueToReturn to _valueType and sets the result as the
        /// call's return value.
        /// </summary>
        readonly bool _returnValue;
        readonly Type _valueType;
        readonly object _valueToReturn;
        /// <summary>
        /// Bound to the target class's TaskCompleted property after introductions; IsRequired makes
        /// weaving fail if the class has none.
        /// </summary>
        [ImportMember("TaskCompleted", IsRequired = true, Order = ImportMemberOrder.AfterIntroductions)]
        public Property<ManualResetEvent> TaskCompleted;

        /// <summary>
        /// Set during CompileTimeValidate and carried into run time by serialization of the aspect,
        /// so OnInvoke reads the same position.
        /// </summary>
        int _manualResetEventParamIndex;
        readonly bool _waitToComplete;

        public AsyncTaskAttribute(bool waitToComplete)
        {
            _waitToComplete = waitToComplete;
        }

        public AsyncTaskAttribute(bool waitToComplete, bool returnValue, Type valueType, object valueToReturn) 
        {
            _waitToComplete = waitToComplete;
            _returnValue = returnValue;
            _valueType = valueType;
            _valueToReturn = valueToReturn;
        }

        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);

            _entireMethodName = method.DeclaringType != null
                ? method.DeclaringType.Name + "." + method.Name
                : "UnKnownType." + method.Name;
        }

        public override bool CompileTimeValidate(MethodBase method)
        {
            var parameters = method.GetParameters();
            var hasManualResetEventParam = false;
            var paramIndex = 0;
            // If several parameters are ManualResetEvent, the index of the last one wins because
            // each match overwrites it.
            foreach (var p in parameters)
            {
                if (p.ParameterType == typeof(ManualResetEvent))
                {
                    hasManualResetEventParam = true;
                    _manualResetEventParamIndex = paramIndex;
                }
                paramIndex++;
            }
            if (!hasManualResetEventParam)
            {
                throw new InvalidOperationException(string.Format(
                    "Method '{0}' being decorated MUST have a 'ManualResetEvent' parameter type!",
                    method.Name));
            }

            return base.CompileTimeValidate(method);
        }

        public override void OnInvoke(MethodInterceptionArgs methodInterceptionArgs)
        {
            Task task;

            try
            {
                var manualResetEvent = (ManualResetEvent)methodInterceptionArgs.Arguments[_manualResetEventParamIndex];

                task = Task.Factory.StartNew(() =>
                {
                    // Call code before method here
                    manualResetEvent.Reset();
                    methodInterceptionArgs.Proceed();

                    // Polls about every 260 ms (a 10 ms wait plus a 250 ms sleep) until the body
                    // or another thread sets the event; if nothing ever sets it, the task does not
                    // end.
                    if (_waitToComplete)
                    {
                        while (!manualResetEvent.WaitOne(10))
                        {
                            Thread.Sleep(250);
                        }
                    }
                });

                if (_waitToComplete)
                {
                    // Blocks the caller; a fault in the task comes out here wrapped in an
                    // AggregateException and goes to the catch below.
                    task.Wait();
                }
                else
                {
                    // Without waiting, an exception inside the task reaches OnException when it
                    // ends.
                    task.ContinueWith(t => OnException(t.Exception.InnerException, methodInterceptionArgs), TaskContinuationOptions.OnlyOnFaulted);
                }

            }
            catch (Exception ex)
            {
                // Without waiting, exceptions thrown inside the task are not observed here.
                OnException(ex, methodInterceptionArgs);
            }
        }

        public object CreateInstance(AdviceArgs adviceArgs)
        {
            // Each target instance gets its own shallow copy carrying the same settings and
            // parameter index.
            return MemberwiseClone();
        }

        public void RuntimeInitializeInstance()
        {
        }

        public void OnException(Exception exception, MethodInterceptionArgs args)
        {
            string exceptionMessage = string.Format("The {0} threw the exception - {1} ",
                _entireMethodName, exception.Message);
            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, exceptionMessage);

            // Only the exact base Exception type is also echoed to the console; subclasses are
            // only logged.
            if (exception.GetType() == typeof(Exception))
            {
                Console.WriteLine(exceptionMessage);
            }

            if (_returnValue)
            {
                // For example, valueToReturn "5" with valueType int gives the boxed integer 5.
                args.ReturnValue = Convert.ChangeType(_valueToReturn, _valueType);
            }
        }
    }
}
