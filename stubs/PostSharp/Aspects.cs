// Stand-in for PostSharp's aspect API, which no registry serves: the aspect types and members this
// project calls. AspectBridge (beside this file) runs them around the methods that carry them.
using System;
using System.Reflection;
using AspectInjector.Broker;

namespace PostSharp.Aspects
{
    /// <summary>
    /// What the three aspect kinds share: validation and initialization on first use of a method.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public abstract class MethodLevelAspect : Attribute
    {
        /// <summary>
        /// False leaves the method without this aspect.
        /// </summary>
        public virtual bool CompileTimeValidate(MethodBase method)
        {
            return true;
        }

        public virtual void CompileTimeInitialize(MethodBase method, AspectInfo aspectInfo)
        {
        }

        public virtual void RuntimeInitialize(MethodBase method)
        {
        }
    }

    /// <summary>
    /// Runs OnInvoke instead of the method; Proceed runs the method.
    /// </summary>
    [Serializable]
    [Injection(typeof(AspectBridge), Inherited = true)]
    public abstract class MethodInterceptionAspect : MethodLevelAspect
    {
        public virtual void OnInvoke(MethodInterceptionArgs args)
        {
            args.Proceed();
        }
    }

    /// <summary>
    /// Runs OnException when the method throws; FlowBehavior says what happens next.
    /// </summary>
    [Serializable]
    [Injection(typeof(AspectBridge), Inherited = true)]
    public abstract class OnExceptionAspect : MethodLevelAspect
    {
        public virtual void OnException(MethodExecutionArgs args)
        {
        }
    }

    /// <summary>
    /// Runs OnEntry before the method, OnSuccess or OnException after it, and OnExit always.
    /// </summary>
    [Serializable]
    [Injection(typeof(AspectBridge), Inherited = true)]
    public abstract class OnMethodBoundaryAspect : MethodLevelAspect
    {
        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        public virtual void OnSuccess(MethodExecutionArgs args)
        {
        }

        public virtual void OnException(MethodExecutionArgs args)
        {
        }

        public virtual void OnExit(MethodExecutionArgs args)
        {
        }
    }

    /// <summary>
    /// An aspect that gets its own copy for each object whose methods it runs around.
    /// </summary>
    public interface IInstanceScopedAspect
    {
        object CreateInstance(AdviceArgs adviceArgs);
        void RuntimeInitializeInstance();
    }

    public class AspectInfo
    {
    }

    public class AdviceArgs
    {
        /// <summary>
        /// The object whose method runs; null for a static method.
        /// </summary>
        public object Instance { get; set; }
    }

    public enum FlowBehavior
    {
        Default,
        Continue,
        RethrowException,
        Return
    }

    public class MethodExecutionArgs : AdviceArgs
    {
        public MethodBase Method { get; set; }
        public object[] Arguments { get; set; }
        public object ReturnValue { get; set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
    }

    public class MethodInterceptionArgs : AdviceArgs
    {
        private readonly Func<object[], object> _proceed;

        public MethodInterceptionArgs(Func<object[], object> proceed)
        {
            _proceed = proceed;
        }

        public MethodBase Method { get; set; }
        public object[] Arguments { get; set; }
        public object ReturnValue { get; set; }

        /// <summary>
        /// Runs the method (or the next aspect inside this one) with Arguments.
        /// </summary>
        public void Proceed()
        {
            ReturnValue = _proceed(Arguments);
        }
    }
}

namespace PostSharp.Aspects.Advices
{
    public enum ImportMemberOrder
    {
        BeforeIntroductions,
        AfterIntroductions
    }

    /// <summary>
    /// Binds the field to the target object's member of that name: a Property field to its
    /// property, a delegate field to its method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ImportMemberAttribute : Attribute
    {
        public ImportMemberAttribute(string memberName)
        {
            MemberName = memberName;
        }

        public string MemberName { get; private set; }
        public bool IsRequired { get; set; }
        public ImportMemberOrder Order { get; set; }
    }

    /// <summary>
    /// A property of the target object, imported into an aspect.
    /// </summary>
    public sealed class Property<T>
    {
        private readonly object _target;
        private readonly PropertyInfo _property;

        public Property(object target, PropertyInfo property)
        {
            _target = target;
            _property = property;
        }

        public T Get()
        {
            return (T)_property.GetValue(_target, null);
        }

        public void Set(T value)
        {
            _property.SetValue(_target, value, null);
        }
    }
}

namespace PostSharp.Extensibility
{
    [Flags]
    public enum MulticastTargets
    {
        Method = 1
    }

    [Flags]
    public enum MulticastAttributes
    {
        Static = 1,
        Instance = 2,
        AnyScope = Static | Instance
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class MulticastAttributeUsageAttribute : Attribute
    {
        public MulticastAttributeUsageAttribute(MulticastTargets validOn)
        {
            ValidOn = validOn;
        }

        public MulticastTargets ValidOn { get; private set; }
        public MulticastAttributes TargetMemberAttributes { get; set; }
    }
}
