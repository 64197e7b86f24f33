using System;
using System.ComponentModel;
using System.Reflection;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading
{
    /// <summary>
    /// This method control background tasks.  It should be called from ANY GUI thread.
    /// </summary>
    [Serializable]
    public class WorkerThreadAttribute : MethodInterceptionAspect, IInstanceScopedAspect
    {
        [NonSerialized] private string _entireMethodName;
        /// <summary>
        /// Imports an optional RunWorkerCompleted member from the target class. When the class has
        /// none, the field stays null and an exception from the body goes to OnException.
        /// </summary>
        [ImportMember("RunWorkerCompleted", IsRequired = false, Order = ImportMemberOrder.BeforeIntroductions)]
        public RunWorkerCompletedEventHandler RunWorkCompleted;
        private readonly bool _returnValue;
        private readonly Type _valueType;
        private readonly object _valueToReturn;

        /// <summary>
        /// Call a long task is called from the GUI thread. 
        /// Notifies a computationally complete event named "RunWorkerCompleted".
        /// </summary>
        public WorkerThreadAttribute()
        {
        }

        /// <summary>
        /// Constructor for the attribute.
        /// </summary>
        /// <param name="returnValue"></param>
        /// <param name="valueType"></param>
        /// <param name="valueToReturn"></param>
        public WorkerThreadAttribute(bool returnValue, Type valueType, object valueToReturn)
        {
            _returnValue = returnValue;
            _valueType = valueType;
            _valueToReturn = valueToReturn;
        }

        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);
            _entireMethodName = method.DeclaringType != null ? method.DeclaringType.Name + "." + method.Name : "UnKnownType." + method.Name;
        }

        /// <summary>
        /// Method invoked instead of the body of methods to which the current aspect is applied.
        /// </summary>
        /// <param name="methodInterceptionArgs">Method interception args.</param>
        public override void OnInvoke(MethodInterceptionArgs methodInterceptionArgs)
        {
            try
            {
                // RunWorkerAsync returns immediately, so the intercepted method returns before the
                // body has run and its caller gets no result from it.
                using (var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true })
                {
                    bw.DoWork += (sender, e) =>
                    {
                        using (sender as BackgroundWorker)
                        {
                            methodInterceptionArgs.Proceed();
                            // The body's return value reaches the caller only through e.Result in
                            // RunWorkerCompleted.
                            e.Result = methodInterceptionArgs.ReturnValue;
                        }
                    };

                    bw.ProgressChanged += (s, args) => { };
                    // BackgroundWorker raises this through the synchronization context captured at
                    // RunWorkerAsync, which is the GUI thread when started from it.
                    bw.RunWorkerCompleted += (sender1, e1) =>
                    {
                        if (RunWorkCompleted != null)
                        {
                            RunWorkCompleted(sender1, e1);
                        }
                        else if (e1.Error != null)
                        {
                            OnException(e1.Error, methodInterceptionArgs);
                        }
                    };

                    bw.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                // Only failures while building or starting the worker reach here; an exception in
                // the body arrives as e1.Error instead, for RunWorkerCompleted or else OnException.
                OnException(ex, methodInterceptionArgs);
            }
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// Method invoked to initialize the instance fields of the current aspect, at runtime.
        /// </summary>
        /// <param name="adviceArgs">Advice arguments.</param>
        /// <returns>New instance of custom attribute.</returns>
        //************************************************************************************************************************************************************
        public object CreateInstance(AdviceArgs adviceArgs)
        {
            // Gives each target instance its own shallow copy of the aspect, including the
            // RunWorkCompleted field.
            return MemberwiseClone();
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// Method invoked at runtime to initialize the instance fields of the current aspect.
        /// </summary>
        //************************************************************************************************************************************************************
        public void RuntimeInitializeInstance()
        {
        }

        public void OnException(Exception exception, MethodInterceptionArgs args)
        {
            var message = string.Format("The {0} threw the exception - {1} ", _entireMethodName, exception.Message);

            AttsUnity.AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, message);

            // Only an exception of exactly type Exception, not a subclass, is also written to the
            // console.
            if (exception.GetType() == typeof(Exception))
                Console.WriteLine(message);

            if (_returnValue)
            {
                args.ReturnValue = Convert.ChangeType(_valueToReturn, _valueType);
            }
        }
    }
}
