/* ***********************************************
 * This is the EverNote Dropper version of IxroTor.
 * It will look at the contents of My Documents \ [EverNote source folder],
 * and copy the contents of that directory, and all subdirectories,
 * to My Documents \ [EverNote drop folder].  Files already copied are remembered
 * in the tracker data and skipped on the next sync.
 * ***********************************************
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsProgressBar;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading;
using IxroTor.SyteVex.Common.AttsInjectorHelper;
using IxroTor.SyteVex.Common.Extensions;
using IxroTor.SyteVex.Common.FileProcessor;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces;
using IxroTor.SyteVex.Utilities.EverNoteDropper.Properties;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Threading.Tasks;

namespace IxroTor.SyteVex.Utilities.EverNoteDropper
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// All paths are static fields set in the constructor and read by the static sync methods,
        /// and each ends in a backslash so file or folder names can be appended directly.
        /// </summary>
        private static string _everNoteTrackerPath;
        private static string _everNoteDropPath;
        private static string _everNoteSourcePath;
        private static string _dropperLogPath;
        private static string _myDocPath;
        /// <summary>
        /// Holds the source files already copied, keyed by full source path with the same path as
        /// value. It is filled from TrackerDictionary.xml at startup, grows during a sync, and is
        /// written back only after a sync returns true. Because keys are full paths, renaming the
        /// source folder makes every file in it count as new.
        /// </summary>
        private static readonly Dictionary<string, string> EverNoteTrackerDictionary = new Dictionary<string, string>();
        /// <summary>
        /// One results window is made per main window and reused: each sync hides and clears it,
        /// adds a line per file, and shows it again when the sync returns true.
        /// </summary>
        private static RsltWindow _resultsWindow;

        /// <summary>
        /// Falls back to "EverNote Source" when the text box is empty, so an empty box still yields
        /// a folder under My Documents.
        /// </summary>
        public string EverNoteSourceFolderName
        {
            [OnMefLogger]
            [GuiThread(DispatcherPriority.Normal)]
            get { return string.IsNullOrEmpty(txtEverNoteSourceFolder.Text) ? "EverNote Source" : txtEverNoteSourceFolder.Text; }
        }

        /// <summary>
        /// Same fallback as the source name, with "EverNote DropBox" as the default.
        /// </summary>
        public string EverNoteDropperFolderName
        {
            [OnMefLogger]
            [GuiThread(DispatcherPriority.Normal)]
            get { return string.IsNullOrEmpty(txtEverNoteDropFolder.Text) ? "EverNote DropBox" : txtEverNoteDropFolder.Text; }
        }

        public MainWindow()
        {
            InitializeComponent();

            _resultsWindow = new RsltWindow();

            // Messages set through OnCatchAllExceptionHandlingAttribute reach this window's label
            // through this handler, including the empty-folder and tracker-load messages raised
            // below.
            OnCatchAllExceptionHandlingAttribute.UserFriendlyErrorMessageOccurs +=
                OnCatchAllExceptionHandlingAttribute_UserFriendlyMessageOccurs;

            _myDocPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The log and tracker folders live under the common application data folder, which is
            // machine-wide, not under My Documents like the source and drop folders.
            _dropperLogPath = commonAppData + @"\" + @"IxroTor\EverNoteDropper" + @"\";
            _everNoteTrackerPath = commonAppData + @"\" + @"IxroTor\EverNoteDropper" + @"\" + @"TrackerData" + @"\";

            // Folder names are read from the text boxes here; a sync takes both paths from the
            // current names again.
            _everNoteDropPath = _myDocPath + @"\" + EverNoteDropperFolderName + @"\";
            _everNoteSourcePath = _myDocPath + @"\" + EverNoteSourceFolderName + @"\";

            // When the source folder is missing, it is created and the constructor returns at
            // once. On that start the tracker and drop folders are not created here and no tracker
            // data is loaded.
            if (!Directory.Exists(_everNoteSourcePath))
            {
                Directory.CreateDirectory(_everNoteSourcePath);
                return;
            }

            // An empty source folder only sets a status message; setup continues and a sync would
            // copy nothing.
            if (!Directory.GetDirectories(_everNoteSourcePath).Any() && !Directory.GetFiles(_everNoteSourcePath).Any())
            {
                OnCatchAllExceptionHandlingAttribute.SetUserFriendlyErrorMessage(null,
                    "The EverNote source folder is empty.");
            }

            if (!Directory.Exists(_everNoteTrackerPath))
            {
                Directory.CreateDirectory(_everNoteTrackerPath);
            }

            if (!Directory.Exists(_everNoteDropPath))
            {
                Directory.CreateDirectory(_everNoteDropPath);
            }

            // Loading runs last, after the tracker folder is known to exist.
            LoadTrackerDictionary();
        }

        [OnMefLogger]
        [GuiThread(DispatcherPriority.Normal)]
        private void OnCatchAllExceptionHandlingAttribute_UserFriendlyMessageOccurs(object sender, OnCatchAllExceptionHandlingAttribute.UserFriendlyErrorMessageEventArgs e)
        {
            lblMessage.Content = e.Message;
            lblMessage.Foreground = e.Foreground;
        }

        [OnMefLogger]
        private void btnEverNoteDropperSync_Click(object sender, RoutedEventArgs e)
        {
            // The paths are rebuilt from the text boxes on every click, so a folder name edited
            // after startup takes effect. The drop folder is not created here; CopyFile makes
            // missing folders when a copy fails for that reason.
            _resultsWindow.Hide();
            _resultsWindow.ClearAll();
            _everNoteSourcePath = _myDocPath + @"\" + EverNoteSourceFolderName + @"\";
            _everNoteDropPath = _myDocPath + @"\" + EverNoteDropperFolderName + @"\";
            // Tracker data is saved only when the compare returns true. If it returns false or
            // throws, entries added during this run stay in memory and are written by a later
            // successful sync.
            if (DoEverNoteCompare(null, this))
            {
                _resultsWindow.Show();
                SaveTrackerData();
            }
        }

        [OnMefLogger]
        [ProgressBarWindow(ShowCancelButton = true, NumberType = ProgressBarNumberEnum.TotalFilesOnly)]
        private static bool DoEverNoteCompare(ProgressBarWindowAttribute.ProgressBarItem pbWindow, MainWindow mainWindow)
        {
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");

            // The fields are joined without padding.
            object[] timeStamp = { DateTime.Now.Month, "_",
                DateTime.Now.Day, "_",
                DateTime.Now.Year, "_",
                DateTime.Now.Hour, "_",
                DateTime.Now.Minute, "_",
                DateTime.Now.Second };

            string today = string.Concat(timeStamp);
            // The file count taken before the walk gives the logger its expected total for this
            // run.
            int howManyFilesToSearch = Processor.GetFileCount(_everNoteSourcePath);
            // Each run writes its own log file, named with the timestamp built above.
            string logName = "EverNoteCompareOperation_" + today + ".txt";
            OnMefLoggerAttribute.Logger.SetLoggerOutputPath(LoggerTypeEnum.EverNoteDropper, @"IxroTor\EverNoteDropper");
            OnMefLoggerAttribute.Logger.SetNumberOfFilesToProcess(LoggerTypeEnum.EverNoteDropper, howManyFilesToSearch);
            ((ILoggerStreamWriterType)OnMefLoggerAttribute.Logger).StartStreamWriterLogfile(logName, "Compare Files...");

            // The walk starts at the source root; each file's destination comes from the static
            // drop path set by the click handler.
            if (!EverNoteCompare(pbWindow, mainWindow, _everNoteSourcePath))
                return false;

            ((ILoggerStreamWriterType)OnMefLoggerAttribute.Logger).EndStreamWriterLogFile();

            OnCatchAllExceptionHandlingAttribute.SetUserFriendlyMessage(null, "The Sync operation is complete.");
            return true;
        }

        [OnMefLogger]
        [OnCatchAllExceptionHandling]
        private static void SaveTrackerData()
        {
            try
            {
                // Writes the whole dictionary to TrackerDictionary.xml in the tracker folder, the
                // same file name and folder that LoadTrackerDictionary reads back.
                Processor.SaveDictionaryXmlSerializedStream<Dictionary<string, string>, string, string>(EverNoteTrackerDictionary, "TrackerDictionary.xml", _everNoteTrackerPath);
            }
            catch (Exception)
            { throw; }
        }

        [OnMefLogger]
        [OnCatchAllExceptionHandling]
        private static bool EverNoteCompare(ProgressBarWindowAttribute.ProgressBarItem pbWindow, MainWindow mainWindow, string directory)
        {
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");

            // Walks depth first: every subfolder is handled completely, recursively, before the
            // files directly in this folder. The progress header shows which subfolder, out of how
            // many, is being entered. Returns true whenever the walk finishes without an
            // exception.
            var directories = Directory.EnumerateDirectories(directory).ToArray();
            for (int index = 0; index < directories.Length; index++)
            {
                var d = directories[index];
                pbWindow.SetProgressBarHeaderText(d, index, directories.Length);
                EverNoteCompare(pbWindow, mainWindow, d);
            }

            IterateFiles(pbWindow, mainWindow, directory);

            return true;
        }

        [OnMefLogger]
        private static void IterateFiles(ProgressBarWindowAttribute.ProgressBarItem pbWindow, MainWindow mainWindow, string directory)
        {
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");

            // Files are checked against the tracker by full source path. A tracked file is listed
            // as skipped and not copied, even if it changed after it was copied.
            var files = Directory.EnumerateFiles(directory).ToArray();
            for (int index = 0; index < files.Length; index++)
            {
                string f = files[index];
                // The path below the source folder the sync walks is put under the drop folder.
                // For example, "...\My Documents\EverNote Source\a\b.txt" becomes
                // "...\My Documents\EverNote DropBox\a\b.txt", which keeps the subfolder layout.
                string destFile = _everNoteDropPath + f.Substring(_everNoteSourcePath.Length);
                OnMefLoggerAttribute.Logger.WriteItem(LoggerTypeEnum.EverNoteDropper, string.Format("File to compare -> {0}; ", f), false);

                if (!EverNoteTrackerDictionary.ContainsKey(f))
                {
                    // The path is recorded, and the file shown as copied, only when the copy
                    // succeeded; a failed copy is tried again on the next sync.
                    if (CopyFile(f, destFile))
                    {
                        EverNoteTrackerDictionary.AddRemoveItemFromCollection(f, f, true);
                        OnMefLoggerAttribute.Logger.WriteItem(LoggerTypeEnum.EverNoteDropper, string.Format("File copied -> {0}; ", destFile), true);
                        _resultsWindow.AddResultsItem(string.Format("File copied -> {0}; ", destFile), isUpdateStatusBar: true, resultTextColor: Brushes.Green);
                    }
                }
                else
                {
                    // Skipped files are only listed in the results window; unlike copied files,
                    // they are not written to the log.
                    _resultsWindow.AddResultsItem(string.Format("File skipped -> {0}; ", destFile), isUpdateStatusBar: false, resultTextColor: Brushes.DarkRed);
                }

                pbWindow.SetProgressBarHeaderText(f, index, files.Length);
            }
        }

        [OnMefLogger]
        private static bool CopyFile(string file, string destFile)
        {
            // Copies with overwrite, so a file already in the drop folder is replaced. An
            // UnauthorizedAccessException is reported in red and returns false, leaving the file
            // untracked. A DirectoryNotFoundException, raised when the destination subfolder does
            // not exist yet, creates that folder and tries the copy once more. If that second copy
            // throws, or any other exception occurs, the exception leaves this method.
            try
            {
                GiveFileIOPermissions(destFile);
                File.Copy(file, destFile, true);
            }
            catch (UnauthorizedAccessException)
            {
                _resultsWindow.AddResultsItem(String.Format("File Error -> {0}; ", destFile),
                    isUpdateStatusBar: false, resultTextColor: Brushes.Red);
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                var fi = new FileInfo(destFile);
                Directory.CreateDirectory(fi.DirectoryName);
                File.Copy(file, destFile, true);
            }

            return true;
        }

        [DoNotUseLogger]
        [OnCatchAllExceptionHandling]
        private static void LoadTrackerDictionary()
        {
            Dictionary<string, string> myDictionary;
            // The tracker is replaced entry by entry only when loading succeeds. On failure it
            // keeps its current contents and a message is shown instead.
            if (Processor.LoadDictionaryXmlSerializedStream<Dictionary<string, string>, string, string>("TrackerDictionary.xml", _everNoteTrackerPath, out myDictionary))
            {
                EverNoteTrackerDictionary.Clear();
                foreach (KeyValuePair<string, string> pair in myDictionary)
                {
                    EverNoteTrackerDictionary.Add(pair.Key, pair.Value);
                }
            }
            else
            {
                OnCatchAllExceptionHandlingAttribute.SetUserFriendlyErrorMessage(null, "Loading Tracker data failed.");
            }
        }

        [OnMefLogger]
        private void EverNoteDropper_Closing(object sender, CancelEventArgs e)
        {
            // Settings are saved before shutdown is requested.
            SavePropertySettings();
            // Shutdown is requested explicitly, which ends the application even though the results
            // window, which is only ever hidden, is still open.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }

        [OnMefLogger]
        [OnCatchAllExceptionHandling]
        private static void SavePropertySettings()
        {
            try
            {
                Settings.Default.Save();
            }
            catch (Exception)
            { throw; }
        }

        #region Tracker / Copy / Paste Methods

        [OnMefLogger]
        [OnCatchAllExceptionHandling]
        private void miClearTrackingData_Click(object sender, RoutedEventArgs e)
        {
            var msgResult = MessageBox.Show("This will clear out the 'Tracking' data.  Do you want to continue?",
                "Tracking Data", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (msgResult == MessageBoxResult.Yes)
            {
                // Clearing empties the in-memory tracker and deletes the whole tracker folder,
                // including TrackerDictionary.xml. On the next sync every source file is copied
                // again, overwriting what is in the drop folder.
                EverNoteTrackerDictionary.Clear();
                GiveFileIOPermissions(_everNoteTrackerPath);
                Directory.Delete(_everNoteTrackerPath, true);

                OnCatchAllExceptionHandlingAttribute.SetUserFriendlyMessage(null, "The clear 'Tracking' data completed successfully.");
            }
        }

        [OnMefLogger]
        [OnCatchAllExceptionHandling]
        private static void GiveFileIOPermissions(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(path);

            // Demands full access to the path. A SecurityException is only written to the console,
            // so callers go on as if the demand had succeeded.
            var permission = new FileIOPermission(FileIOPermissionAccess.AllAccess, path);

            try
            {
                permission.Demand();
            }
            catch (SecurityException s)
            {
                Console.WriteLine(s.Message);
            }
        }

        #endregion
    }
}
