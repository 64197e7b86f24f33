/*
 * Packs a single file into the IxroTor folder under the user's temp folder, as a .gz made with
 * GZipStream or a .zip made with DotNetZip, chosen by CompressionType. Decompress unpacks such an
 * archive next to where it lies and picks the format by extension alone, not by CompressionType.
 */
using System.IO;
using System.IO.Compression;
using ZipFile = Ionic.Zip.ZipFile;
using Ionic.Zip;
using IxroTor.SyteVex.Common.FileProcessor.Enums;
using IxroTor.SyteVex.Common.FileProcessor.Interfaces;

namespace IxroTor.SyteVex.Common.FileProcessor.Compression
{
    /// <summary>
    /// Compresses a file into the IxroTor folder of the user's temp folder, with the built-in
    /// GZipStream (.gz) or with DotNetZip (.zip), and restores it again.
    /// </summary>
    public class CompressionTools : ICompressionTools
    {
        public CompressionTools()
        {
            // DotNetZip is the default; only MicrosoftGZipStream selects gzip, and every other
            // value takes the zip path.
            CompressionType = CompressionTypeEnum.DotNetZip;
        }

        public CompressionTypeEnum CompressionType { get; set; }

        public FileInfo Compress(FileInfo fi)
        {
            // CreateDirectory also returns an existing folder, so repeated calls share it.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "IxroTor")).FullName;
            if (CompressionType == CompressionTypeEnum.MicrosoftGZipStream)
            {
                // report.txt becomes report.txt.gz; File.Create overwrites an older archive of
                // that name.
                var gzipPath = Path.Combine(folder, fi.Name + ".gz");
                using (var input = fi.OpenRead())
                using (var output = File.Create(gzipPath))
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    input.CopyTo(gzip);
                }

                return new FileInfo(gzipPath);
            }

            var zipPath = Path.Combine(folder, fi.Name + ".zip");
            using (var zip = new ZipFile())
            {
                // An empty directory path puts the entry at the archive root, so Decompress
                // extracts it straight into the archive's folder.
                zip.AddFile(fi.FullName, string.Empty);
                zip.Save(zipPath);
            }

            return new FileInfo(zipPath);
        }

        public FileInfo Compress(FileInfo fi, out FileStream compressedStream)
        {
            var compressed = Compress(fi);
            // The caller owns this open stream and must dispose it to release the file.
            compressedStream = compressed.OpenRead();
            return compressed;
        }

        /// <summary>
        /// Restores the original file beside the compressed one; the type is told by the extension.
        /// </summary>
        public FileInfo Decompress(FileInfo fi)
        {
            // The comparison is case-sensitive, so "a.GZ" is treated as a zip.
            if (fi.Extension == ".gz")
            {
                // report.txt.gz is restored as report.txt in the same folder, overwriting any file
                // there.
                var restoredPath = Path.Combine(fi.DirectoryName, Path.GetFileNameWithoutExtension(fi.Name));
                using (var input = fi.OpenRead())
                using (var gzip = new GZipStream(input, CompressionMode.Decompress))
                using (var output = File.Create(restoredPath))
                {
                    gzip.CopyTo(output);
                }

                return new FileInfo(restoredPath);
            }

            using (var zip = ZipFile.Read(fi.FullName))
            {
                string restoredName = null;
                // restoredName ends as the last entry's name; an archive with no entries leaves it
                // null, and Path.Combine then throws ArgumentNullException.
                foreach (var entry in zip)
                {
                    entry.Extract(fi.DirectoryName, ExtractExistingFileAction.OverwriteSilently);
                    restoredName = entry.FileName;
                }

                return new FileInfo(Path.Combine(fi.DirectoryName, restoredName));
            }
        }
    }
}
