using System;

namespace IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces
{
    /// <summary>
    /// Composes the logger; disposing it releases the composition.
    /// </summary>
    public interface ILoggerCompositionContainer : IDisposable
    {
        ILogger Logger { get; }
    }
}
