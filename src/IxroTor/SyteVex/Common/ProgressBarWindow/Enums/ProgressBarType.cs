/*
 * Two progress bar kinds to choose from: StandardDualBar and MiniSingleBar.
 */
namespace IxroTor.SyteVex.Common.ProgressBarWindow.Enums
{
    public enum ProgressBarType
    {
        StandardDualBar,
        MiniSingleBar,
    };
}
