namespace IxroTor.SyteVex.Common.ProgressBarInterface
{
    /// <summary>
    /// How an operation shown in a progress window ended.
    /// </summary>
    public interface IOperationCompletedEventArgs
    {
        bool OperationCancelled { get; }
        bool OperationResult { get; }
    }
}
