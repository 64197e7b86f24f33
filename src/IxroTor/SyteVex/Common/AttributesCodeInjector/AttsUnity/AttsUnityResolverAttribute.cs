using System;
using System.Reflection;
using Unity;
using PostSharp.Aspects.Advices;
using PostSharp.Extensibility;
using PostSharp.Aspects;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity
{
    /// <summary>
    /// This attribute will resolve that parameter type given, based upon 'unityResolveName' and attaches it to the 
    /// resolve type of the method.
    /// </summary>
    [Serializable, MulticastAttributeUsage(MulticastTargets.Method)]
    public class AttsUnityResolverAttribute : MethodInterceptionAspect, IInstanceScopedAspect
    {
        [NonSerialized] private string _entireMethodName;
        private readonly string _userMessage;
        private readonly string _unityResolveName;
        private readonly Type _unityResolverType;
        private readonly bool _returnValue;
        private readonly Type _valueType;
        private readonly object _valueToReturn;

        /// <summary>
        /// Constructor for the attribute.
        /// </summary>
        /// <param name="userMessage"></param>
        /// <param name="unityResolveName">The UnityResolverName as set within Unity</param>
        /// <param name="unityResolverType">The UnityResolver type to resolve.</param>
        public AttsUnityResolverAttribute(string userMessage, string unityResolveName, Type unityResolverType)
        {
            _userMessage = userMessage;
            _unityResolveName = unityResolveName;
            _unityResolverType = unityResolverType;
        }

        /// <summary>
        /// Constructor for the attribute.
        /// </summary>
        /// <param name="userMessage"></param>
        /// <param name="unityResolveName">The UnityResolverName as set within Unity</param>
        /// <param name="unityResolverType">The UnityResolver type to resolve.</param>
        /// <param name="returnValue"></param>
        /// <param name="valueType"></param>
        /// <param name="valueToReturn"></param>
        public AttsUnityResolverAttribute(string userMessage, string unityResolveName, Type unityResolverType, bool returnValue, Type valueType, object valueToReturn) : this(userMessage, unityResolveName, unityResolverType)
        {
            _returnValue = returnValue;
            _valueType = valueType;
            _valueToReturn = valueToReturn;
        }

        /// <summary>
        /// Method invoked instead of the body of methods to which the current aspect is applied.
        /// </summary>
        /// <param name="methodInterceptionArgs">Method interception args.</param>
        public override void OnInvoke(MethodInterceptionArgs methodInterceptionArgs)
        {
            try
            {
                // The direct cast needs argument 0 to be a UnityContainer itself, while the
                // build-time check matches that parameter by type name only.
                var unity = (UnityContainer) methodInterceptionArgs.Arguments[0];

                // A null container is thrown here, so it ends in OnException like any other
                // failure.
                if (unity == null)
                {
                    throw new ArgumentNullException("unity", "This attibute requires the first parameter 'Unity' to be valid, and not Null!");
                }

                // Resolves the registration named _unityResolveName; if Unity cannot resolve it,
                // the exception is handled below.
                // Resolve already gives an instance of _unityResolverType, also when that is an
                // interface or base class of what is registered.
                var entityType = unity.Resolve(_unityResolverType, _unityResolveName);

                // Overwrites whatever the caller passed at position 1, so that argument serves
                // only as a placeholder.
                methodInterceptionArgs.Arguments[1] = entityType;
                methodInterceptionArgs.Proceed();
            }
            catch (Exception ex)
            {
                // Failures in resolution and in the body itself are both caught, logged and
                // reported, and neither is rethrown.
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
            // With IInstanceScopedAspect each target instance gets its own copy. MemberwiseClone
            // is shallow, so the fallback object and types are shared between copies.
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

        public override void RuntimeInitialize(MethodBase method)
        {
            base.RuntimeInitialize(method);

            _entireMethodName = method.DeclaringType != null ? method.DeclaringType.Name + "." + method.Name : "UnKnownType." + method.Name;
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// Method invoked at build time. Should perform static validation of the current
        /// aspect (value of properties, etc.). Violations of validation rules can be 
        /// reported by writting error messages to the provided <see cref="ErrorSink"/>
        /// collection.
        /// </summary>
        /// <param name="method"></param>
        //************************************************************************************************************************************************************
        public override bool CompileTimeValidate(MethodBase method)
        {
            // Runs during the PostSharp build step, so a misplaced or missing parameter fails the
            // build instead of failing at run time.
            ValidateRequiredParametersExist(method);
            return base.CompileTimeValidate(method);
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// This method validates that there exist a parameter of type 'UnityContainer' and also
        /// a parameter of the resolve type.
        /// </summary>
        /// <param name="method"></param>
        //************************************************************************************************************************************************************
        private void ValidateRequiredParametersExist(MethodBase method)
        {
            var parameters = method.GetParameters();
            var hasUnityContainer = false;
            var hasResolveType = false;

            foreach (var parameterInfo in parameters)
            {
                // Matched by simple type name, so any type called UnityContainer counts here.
                if (parameterInfo.ParameterType.Name.Equals("UnityContainer"))
                {
                    if (parameterInfo.Position != 0)
                    {
                        throw new InvalidOperationException(string.Format("The parameter type {0} MUST be at position 0 for method {1}", "UnityContainer", method.Name));
                    }

                    hasUnityContainer = true;
                }

                // Exact type match only; a parameter declared as a base type or interface of
                // _unityResolverType is not recognised.
                if (parameterInfo.ParameterType == _unityResolverType)
                {
                    if (parameterInfo.Position != 1)
                    {
                        throw new InvalidOperationException(string.Format("The parameter type {0} MUST be at position 1 for method {1}", _unityResolverType, method.Name));
                    }
                    
                    hasResolveType = true;
                }
            }

            if (!hasUnityContainer)
            {
                // The message mentions parameter names, but only types and positions are checked.
                throw new InvalidOperationException(string.Format("At least on parameter MUST be of the type {0} and named unity for method {1}", "UnityContainer", method.Name));
            }

            if (!hasResolveType)
            {
                throw new InvalidOperationException(string.Format("At least on parameter MUST be of the type {0} and named unityResolveType for method {1}", _unityResolverType, method.Name));
            }
        }

        //************************************************************************************************************************************************************
        //************************************************************************************************************************************************************
        /// <summary>
        /// Method executed when the body of the method to which the current aspect is applied
        /// raises the <see cref="Exception" /> exception.
        /// </summary>
        /// <param name="exception">The exception</param>
        /// <param name="args"></param>
        //************************************************************************************************************************************************************
        public void OnException(Exception exception, MethodInterceptionArgs args)
        {
            var message = string.Format("The {0} threw the exception - {1} ", _entireMethodName, exception.Message);

            AttsUnityContainer.LogErrorUsingEnterpriseLogger(args, message);

            // Shown in OrangeRed with a null sender through the shared static event.
            if (!string.IsNullOrEmpty(_userMessage))
            {
                AttsException.OnCatchAllExceptionHandlingAttribute.SetUserFriendlyErrorMessage(null, _userMessage);
            }

            // Without the fallback constructor _returnValue is false, so the return value stays as
            // Proceed left it, or at its default if the body never ran.
            if (_returnValue)
            {
                args.ReturnValue = Convert.ChangeType(_valueToReturn, _valueType);
            }
        }
    }
}
