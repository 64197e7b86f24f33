namespace IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces
{
    /// <summary>
    /// The log file of the EverNoteDropper logger type.
    /// </summary>
    public interface ILoggerStreamWriterType
    {
        void StartStreamWriterLogfile(string logFileName, string header);

        void EndStreamWriterLogFile();
    }
}
