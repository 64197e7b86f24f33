/*
 * Message kinds that MefLogger's WriteItem puts at the start of a line.
 */
namespace IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums
{
    public enum MessageTypeEnum
    {
        Information,
        Error
    }
}
