using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums;

namespace IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces
{
    public interface ILogger
    {
        /// <summary>
        /// A relative path lies under the common application data folder.
        /// </summary>
        void SetLoggerOutputPath(LoggerTypeEnum loggerType, string outputPath);

        void SetNumberOfFilesToProcess(LoggerTypeEnum loggerType, int numberOfFilesToProcess);

        void WriteItem(LoggerTypeEnum loggerType, MessageTypeEnum messageType, string message, string traceLoggerOutputPath, string nameSpace);

        /// <summary>
        /// isFileProcessed counts the item as one of the files to process.
        /// </summary>
        void WriteItem(LoggerTypeEnum loggerType, string message, bool isFileProcessed);
    }
}
