using System;
using System.Reflection;
using System.Windows.Threading;
using PostSharp.Aspects;
using PostSharp.Extensibility;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading
{
    /// <summary>
    /// This method should be called from GUI thread.
    /// </summary>
    [Serializable, MulticastAttributeUsage(MulticastTargets.Method, TargetMemberAttributes = MulticastAttributes.AnyScope)]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class GuiThreadAttribute : MethodInterceptionAspect
    {
        /// <summary>
        /// Not serialized with the aspect, so RuntimeInitialize rebuilds it at run time for the log
        /// message.
        /// </summary>
        [NonSerialized] private string _entireMethodName;
        private readonly bool _returnValue;
        private readonly Type _valueType;
        private readonly object _valueToReturn;

        /// <summary>
        /// Dispatch with the sufficient priority.
        /// </summary>
        public DispatcherPriority Priority { get; set; }

        /// <summary>
        /// Asynchronous.
        /// </summary>
        public bool Asynchronous { get; set; }

        /// <summary>
        /// Ensures that the method is called in GUI thread, at DispatcherPriority.Normal.
        /// </summary>
        public GuiThreadAttribute() : this(DispatcherPriority.Normal)
        {
        }

        /// <summary>
        /// Ensures that the method is called in GUI thread.
        /// </summary>
        public GuiThreadAttribute(DispatcherPriority dispatcherPriority)
        {
            // No fallback is set by this constructor, so a caught exception leaves the return
            // value untouched.
            Priority = dispatcherPriority;
        }

        /// <summary>
        /// Constructor for the attribute.
        /// </summary>
        /// <param name="dispatcherPriority"></param>
        /// <param name="returnValue"></param>
        /// <param name="valueType"></param>
        /// <param name="valueToReturn"></param>
        public GuiThreadAttribute(DispatcherPriority dispatcherPriority, bool returnValue, Type valueType, object valueToReturn)
        {
            Priority = dispatcherPriority;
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
        /// A class or assembly multicast also reaches static methods and types that have no
        /// dispatcher; the aspect is not applied to those.
        /// </summary>
        public override bool CompileTimeValidate(MethodBase method)
        {
            return !method.IsStatic && typeof(DispatcherObject).IsAssignableFrom(method.DeclaringType) && base.CompileTimeValidate(method);
        }

        /// <summary>
        /// Method invoked instead of the body of methods to which the current aspect is applied.
        /// </summary>
        /// <param name="args">Method interception args.</param>
        public override void OnInvoke(MethodInterceptionArgs args)
        {
            // CompileTimeValidate keeps the aspect to instance methods of types derived from
            // DispatcherObject.
            var dispatcherObject = (DispatcherObject) args.Instance;

            // On the dispatcher's own thread the body runs inline, and its exceptions go to
            // OnException.
            if (dispatcherObject.CheckAccess())
            {
                try
                {
                    args.Proceed();
                }
                catch (Exception ex)
                {
                    OnException(ex, args);
                }
            }
            else
            {
                // BeginInvoke returns at once, so the caller gets no return value from the body.
                // Exceptions on either marshalled path are not passed to OnException.
                if (Asynchronous)
                {
                    dispatcherObject.Dispatcher.BeginInvoke(Priority, new Action(args.Proceed));
                }
                else
                {
                    // Invoke blocks the calling thread until the body has run on the dispatcher
                    // thread at Priority.
                    dispatcherObject.Dispatcher.Invoke(Priority, new Action(args.Proceed));
                }
            }
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// Method executed when the body of the method to which the current aspect is applied
        /// raises the <see cref="Exception"/> exception.
        /// </summary>
        /// <param name="exception">The exception</param>
        /// <param name="args">Method interception args.</param>
        //************************************************************************************************************************************************************
        public void OnException(Exception exception, MethodInterceptionArgs args)
        {
            var message = string.Format("The {0} threw the exception - {1} ", _entireMethodName, exception.Message);

            AttsUnity.AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, message);

            // Only an exception of exactly type Exception, not a subclass, is also written to the
            // console.
            if (exception.GetType() == typeof (Exception)) 
                Console.WriteLine(message);

            if (_returnValue)
            {
                // Same conversion as the other aspects, so _valueToReturn must be convertible to
                // _valueType.
                args.ReturnValue = Convert.ChangeType(_valueToReturn, _valueType);
            }
        }
    }
}
