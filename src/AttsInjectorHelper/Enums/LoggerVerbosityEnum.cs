/*
 * Bit flags choosing which logging events run; LogEntry | LogExceptions combines to 9.
 */
using System;

namespace AttsInjectorHelper.Enums
{
    [Flags]
    public enum LoggerVerbosityEnum
    {
        Off = 0,
        LogEntry = 1,
        LogExit = 2,
        LogSuccess = 4,
        LogExceptions = 8
    }
}
