namespace IxroTor.SyteVex.Common.FileProcessor.Enums
{
    /// <summary>
    /// Selects which compression method a compression tool uses; the interface exposes it through
    /// CompressionType.
    /// </summary>
    public enum CompressionTypeEnum
    {
        //use built-in .net gzip.
        MicrosoftGZipStream,
        //use third-party DotNetZip library.
        DotNetZip
    }

}
