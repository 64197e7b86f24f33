using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;
using IxroTor.SyteVex.Common.FileProcessor.Compression;
using IxroTor.SyteVex.Common.FileProcessor.Delegates;
using IxroTor.SyteVex.Common.FileProcessor.Enums;
using IxroTor.SyteVex.Common.FileProcessor.Interfaces;
using IxroTor.SyteVex.Common.FileProcessor.Structs;
using IxroTor.SyteVex.Common.LogWinEvents;

namespace IxroTor.SyteVex.Common.FileProcessor
{
	/// <summary>
	/// Processing helper class.
	/// </summary>
	[OnCatchAllExceptionHandling]
	public static class Processor
	{
		/// <summary>
		/// Default chunk size (5 MB) used when splitting files into chunks.
		/// </summary>
		public const int ChunkSize = (1024 * 1024) * 5;

		/// <summary>
		/// Underlying ICompressionTools property (CompressionTools).
		/// </summary>
		private static readonly ICompressionTools CompressionTools;

		/// <summary>
		/// <para>Gets or sets the compression type used in the compression methods.  Defaults to DotNetZip compression library.</para>
		/// <para>To use built-in Zip, set this to CompressionTypeEnum.BuiltIn.</para>
		/// </summary>
		public static CompressionTypeEnum CompressionType
		{
			// With no tools instance the type reports DotNetZip, and setting it does nothing.
			get { return CompressionTools == null ? CompressionTypeEnum.DotNetZip : CompressionTools.CompressionType; }
			set { if (CompressionTools != null) CompressionTools.CompressionType = value; }
		}

		/// <summary>
		/// Initializes static members of the <see cref="Processor"/> class.
		/// </summary>
		static Processor()
		{
			// Built once in the static constructor, so every compression call shares this one
			// instance and its CompressionType.
			CompressionTools = new CompressionTools();

			// initialize event log info
			LogWinEventsHelper.LogSourceName = "ICLWebService";
		}

		/// <summary>
		/// Loads the file.  Returns FileInfo and opens a FileStream in read only mode to avoid locking system out of file.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="fileStream">The file stream.</param>
		/// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
		/// <returns></returns>
		public static FileInfo LoadFile(string filePath, out FileStream fileStream, out bool isReadOnly)
		{
			try
			{
				// A writable file is opened for read and write so it can be updated; otherwise
				// only read access is asked for, which a read-only file allows.
				if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
				{
					// ok to open write version because we are allowed to update the document
					fileStream = new FileStream(filePath, FileMode.Open);
					isReadOnly = false;
					return new FileInfo(filePath);
				}

				// open in read only mode to not lock file
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				isReadOnly = true;
				return new FileInfo(filePath);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Saves the file.
		/// </summary>
		/// <param name="filePath">The Full path and file name of file.</param>
		/// <param name="fileSize">The size of the file.</param>
		/// <param name="fileStream">The file stream.</param>
		/// <param name="progressData">a delegate that reports progress of the incremental building of the data file, ex: Restore operation.</param>
		/// <returns>
		/// <c>true</c> if file has been saved successfully, else <c>false</c> and an exception was thrown (see log).
		/// </returns>
		public static bool SaveFile(string filePath, long fileSize, Stream fileStream, OperationProgressData progressData)
		{
			try
			{
				// A read-only target is refused rather than overwritten, and a false return tells
				// the caller nothing was written.
				if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// log the event
					LogWinEventsHelper.LogWarningMessage(@"The file '" + filePath + @"' is Read-Only.  Restore Operation canceled.");
					return false;
				}
			}
			catch (FileNotFoundException ex)
			{
				// WARNING: The file is first created after doing a File.GetAttributes on it, so we signal it doesn't exist yet.
				LogWinEventsHelper.LogInformationMessage(string.Format(@"Processor classes 'SaveFile' method threw the 'FileNotFound' exception. {0}", ex.Message));
			}

			// FileMode.Create truncates an existing file, so a shorter restore leaves no old
			// trailing bytes.
			using (var writeStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
			{
				var buffer = new byte[32768];
				int bytesRead;
				long totalBytesRead = 0;
				var lastPct = 0;
				do
				{
					bytesRead = fileStream.Read(buffer, 0, buffer.Length);
					writeStream.Write(buffer, 0, bytesRead);

					totalBytesRead += bytesRead;
					// Percent is worked out against the caller's fileSize, not the stream, so
					// 16384 of 65536 bytes gives 25. A fileSize of zero makes the division give
					// infinity or NaN.
					var thisPct = (float)totalBytesRead / fileSize;
					var newPct = (int)(thisPct * 100f);
					// Progress is reported only when the whole percent changes, so at most about
					// one call per percent rather than one per 32 KB buffer.
					if (newPct != lastPct)
					{
						lastPct = newPct;
					}
					else
					{
						// Continue in a do-while still tests bytesRead > 0, so a skipped report
						// does not end the loop early, and the final zero-byte read still leaves
						// it.
						continue;
					}

					// A true return from the delegate means cancel; the partly written file is
					// left on disk, and false is returned.
					if (progressData != null && progressData((int)(thisPct * 100f), totalBytesRead, fileSize))
					{
						// user hit Cancel
						LogWinEventsHelper.LogWarningMessage(@"SaveFile method, in 'Processor' class, received Cancel request.  Operation aborted.");
						return false;
					}
				} while (bytesRead > 0);
				writeStream.Flush();
			}

			return true;
		}

		/// <summary>
		/// Gets the file count.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <returns></returns>
		public static int GetFileCount(string directory)
		{
			if (string.IsNullOrEmpty(directory)) throw new ArgumentNullException("directory");
			var count = 0;

			// recursive call to computer count of all files inside directory and its subdirs's
			foreach (string fsentry in Directory.EnumerateDirectories(directory).ToArray())
			{
				if (!string.IsNullOrEmpty(fsentry))
				{
					count += GetFileCount(fsentry);
				}
			}

			// add count of files in this directory
			count += Directory.EnumerateFiles(directory).Count();

			return count;
		}

		/// <summary>
		/// Gets the directory count.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <returns></returns>
		public static int GetDirectoryCount(string directory)
		{
			if (string.IsNullOrEmpty(directory)) throw new ArgumentNullException("directory");
			var subCount = 0;
			var dirs = Directory.EnumerateDirectories(directory).ToArray();
			// Counts direct subfolders here and adds each subfolder's own count below, so the
			// starting folder is not counted.
			var count = dirs.Length;

			// recursive call to computer count of all directories inside directory and its subdirs's
			foreach (string fsentry in dirs)
			{
				if (!string.IsNullOrEmpty(fsentry))
				{
					subCount += GetDirectoryCount(fsentry);
				}
			}

			return count + subCount;
		}

		/// <summary>
		/// Gets the length of the file.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns></returns>
		public static long GetFileLength(string filePath)
		{
			long length;

			using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				length = fileStream.Length;
			}

			return length;
		}

		/// <summary>
		/// Calculates the chunk quantity for given file.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns></returns>
		public static long CalculateFileChunkQuantity(string filePath)
		{
			var filesize = GetFileLength(filePath);
			var chunkQty = (filesize + ChunkSize - 1) / ChunkSize;
			return chunkQty;
		}

		/// <summary>
		/// Loads the file in chunks.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		public static IEnumerable<FileStream> LoadFileInChunks(string filePath)
		{
			using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				byte[] arr = new byte[ChunkSize];
				int i = 0;
				int toRead;
				int read;
				// Loops while input remains, so an empty file writes no chunk files and leaves i
				// at 0; only the .chd header is then written.
				while (fs.Position < fs.Length)
				{
					i++; // count number of whole chunks
					using (var writeFs = new FileStream(filePath + "." + i, FileMode.Create))
					{
						// The last chunk is cut to the bytes left, so a 12 MB file gives chunks of
						// 5, 5 and 2 MB, named .1, .2 and .3.
						toRead = (int)((fs.Length - fs.Position) > ChunkSize ? ChunkSize : (fs.Length - fs.Position));
						read = fs.Read(arr, 0, toRead);
						writeFs.Write(arr, 0, read);
						// Each chunk stream is yielded before the using block disposes it, so a
						// caller gets an open stream only until it asks for the next item; the
						// file is written only as the sequence is enumerated.
						yield return writeFs;
					}
				}

				using (var writeFs2 = new FileStream(filePath + ".chd", FileMode.Create))
				{
					using (BinaryWriter bw = new BinaryWriter(writeFs2))
					{
						// Header layout, in this order: chunk size (int), chunk count (int),
						// source length (long), then the length-prefixed file name.
						// AssembleFileFromChunks reads the first two fields in the same order.
						bw.Write(ChunkSize);
						bw.Write(i);
						bw.Write(fs.Length);
						var fileInfo = new FileInfo(filePath);
						string filename = fileInfo.Name;
						bw.Write(filename);
						// The header stream is also yielded, so the sequence holds the chunk count
						// plus one item.
						yield return writeFs2;
					}
				}
			}
		}

		/// <summary>
		/// Assembles the file from chunks.
		/// </summary>
		/// <param name="filePath">The file path (chunk header file).</param>
		/// <exception cref="System.InvalidOperationException">Given file is not the proper '.chd' header file; unable to assembly file.</exception>
		public static void AssembleFileFromChunks(string filePath)
		{
			try
			{
				// grab basic info
				var fileinfo = new FileInfo(filePath);
				if (fileinfo.Extension != ".chd")
				{
					throw new InvalidOperationException("Given file is not the proper '.chd' header file; unable to assembly file.");
				}

				// Taking the name without the .chd extension gives the original file name, and the
				// chunk files are that name plus ".N" in the same folder.
				var filename = Path.GetFileNameWithoutExtension(fileinfo.FullName);
				var filenamePath = Path.Combine(fileinfo.DirectoryName, filename ?? string.Empty);
				var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				var br = new BinaryReader(fs);
				var chunkSize = br.ReadInt32();
				var chunkQty = br.ReadInt32();
				// Closing the reader closes the header file too.
				br.Close();

				// for testing, don't write in same location
				var outputFilePath = Path.Combine(fileinfo.DirectoryName + @"\AssemblyTest\", filename ?? string.Empty);

				byte[] arr = new byte[chunkSize];

				Directory.CreateDirectory(Path.GetDirectoryName(outputFilePath));
				using (FileStream fileOut = new FileStream(outputFilePath, FileMode.Create))
				{
					// Chunk files are numbered from 1, so the loop runs 1 to chunkQty inclusive,
					// matching the names LoadFileInChunks writes.
					for (int a = 1; a < (chunkQty + 1); a++)
					{
						using (FileStream fileIn = new FileStream((filenamePath + "." + a),
														FileMode.Open, FileAccess.Read))
						{
							// Each chunk is read whole into a buffer sized from the header's chunk
							// size, so a chunk file larger than that size cannot fit in arr.
							int toRead = (int)fileIn.Length;
							int read = fileIn.Read(arr, 0, toRead);
							fileOut.Write(arr, 0, read);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Compresses the file.
		/// </summary>
		/// <param name="filePath">The .net file info.</param>
		public static void CompressFile(string filePath)
		{
			try
			{
				var fileInfo = new FileInfo(filePath);
				CompressionTools.Compress(fileInfo);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Compresses the file.
		/// </summary>
		/// <param name="filePath">The .net file info.</param>
		/// <param name="compressedStream">The compressed memory stream.</param>
		/// <returns>A compressed file of given type stored inside IxroTor folder in user's temp folder.</returns>
		public static FileInfo CompressFile(string filePath, out FileStream compressedStream)
		{
			try
			{
				var fileInfo = new FileInfo(filePath);
				return CompressionTools.Compress(fileInfo, out compressedStream);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		internal static byte[] ReadFully(Stream stream, int initialLength)
		{
			// If we've been passed an unhelpful initial length, just
			// use 32K.
			if (initialLength < 1)
			{
				initialLength = 32768;
			}

			byte[] buffer = new byte[initialLength];
			int read = 0;

			int chunk;
			// Fills the buffer until Read returns 0; a read that fills it exactly is checked with
			// one more ReadByte before growing.
			while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
			{
				read += chunk;

				// If we've reached the end of our buffer, check to see if there's
				// any more information
				if (read == buffer.Length)
				{
					int nextByte = stream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte == -1)
					{
						return buffer;
					}

					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length * 2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[read] = (byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}
			// Buffer is now too big. Shrink it.
			byte[] returnBuffer = new byte[read];
			Array.Copy(buffer, returnBuffer, read);

			return returnBuffer;
		}

		/// <summary>
		/// Saves the dictionary xml serialized stream as a series of files for Keys and Values.
		/// </summary>
		/// <typeparam name="TDictionary">The type of the dictionary.</typeparam>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="dictionary">The dictionary.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="locationPath">The location path.</param>
		/// <returns><c>true</c> if it can, <c>false</c> if it can't.</returns>
		public static bool SaveDictionaryXmlSerializedStream<TDictionary, TKey, TValue>(TDictionary dictionary, string fileName, string locationPath)
			where TDictionary : IDictionary<TKey, TValue>
		{
			if (dictionary == null) throw new ArgumentNullException("dictionary");
			if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException("fileName");
			if (string.IsNullOrEmpty(locationPath)) throw new ArgumentNullException("locationPath");

			// Keys and values go to two separate lists; the loader pairs them again by index,
			// which relies on Keys and Values enumerating in the same order.
			var keysList = new List<XmlDictionaryKey<TKey>>(dictionary.Count);
			foreach (var key in dictionary.Keys)
			{
				keysList.Add(new XmlDictionaryKey<TKey>() { Key = key });
			}

			var valuesList = new List<XmlDictionaryValue<TValue>>(dictionary.Count);
			foreach (var value in dictionary.Values)
			{
				valuesList.Add(new XmlDictionaryValue<TValue>() { Value = value });
			}

			var fileNameCore = Path.GetFileNameWithoutExtension(fileName);
			// Files are named from the name without extension, so "data.xml" in a folder gives
			// data_keys.xml and data_values.xml there.
			var fullKeysFileName = Path.Combine(locationPath, string.Format(@"{0}_keys.xml", fileNameCore));
			var fullValuesFileName = Path.Combine(locationPath, string.Format(@"{0}_values.xml", fileNameCore));

			SaveXmlSerializedStream(keysList, fullKeysFileName);
			SaveXmlSerializedStream(valuesList, fullValuesFileName);

			return true;
		}

		/// <summary>
		/// Loads the dictionary xml serialized stream into a dictionary of TDictionary.
		/// </summary>
		/// <typeparam name="TDictionary">The type of the dictionary.</typeparam>
		/// <typeparam name="TKey">The type of the key.</typeparam>
		/// <typeparam name="TValue">The type of the value.</typeparam>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="locationPath">The location path.</param>
		/// <param name="dictionary">The dictionary.</param>
		/// <returns><c>true</c> if it can, <c>false</c> if it can't.</returns>
		public static bool LoadDictionaryXmlSerializedStream<TDictionary, TKey, TValue>(string fileName, string locationPath, out TDictionary dictionary)
			where TDictionary : IDictionary<TKey, TValue>, new()
		{
			dictionary = default(TDictionary);

			var fileNameCore = Path.GetFileNameWithoutExtension(fileName);
			List<XmlDictionaryKey<TKey>> keys;
			if (!LoadXmlSerializedStream<List<XmlDictionaryKey<TKey>>>(fileNameCore + "_keys.xml", locationPath, out keys))
				return false;

			List<XmlDictionaryValue<TValue>> values;
			if (!LoadXmlSerializedStream<List<XmlDictionaryValue<TValue>>>(fileNameCore + "_values.xml", locationPath, out values))
				return false;

			dictionary = new TDictionary();
			for (var i = 0; i < keys.Count; i++)
			{
				// Keys and values are matched by position, so both files must hold lists of the
				// same length; Add throws on a repeated key.
				var key = keys[i];
				var value = values[i];
				dictionary.Add(key.Key, value.Value);
			}

			return true;
		}

		/// <summary>
		/// Saves the XML serialized stream to the file system.
		/// </summary>
		/// <typeparam name="T">Type of the object.</typeparam>
		/// <param name="data">The data.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="locationPath">The location path.</param>
		public static void SaveXmlSerializedStream<T>(T data, string fileName, string locationPath)
		{
			try
			{
				// check if directory exist
				if (!Directory.Exists(locationPath))
				{
					Directory.CreateDirectory(locationPath);
				}

				// full path name
				var fullPathName = Path.Combine(locationPath, fileName);

				using (var stream = File.Open(fullPathName, FileMode.Create))
				{
					var serializer = new XmlSerializer(typeof(T));
					serializer.Serialize(stream, data);
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Saves the XML serialized stream to the file system using full path.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="data">The data.</param>
		/// <param name="fullPathName">Full path and name of the file, plus file extension.</param>
		public static void SaveXmlSerializedStream<T>(T data, string fullPathName)
		{
			try
			{
				// check if directory exist
				CheckDirectoryExistWithFullPath(fullPathName);

				using (var stream = File.Open(fullPathName, FileMode.Create))
				{
					var serializer = new XmlSerializer(typeof(T));
					serializer.Serialize(stream, data);
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Loads the XML serialized stream from the file system.
		/// </summary>
		/// <typeparam name="T">Type of the object.</typeparam>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="locationPath">The location path.</param>
		/// <param name="data">The data.</param>
		/// <returns>
		///   <c>true</c> if it can, <c>false</c> if it can't.
		/// </returns>
		public static bool LoadXmlSerializedStream<T>(string fileName, string locationPath, out T data)
		{
			try
			{
				data = default(T);

				// Any failure to find, open or deserialize the file returns false with data left
				// at its default.
				try
				{
					var fullPathName = Path.Combine(locationPath, fileName);

					// A missing file returns false rather than throwing, so callers must check the
					// result before using data.
					if (File.Exists(fullPathName) == false)
					{
						return false;
					}

					using (var stream = File.Open(fullPathName, FileMode.Open))
					{
						var serializer = new XmlSerializer(typeof(T));
						data = (T)serializer.Deserialize(stream);
					}
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Loads the XML serialized stream from the file system from full path.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="fullPathName">Full path and name of the file, plus file extension.</param>
		/// <param name="data">The data.</param>
		/// <returns>
		///   <c>true</c> if it can, <c>false</c> if it can't.
		/// </returns>
		public static bool LoadXmlSerializedStream<T>(string fullPathName, out T data)
		{
			try
			{

				data = default(T);

				try
				{
					if (File.Exists(fullPathName) == false)
					{
						return false;
					}

					using (var stream = File.Open(fullPathName, FileMode.Open))
					{
						var serializer = new XmlSerializer(typeof(T));
						data = (T)serializer.Deserialize(stream);
					}
				}
				catch (Exception)
				{
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Converts the given .bmp file to .ico and saves same to MyPictures folder (C:\Documents and Settings\Username\My Documents\My Pictures).
		/// </summary>
		/// <param name="bmpfileName">Name of the .bmp file.</param>
		/// <exception cref="System.InvalidOperationException">Bitmap given is unable to convert to an Icon.</exception>
		public static void BitmapToIconConverter(string bmpfileName)
		{
			try
			{
				if (string.IsNullOrEmpty(bmpfileName))
				{
					throw new ArgumentNullException("bmpfileName", "You MUST provide some .bmp file name located in the MyPictures folder.");
				}
				// The icon keeps the bitmap's base name, so "logo.bmp" becomes "logo.ico" in the
				// same MyPictures folder.
				var newfilename = string.Format(@"{0}.ico", Path.GetFileNameWithoutExtension(bmpfileName));
				var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
				var fullPathName = Path.Combine(myPictures, bmpfileName);
				var newFullPathName = Path.Combine(myPictures, newfilename);
				// The icon is made from the bitmap's own image; a missing file throws here, before
				// the null check is reached.
				Icon iconBmp;
				using (var bitmap = new Bitmap(fullPathName))
				{
					iconBmp = Icon.FromHandle(bitmap.GetHicon());
				}

				if (iconBmp == null)
				{
					throw new InvalidOperationException("Bitmap given is unable to convert to an Icon.");
				}

				using (var stream = new FileStream(newFullPathName, FileMode.Create))
				{
					iconBmp.Save(stream);
				}
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		#region Helpers

		/// <summary>
		/// Checks the directory exist with full path.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		private static void CheckDirectoryExistWithFullPath(string directoryPath)
		{
			// The argument is a full file path; if that path is not an existing folder, its parent
			// folder is created, and CreateDirectory makes every missing level.
			if (Directory.Exists(directoryPath))
			{
				return;
			}

			// create the directory/(ies)
			var fileInfo = new FileInfo(directoryPath);
			Directory.CreateDirectory(fileInfo.DirectoryName);
		}

		#endregion
	}
}
