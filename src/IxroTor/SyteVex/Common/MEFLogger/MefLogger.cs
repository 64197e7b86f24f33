/*
 * Exports one ILogger to MEF that writes TraceLogger lines to Trace and all other lines to a
 * single log file. Output paths, per-type file counters and the open writer are shared state,
 * touched only under _sync. A batch runs in this order: SetLoggerOutputPath and
 * SetNumberOfFilesToProcess, then StartStreamWriterLogfile, then WriteItem calls, then
 * EndStreamWriterLogFile. File items written outside that window are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces;

namespace IxroTor.SyteVex.Common.MEFLogger
{
    /// <summary>
    /// TraceLogger items go to System.Diagnostics.Trace; EverNoteDropper items go to the log file
    /// opened by StartStreamWriterLogfile, and are dropped while none is open.
    /// </summary>
    [Export(typeof(ILogger))]
    public class MefLogger : ILogger, ILoggerStreamWriterType
    {
        private readonly object _sync = new object();
        private readonly Dictionary<LoggerTypeEnum, string> _outputPaths = new Dictionary<LoggerTypeEnum, string>();
        private readonly Dictionary<LoggerTypeEnum, int> _filesToProcess = new Dictionary<LoggerTypeEnum, int>();
        private readonly Dictionary<LoggerTypeEnum, int> _filesProcessed = new Dictionary<LoggerTypeEnum, int>();
        private StreamWriter _logFile;

        public void SetLoggerOutputPath(LoggerTypeEnum loggerType, string outputPath)
        {
            lock (_sync)
            {
                // A relative path such as IxroTor lands under the common application data folder;
                // a rooted one, such as a temp folder, is kept.
                _outputPaths[loggerType] = InCommonApplicationData(outputPath);
            }
        }

        public void SetNumberOfFilesToProcess(LoggerTypeEnum loggerType, int numberOfFilesToProcess)
        {
            lock (_sync)
            {
                _filesToProcess[loggerType] = numberOfFilesToProcess;
                // Setting a new count resets the processed counter, so numbering restarts at 1.
                _filesProcessed[loggerType] = 0;
            }
        }

        public void WriteItem(LoggerTypeEnum loggerType, MessageTypeEnum messageType, string message, string traceLoggerOutputPath, string nameSpace)
        {
            // For Error, namespace Tests and message disk full this writes "Error [Tests] disk
            // full".
            Write(loggerType, string.Format("{0} [{1}] {2}", messageType, nameSpace, message));
        }

        public void WriteItem(LoggerTypeEnum loggerType, string message, bool isFileProcessed)
        {
            if (isFileProcessed)
            {
                lock (_sync)
                {
                    int processed, toProcess;
                    _filesProcessed.TryGetValue(loggerType, out processed);
                    _filesToProcess.TryGetValue(loggerType, out toProcess);
                    // Unset counters read as 0: with 2 to process, the first processed item reads
                    // "(1 of 2) ...", and without SetNumberOfFilesToProcess it reads "(1 of 0)
                    // ...".
                    _filesProcessed[loggerType] = ++processed;
                    message = string.Format("({0} of {1}) {2}", processed, toProcess, message);
                }
            }

            Write(loggerType, message);
        }

        /// <summary>
        /// Opens the log file in the EverNoteDropper output path (the IxroTor folder of the common
        /// application data folder when none is set) and writes its header.
        /// </summary>
        public void StartStreamWriterLogfile(string logFileName, string header)
        {
            lock (_sync)
            {
                // Closes any earlier file first, so only one writer is ever open; the nested lock
                // is allowed because Monitor locks are reentrant.
                EndStreamWriterLogFile();
                string folder;
                if (!_outputPaths.TryGetValue(LoggerTypeEnum.EverNoteDropper, out folder))
                {
                    folder = InCommonApplicationData("IxroTor");
                }

                Directory.CreateDirectory(folder);
                int toProcess;
                _filesToProcess.TryGetValue(LoggerTypeEnum.EverNoteDropper, out toProcess);
                // The file is created anew, replacing one of the same name.
                _logFile = new StreamWriter(Path.Combine(folder, logFileName));
                _logFile.WriteLine(header);
                _logFile.WriteLine("Started {0}; files to process: {1}", DateTime.Now, toProcess);
            }
        }

        public void EndStreamWriterLogFile()
        {
            lock (_sync)
            {
                if (_logFile == null)
                {
                    return;
                }

                // Disposing flushes the buffered lines; until then the file may not hold them.
                _logFile.Dispose();
                _logFile = null;
            }
        }

        /// <summary>
        /// A relative path lies under the common application data folder; a rooted one stays.
        /// </summary>
        private static string InCommonApplicationData(string path)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), path);
        }

        private void Write(LoggerTypeEnum loggerType, string line)
        {
            // Every type other than TraceLogger goes to the file, not only EverNoteDropper.
            if (loggerType == LoggerTypeEnum.TraceLogger)
            {
                Trace.WriteLine(line);
                return;
            }

            lock (_sync)
            {
                // Null outside Start and End, so such lines are silently lost.
                if (_logFile != null)
                {
                    _logFile.WriteLine(line);
                }
            }
        }
    }
}
