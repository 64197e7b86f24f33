namespace IxroTor.SyteVex.Common.ProgressBarInterface
{
    /// <summary>
    /// A small progress window that is shown while a method runs.
    /// </summary>
    public interface IMiniProgressBar
    {
        void SetHeaderText(string text);
        void ShowWindow();
        void HideWindow();
    }
}
