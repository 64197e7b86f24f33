namespace IxroTor.SyteVex.Common.AttributesCodeInjector.AttsProgressBar
{
    /// <summary>
    /// Which numbers the progress window shows.
    /// </summary>
    public enum ProgressBarNumberEnum
    {
        TotalFilesOnly
    }
}
