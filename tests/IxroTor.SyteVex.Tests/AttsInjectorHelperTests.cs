/*
 * xUnit tests for the AsyncTask, OnMiniProgressBar, OnAmazonTransferFileExceptionHandling and
 * OnMefLogger aspects and for MefLogger's log file, each run against a small target class. The
 * targets carry the members the tests expect the aspects to use, such as TransferToAmazonS3Error.
 * TraceCollector and GuiWorker from the other test file capture logging and provide the shared
 * dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Amazon.S3;
using IxroTor.SyteVex.Common.AttsInjectorHelper;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Enums;
using IxroTor.SyteVex.Common.MEFLoggerInterfaces.Interfaces;
using IxroTor.SyteVex.Common.ProgressBarInterface;
using Xunit;
using LoggerVerbosityEnum = AttsInjectorHelper.Enums.LoggerVerbosityEnum;

namespace IxroTor.SyteVex.Tests
{
    public class AsyncJob
    {
        public ManualResetEvent TaskCompleted { get; set; }
        public int BodyThreadId;
        public bool BodyFinished;

        /// <summary>
        /// true: the test expects the call to come back only after the body ends, so BodyFinished
        /// is already set; the 300 ms sleep would expose a call that did not wait.
        /// </summary>
        [AsyncTask(true)]
        public void Work(ManualResetEvent done)
        {
            BodyThreadId = Thread.CurrentThread.ManagedThreadId;
            Thread.Sleep(300);
            BodyFinished = true;
            done.Set();
        }
    }

    public class UnwaitedAsyncJob
    {
        public ManualResetEvent TaskCompleted { get; set; }

        /// <summary>
        /// false: the call returns at once, and the failure is expected to be logged from inside
        /// the task.
        /// </summary>
        [AsyncTask(false)]
        public void Work(ManualResetEvent done)
        {
            throw new InvalidOperationException("task broke");
        }
    }

    public class RecordingMiniBar : IMiniProgressBar
    {
        /// <summary>
        /// Static, so every bar created for any method records into one list; locked because the
        /// window may call from its own thread.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public void SetHeaderText(string text)
        {
            lock (Calls) Calls.Add(text);
        }

        public void ShowWindow()
        {
        }

        public void HideWindow()
        {
        }
    }

    public class TwoBusyMethods
    {
        public IMiniProgressBar MiniProgressBar { get; set; }

        /// <summary>
        /// Both headers are expected in one shared window, in call order.
        /// </summary>
        [OnMiniProgressBar("first", typeof(RecordingMiniBar))]
        public void First()
        {
        }

        [OnMiniProgressBar("second", typeof(RecordingMiniBar))]
        public void Second()
        {
        }
    }

    public class S3Transfer
    {
        public readonly List<string> Messages = new List<string>();

        [OnAmazonTransferFileExceptionHandling]
        public bool Transfer(Exception failure)
        {
            // Throws the given exception; the bool return type is what the aspect's false needs.
            throw failure;
        }

        /// <summary>
        /// Private, yet the test shows the aspect's import binds it by name and it receives each
        /// display message.
        /// </summary>
        private void TransferToAmazonS3Error(object sender, OnAmazonTransferFileExceptionHandlingAttribute.AmazonS3ExceptionEventArgs e)
        {
            Messages.Add(e.ErrorMessageToDisplay);
        }
    }

    public class MefLogged
    {
        /// <summary>
        /// Entry, exit and success are all logged to Trace under Tests.
        /// </summary>
        [OnMefLogger(LoggerTypeEnum.TraceLogger, "Tests", LoggerVerbosity = LoggerVerbosityEnum.LogEntry | LoggerVerbosityEnum.LogExit | LoggerVerbosityEnum.LogSuccess)]
        public void Everything()
        {
        }

        /// <summary>
        /// Default verbosity: the test expects the entry line only.
        /// </summary>
        [OnMefLogger]
        public void EntryOnly()
        {
        }

        [OnMefLogger]
        public void Failing()
        {
            // Logged as an error, then still rethrown to the caller.
            throw new InvalidOperationException("disk full");
        }

        [OnMefLogger]
        [DoNotUseLogger]
        public void NotLogged()
        {
        }

        /// <summary>
        /// Accessors are expected not to be logged.
        /// </summary>
        [OnMefLogger]
        public int Accessor
        {
            get { return 1; }
        }
    }

    public class AttsInjectorHelperTests
    {
        [Fact]
        public void AsyncTaskRunsTheBodyOnATaskAndWaitsForItsEvent()
        {
            var job = new AsyncJob();

            // Returns only after the body has finished on another thread.
            job.Work(new ManualResetEvent(false));

            Assert.True(job.BodyFinished);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, job.BodyThreadId);
        }

        [Fact]
        public void AsyncTaskWithoutWaitingLogsAFailureInsideTheTask()
        {
            using (var trace = new TraceCollector())
            {
                // Returns at once; the failure is then awaited in the trace.
                new UnwaitedAsyncJob().Work(new ManualResetEvent(false));

                const string logged = "The UnwaitedAsyncJob.Work threw the exception - task broke";
                Assert.Contains(logged, trace.AllOnceItHolds(logged));
            }
        }

        [Fact]
        public void EveryMethodWithAMiniProgressBarShowsItsHeaderInTheSharedWindow()
        {
            // The shared dispatcher first: under Mono it hangs when the window's UI thread runs
            // its dispatcher before it.
            Assert.NotNull(GuiWorker.Shared.Value);
            var busy = new TwoBusyMethods();

            busy.First();
            busy.Second();

            // first, then second: one header per call.
            lock (RecordingMiniBar.Calls) Assert.Equal(new[] { "first", "second" }, RecordingMiniBar.Calls);
        }

        [Fact]
        public void AmazonTransferErrorsReturnFalseAndReachTheTargetsHandler()
        {
            var transfer = new S3Transfer();

            // All four calls return false; the IOException adds no handler message, so three
            // messages remain.
            Assert.False(transfer.Transfer(new AmazonS3Exception("denied") { ErrorCode = "InvalidAccessKeyId" }));
            Assert.False(transfer.Transfer(new AmazonS3Exception("gone") { ErrorCode = "NoSuchBucket" }));
            Assert.False(transfer.Transfer(new WebException("no route")));
            Assert.False(transfer.Transfer(new IOException("disk")));

            Assert.Equal(3, transfer.Messages.Count);
            // StartsWith, as a second credential sentence follows directly.
            Assert.StartsWith("Please check the provided AWS Credentials.", transfer.Messages[0]);
            Assert.Equal("BucketName request does not exist on Amazon service; NoSuchBucket - gone", transfer.Messages[1]);
            Assert.Equal("An error occurred with the message 'no route' when writing an object", transfer.Messages[2]);
        }

        [Fact]
        public void APlainExceptionFromAnAmazonTransferComesBackWrapped()
        {
            var thrown = Assert.Throws<Exception>(() => new S3Transfer().Transfer(new Exception("boom")));

            // The trailing space comes from the aspect's format string.
            Assert.Equal("The S3Transfer.Transfer threw the exception - boom ", thrown.Message);
        }

        [Fact]
        public void MefLoggerWritesWhatTheVerbosityAllowsAndSkipsMarkedMethodsAndAccessors()
        {
            var logged = new MefLogged();
            using (var trace = new TraceCollector())
            {
                logged.Everything();
                logged.EntryOnly();
                Assert.Throws<InvalidOperationException>(() => logged.Failing());
                logged.NotLogged();
                var unused = logged.Accessor;

                var all = trace.All();
                Assert.Contains("On Entry to MefLogged.Everything", all);
                Assert.Contains("Result: Success for MefLogged.Everything", all);
                Assert.Contains("On Exit from MefLogged.Everything", all);
                Assert.Contains("On Entry to MefLogged.EntryOnly", all);
                Assert.DoesNotContain("Exit from MefLogged.EntryOnly", all);
                // The exception appears in its ToString form, type name first and then the
                // message.
                Assert.Contains("Result: Error for MefLogged.Failing with exception = System.InvalidOperationException: disk full", all);
                Assert.DoesNotContain("NotLogged", all);
                Assert.DoesNotContain("Accessor", all);
            }
        }

        [Fact]
        public void TheEverNoteDropperLogFileHoldsItsHeaderAndItems()
        {
            // A decorated call comes first; the test then drives OnMefLoggerAttribute.Logger
            // directly.
            new MefLogged().EntryOnly();
            var logger = OnMefLoggerAttribute.Logger;
            // A rooted folder, so the logger keeps it instead of placing it under common
            // application data.
            var folder = Path.Combine(Path.GetTempPath(), "LoggerTests_" + Guid.NewGuid().ToString("N"));

            logger.SetLoggerOutputPath(LoggerTypeEnum.EverNoteDropper, folder);
            logger.SetNumberOfFilesToProcess(LoggerTypeEnum.EverNoteDropper, 2);
            ((ILoggerStreamWriterType)logger).StartStreamWriterLogfile("sync.txt", "Compare Files...");
            // Not counted, so the line gets no "(n of m)" prefix.
            logger.WriteItem(LoggerTypeEnum.EverNoteDropper, "File to compare -> a.txt; ", false);
            logger.WriteItem(LoggerTypeEnum.EverNoteDropper, "File copied -> a.txt; ", true);
            ((ILoggerStreamWriterType)logger).EndStreamWriterLogFile();
            // Written after the file is closed, so it is dropped; the four-line count below shows
            // this.
            logger.WriteItem(LoggerTypeEnum.EverNoteDropper, "after the end", false);

            var lines = File.ReadAllLines(Path.Combine(folder, "sync.txt"));
            Assert.Equal("Compare Files...", lines[0]);
            // EndsWith, as the line opens with the start time.
            Assert.EndsWith("files to process: 2", lines[1]);
            Assert.Equal(new[] { "File to compare -> a.txt; ", "(1 of 2) File copied -> a.txt; " }, new[] { lines[2], lines[3] });
            Assert.Equal(4, lines.Length);
            // Reached only when every assertion passed.
            Directory.Delete(folder, true);
        }
    }
}
