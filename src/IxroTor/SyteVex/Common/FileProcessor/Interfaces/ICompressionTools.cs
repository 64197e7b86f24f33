using System.IO;
using IxroTor.SyteVex.Common.FileProcessor.Enums;

namespace IxroTor.SyteVex.Common.FileProcessor.Interfaces
{
    /// <summary>
    /// Provies an extensible, plugin-able interface to allow for other types of compression/decompression
    /// services that are not dependent on System.IO.Compression, which has some limitations of its own.
    /// The goal here is to allow clients of this assembly to select the type of compression algorithm they
    /// would like to use. 
    /// </summary>
    interface ICompressionTools
    {
        /// <summary>
        /// Returns the FileInfo of the compressed output rather than the input file.
        /// </summary>
        System.IO.FileInfo Compress(FileInfo fi);

        /// <summary>
        /// Returns the FileInfo of the restored file produced from the compressed input.
        /// </summary>
        System.IO.FileInfo Decompress(FileInfo fi);

        /// <summary>
        /// Also hands back the compressed stream through an out parameter, so the caller must
        /// dispose it.
        /// </summary>
        System.IO.FileInfo Compress(FileInfo fi, out FileStream compressedStream);
        CompressionTypeEnum CompressionType { get; set; }
    }
}
