/*
 * Tests Processor's static file helpers against real files in a temporary folder. The helpers
 * covered are opening, saving with progress, counting a tree, chunking and reassembly,
 * compression, XML round trips and bitmap-to-icon conversion. Each test builds its inputs with
 * MakeFile, and Dispose removes the whole folder afterwards. Processor.CompressionType is static
 * state, so the compression theory sets it before every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using IxroTor.SyteVex.Common.FileProcessor;
using IxroTor.SyteVex.Common.FileProcessor.Compression;
using IxroTor.SyteVex.Common.FileProcessor.Enums;
using Xunit;

namespace IxroTor.SyteVex.Tests
{
    /// <summary>
    /// Processor's class-level [OnCatchAllExceptionHandling] sends every exception to an OnException
    /// that names WPF's Brush, which Mono cannot load: these tests take the paths that return
    /// without an exception.
    /// </summary>
    public class FileProcessorTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so the GUID gives each test its own empty
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ProcessorTests_" + Guid.NewGuid().ToString("N"));

        public FileProcessorTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The read-only attribute is cleared from every file first, because a recursive delete
            // can refuse read-only files and leave the folder behind.
            foreach (var file in Directory.GetFiles(_folder, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }

            Directory.Delete(_folder, true);
        }

        private string MakeFile(string name, int length)
        {
            var path = Path.Combine(_folder, name);
            var bytes = new byte[length];
            // Seeding Random with the length makes the contents repeatable, so two files of equal
            // length hold the same bytes.
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void LoadFileOpensWritableFilesForWritingAndDetectsReadOnlyOnes()
        {
            var writable = MakeFile("writable.txt", 10);
            var readOnly = MakeFile("readonly.txt", 10);
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            FileStream stream;
            bool isReadOnly;

            var info = Processor.LoadFile(writable, out stream, out isReadOnly);
            using (stream)
            {
                Assert.Equal(writable, info.FullName);
                Assert.False(isReadOnly);
                Assert.True(stream.CanWrite);
            }

            // The read-only file still opens, but the stream is read-only and isReadOnly reports
            // it.
            Processor.LoadFile(readOnly, out stream, out isReadOnly);
            using (stream)
            {
                Assert.True(isReadOnly);
                Assert.False(stream.CanWrite);
            }
        }

        [Fact]
        public void SaveFileWritesTheStreamAndReportsEachNewPercent()
        {
            // The source is 262144 bytes, and the expected list implies one callback per
            // 32768-byte block with truncated percentages: 32768*100/262144 = 12.5 is reported as
            // 12.
            var source = File.ReadAllBytes(MakeFile("source.bin", 32768 * 8));
            var target = Path.Combine(_folder, "target.bin");
            var percents = new List<int>();

            var saved = Processor.SaveFile(target, source.Length, new MemoryStream(source),
                (percent, done, total) => { percents.Add(percent); return false; });

            Assert.True(saved);
            Assert.Equal(source, File.ReadAllBytes(target));
            Assert.Equal(new[] { 12, 25, 37, 50, 62, 75, 87, 100 }, percents);
        }

        [Fact]
        public void SaveFileStopsOnCancelAndRefusesAReadOnlyTarget()
        {
            var source = new byte[32768 * 4];
            var target = Path.Combine(_folder, "cancelled.bin");
            var calls = 0;

            // Returning true asks to cancel, so the save stops after the first block and reports
            // false with exactly one callback.
            Assert.False(Processor.SaveFile(target, source.Length, new MemoryStream(source), (percent, done, total) => ++calls > 0));
            Assert.Equal(1, calls);

            var readOnly = MakeFile("readonly.bin", 5);
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            // A null callback is accepted, and a read-only target is refused without being
            // truncated, so it keeps its 5 bytes.
            Assert.False(Processor.SaveFile(readOnly, source.Length, new MemoryStream(source), null));
            Assert.Equal(5, new FileInfo(readOnly).Length);
        }

        [Fact]
        public void CountsFilesAndFoldersOfTheWholeTree()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "a", "b"));
            Directory.CreateDirectory(Path.Combine(_folder, "c"));
            MakeFile("top.txt", 1);
            MakeFile(Path.Combine("a", "one.txt"), 1);
            MakeFile(Path.Combine("a", "b", "two.txt"), 1);
            MakeFile(Path.Combine("a", "b", "three.txt"), 1);

            // Both counts include nested entries but not the root: the files are top, one, two and
            // three; the folders are a, a/b and c.
            Assert.Equal(4, Processor.GetFileCount(_folder));
            Assert.Equal(3, Processor.GetDirectoryCount(_folder));
        }

        [Fact]
        public void ChunkCountIncludesTheLastPartialChunk()
        {
            var twelveMegabytes = MakeFile("twelve.bin", 12 * 1024 * 1024);
            var small = MakeFile("small.bin", 100);

            Assert.Equal(12 * 1024 * 1024, Processor.GetFileLength(twelveMegabytes));
            Assert.Equal(3, Processor.CalculateFileChunkQuantity(twelveMegabytes));
            // A 100-byte file still yields one chunk, so a partial chunk counts as a whole one.
            Assert.Equal(1, Processor.CalculateFileChunkQuantity(small));
        }

        [Fact]
        public void SplitIntoChunksAndReassembleGivesTheSourceBack()
        {
            var source = MakeFile("big.bin", 12 * 1024 * 1024);

            // Count() enumerates the lazy sequence so every chunk is written; the assertion below
            // expects one item more than the chunk count, the .chd header.
            var written = Processor.LoadFileInChunks(source).Count();
            // Reassembly reads the header and writes the result into an AssemblyTest subfolder
            // beside the source.
            Processor.AssembleFileFromChunks(source + ".chd");
            // The header file is closed again.
            File.Open(source + ".chd", FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

            Assert.Equal(Processor.CalculateFileChunkQuantity(source) + 1, written);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(_folder, "AssemblyTest", "big.bin")));
        }

        [Theory]
        [InlineData(CompressionTypeEnum.MicrosoftGZipStream, ".gz")]
        [InlineData(CompressionTypeEnum.DotNetZip, ".zip")]
        public void CompressedFilesAreRestoredWhole(CompressionTypeEnum compressionType, string extension)
        {
            // A GUID in the name keeps outputs apart, because they land in a shared temp folder
            // that Dispose does not clean.
            var source = MakeFile("notes" + Guid.NewGuid().ToString("N") + ".txt", 70000);
            Processor.CompressionType = compressionType;
            FileStream compressedStream;

            var compressed = Processor.CompressFile(source, out compressedStream);
            // The compressed file is closed before Decompress so that it can open it.
            compressedStream.Dispose();
            var restored = new CompressionTools().Decompress(compressed);

            Assert.Equal(extension, compressed.Extension);
            Assert.Equal(Path.Combine(Path.GetTempPath(), "IxroTor"), compressed.DirectoryName);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(restored.FullName));
            // Both outputs live outside _folder, so they are deleted here.
            File.Delete(compressed.FullName);
            File.Delete(restored.FullName);
        }

        /// <summary>
        /// XmlSerializer needs a public type with public members, hence a public nested class with
        /// public fields.
        /// </summary>
        public class Note
        {
            public string Title;
            public int Pages;
        }

        [Fact]
        public void ObjectsRoundTripThroughXmlAndAMissingFileGivesFalse()
        {
            Note loaded;

            // The "xml" subfolder does not exist yet; the load below only succeeds if saving
            // creates it.
            Processor.SaveXmlSerializedStream(new Note { Title = "Trip", Pages = 3 }, "note.xml", Path.Combine(_folder, "xml"));

            Assert.True(Processor.LoadXmlSerializedStream("note.xml", Path.Combine(_folder, "xml"), out loaded));
            Assert.Equal("Trip", loaded.Title);
            Assert.Equal(3, loaded.Pages);
            // A missing file yields false and sets the out value to null.
            Assert.False(Processor.LoadXmlSerializedStream("absent.xml", _folder, out loaded));
            Assert.Null(loaded);
        }

        [Fact]
        public void DictionariesRoundTripThroughXml()
        {
            var tracker = new Dictionary<string, string> { { "a.txt", "a.txt" }, { "b.txt", "b.txt" } };
            Dictionary<string, string> loaded;

            // The type arguments name the dictionary type, then its key and value types.
            Assert.True(Processor.SaveDictionaryXmlSerializedStream<Dictionary<string, string>, string, string>(tracker, "Tracker.xml", _folder));
            Assert.True(Processor.LoadDictionaryXmlSerializedStream<Dictionary<string, string>, string, string>("Tracker.xml", _folder, out loaded));

            Assert.Equal(tracker, loaded);
            Assert.False(Processor.LoadDictionaryXmlSerializedStream<Dictionary<string, string>, string, string>("Absent.xml", _folder, out loaded));
        }

        [Fact]
        public void BitmapIsConvertedToAnIconInMyPictures()
        {
            // The pictures folder is pointed at _folder, where the bitmap is saved and the icon is
            // expected.
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", _folder);
            using (var bitmap = new Bitmap(16, 16))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Red);
                }

                bitmap.Save(Path.Combine(_folder, "logo.bmp"));
            }

            // Only the file name is given; the converter resolves it in the pictures folder and
            // writes logo.ico next to it.
            Processor.BitmapToIconConverter("logo.bmp");

            using (var icon = new Icon(Path.Combine(_folder, "logo.ico")))
            {
                // Checking the centre pixel shows that the red fill survived the conversion.
                Assert.Equal(Color.Red.ToArgb(), icon.ToBitmap().GetPixel(8, 8).ToArgb());
            }
        }
    }
}
