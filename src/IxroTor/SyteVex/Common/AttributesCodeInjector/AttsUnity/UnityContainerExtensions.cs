using System;
using Unity;

namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity
{
    /// <summary>
    /// UnityContainer implements Resolve(Type, string) only for IUnityContainer; this gives the
    /// calls here that form.
    /// </summary>
    internal static class UnityContainerExtensions
    {
        public static object Resolve(this UnityContainer container, Type type, string name)
        {
            return ((IUnityContainer)container).Resolve(type, name);
        }
    }
}
