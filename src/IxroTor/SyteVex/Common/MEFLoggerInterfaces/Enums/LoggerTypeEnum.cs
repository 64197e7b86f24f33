namespace IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums
{
    /// <summary>
    /// Where an item goes: the EverNote Dropper's log file or System.Diagnostics.Trace.
    /// </summary>
    public enum LoggerTypeEnum
    {
        EverNoteDropper,
        TraceLogger
    }
}
