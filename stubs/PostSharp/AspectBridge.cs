// Stand-in for PostSharp's weaver: one AspectInjector aspect that runs the PostSharp-style aspects
// (Aspects.cs) around every method, constructor and accessor that carries one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using AspectInjector.Broker;
using PostSharp.Aspects;
using PostSharp.Aspects.Advices;

namespace PostSharp
{
    /// <summary>
    /// Keeps PostSharp's semantics: one aspect per method and trigger for the life of the process,
    /// validated and initialized on first use; per-object copies of instance-scoped aspects; the
    /// first trigger outermost.
    /// </summary>
    [Aspect(Scope.Global)]
    public sealed class AspectBridge
    {
        private static readonly ConcurrentDictionary<MethodBase, MethodLevelAspect[]> Kept =
            new ConcurrentDictionary<MethodBase, MethodLevelAspect[]>();

        private static readonly ConditionalWeakTable<object, ConcurrentDictionary<MethodBase, MethodLevelAspect[]>> PerInstance =
            new ConditionalWeakTable<object, ConcurrentDictionary<MethodBase, MethodLevelAspect[]>>();

        [Advice(Kind.Around, Targets = Target.Method | Target.Constructor | Target.Getter | Target.Setter)]
        public object Handle(
            [Argument(Source.Target)] Func<object[], object> target,
            [Argument(Source.Arguments)] object[] arguments,
            [Argument(Source.Triggers)] Attribute[] triggers,
            [Argument(Source.Metadata)] MethodBase method,
            [Argument(Source.Instance)] object instance)
        {
            var aspects = KeptAspects(method, triggers);
            if (instance != null)
            {
                aspects = PerInstance.GetOrCreateValue(instance).GetOrAdd(method, m => CreateInstances(aspects, instance));
            }

            var step = target;
            for (var i = aspects.Length - 1; i >= 0; i--)
            {
                var aspect = aspects[i];
                var inner = step;
                if (aspect is MethodInterceptionAspect)
                {
                    step = args => Intercept((MethodInterceptionAspect)aspect, method, instance, args, inner);
                }
                else if (aspect != null)
                {
                    step = args => Execute(aspect, method, instance, args, inner);
                }
            }

            var result = step(arguments);
            var methodInfo = method as MethodInfo;
            if (result == null && methodInfo != null && methodInfo.ReturnType.IsValueType && methodInfo.ReturnType != typeof(void))
            {
                return Activator.CreateInstance(methodInfo.ReturnType);
            }

            return result;
        }

        /// <summary>
        /// The triggers of the first call become the method's aspects; AspectInjector builds new
        /// triggers for every call, and those are dropped without running their finalizers.
        /// </summary>
        private static MethodLevelAspect[] KeptAspects(MethodBase method, Attribute[] triggers)
        {
            MethodLevelAspect[] aspects;
            lock (Kept)
            {
                if (!Kept.TryGetValue(method, out aspects))
                {
                    aspects = new MethodLevelAspect[triggers.Length];
                    for (var i = 0; i < triggers.Length; i++)
                    {
                        var aspect = triggers[i] as MethodLevelAspect;
                        if (aspect == null || !aspect.CompileTimeValidate(method))
                        {
                            continue;
                        }

                        aspect.CompileTimeInitialize(method, new AspectInfo());
                        aspect.RuntimeInitialize(method);
                        aspects[i] = aspect;
                    }

                    Kept[method] = aspects;
                }
            }

            foreach (var trigger in triggers)
            {
                // By reference: Attribute.Equals compares field values, so a transient trigger
                // could pass for the kept aspect and keep its finalizer.
                if (!aspects.Any(aspect => ReferenceEquals(aspect, trigger)))
                {
                    GC.SuppressFinalize(trigger);
                }
            }

            return aspects;
        }

        private static MethodLevelAspect[] CreateInstances(MethodLevelAspect[] aspects, object instance)
        {
            var copies = (MethodLevelAspect[])aspects.Clone();
            for (var i = 0; i < copies.Length; i++)
            {
                var scoped = copies[i] as IInstanceScopedAspect;
                if (scoped == null)
                {
                    continue;
                }

                var copy = (MethodLevelAspect)scoped.CreateInstance(new AdviceArgs { Instance = instance });
                ImportMembers(copy, instance);
                ((IInstanceScopedAspect)copy).RuntimeInitializeInstance();
                copies[i] = copy;
            }

            return copies;
        }

        private static void ImportMembers(object aspect, object instance)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var field in aspect.GetType().GetFields(flags))
            {
                var import = (ImportMemberAttribute)Attribute.GetCustomAttribute(field, typeof(ImportMemberAttribute));
                if (import == null)
                {
                    continue;
                }

                object member = null;
                if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    member = Delegate.CreateDelegate(field.FieldType, instance, import.MemberName, false, false);
                }
                else
                {
                    var property = instance.GetType().GetProperty(import.MemberName, flags);
                    if (property != null)
                    {
                        member = Activator.CreateInstance(field.FieldType, instance, property);
                    }
                }

                if (member == null && import.IsRequired)
                {
                    throw new InvalidOperationException(string.Format("The type {0} has no member {1} for the aspect {2}.",
                        instance.GetType().Name, import.MemberName, aspect.GetType().Name));
                }

                field.SetValue(aspect, member);
            }
        }

        private static object Intercept(MethodInterceptionAspect aspect, MethodBase method, object instance, object[] arguments, Func<object[], object> inner)
        {
            var args = new MethodInterceptionArgs(inner) { Method = method, Instance = instance, Arguments = arguments };
            aspect.OnInvoke(args);
            return args.ReturnValue;
        }

        private static object Execute(MethodLevelAspect aspect, MethodBase method, object instance, object[] arguments, Func<object[], object> inner)
        {
            var boundary = aspect as OnMethodBoundaryAspect;
            var args = new MethodExecutionArgs { Method = method, Instance = instance, Arguments = arguments };
            try
            {
                if (boundary != null)
                {
                    boundary.OnEntry(args);
                }

                // The body always runs after OnEntry, whatever args.FlowBehavior OnEntry sets,
                // unlike PostSharp, where FlowBehavior.Return set in OnEntry skips the body.
                args.ReturnValue = inner(arguments);
                if (boundary != null)
                {
                    boundary.OnSuccess(args);
                }
            }
            catch (Exception exception)
            {
                args.Exception = exception;
                if (boundary != null)
                {
                    boundary.OnException(args);
                }
                else
                {
                    ((OnExceptionAspect)aspect).OnException(args);
                }

                if (args.FlowBehavior != FlowBehavior.Continue && args.FlowBehavior != FlowBehavior.Return)
                {
                    // Any flow other than Continue or Return rethrows the caught exception, so a
                    // new exception placed in args.Exception with ThrowException is not thrown,
                    // unlike PostSharp, which throws args.Exception in that case.
                    throw;
                }
            }
            finally
            {
                if (boundary != null)
                {
                    boundary.OnExit(args);
                }
            }

            return args.ReturnValue;
        }
    }
}
