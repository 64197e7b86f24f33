/*
 * Builds a MEF container over this assembly and composes itself, which fills Logger with the
 * assembly's ILogger export; the logger lives until Dispose releases the container.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces;

namespace IxroTor.SyteVex.Common.MEFLogger
{
    /// <summary>
    /// Composes the logger exported in this assembly through MEF.
    /// </summary>
    public class LoggerCompositionContainer : ILoggerCompositionContainer
    {
        private readonly CompositionContainer _container;

        public LoggerCompositionContainer()
        {
            _container = new CompositionContainer(new AssemblyCatalog(typeof(LoggerCompositionContainer).Assembly));
            // Throws when the assembly exports no ILogger, or more than one.
            _container.ComposeParts(this);
        }

        [Import(typeof(ILogger))]
        public ILogger Logger { get; private set; }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
