/*
 * Marker attribute carrying no data; OnMefLoggerAttribute.CompileTimeValidate finds it on a method
 * and then leaves that method unlogged.
 */
using System;
using PostSharp.Extensibility;

namespace IxroTor.SyteVex.Common.AttsInjectorHelper
{
    [MulticastAttributeUsage(MulticastTargets.Method)]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class DoNotUseLoggerAttribute : Attribute
    {
        public DoNotUseLoggerAttribute()
        {

        }
    }
}
