using System;

namespace IxroTor.SyteVex.Common.FileProcessor.Delegates
{
    /// <summary>
    /// Delegate method for obtaining status of file operations
    /// </summary>
    /// <param name="percentDone">status percentage complete</param>
    /// <param name="bytesCompleted">number of bytes completed</param>
    /// <param name="bytesTotal">size of the file, hence total bytes to complete</param>
    public delegate bool OperationProgressData(int percentDone, long bytesCompleted, long bytesTotal);

}
