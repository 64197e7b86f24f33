/*
 * xUnit tests for the GuiThread, WorkerThread and AttsUnityResolver aspects and for the
 * category-based error logging of AttsUnityContainer, run against small target classes.
 * TraceCollector captures what reaches Trace so logged lines can be asserted, and GuiWorker
 * supplies one dispatcher thread shared by every test. The tests run one at a time because Trace
 * listeners, the shared dispatcher and the registered log categories are process-wide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsThreading;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsUnity;
using Unity;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroTor.SyteVex.Tests
{
    /// <summary>
    /// Collects what reaches System.Diagnostics.Trace while it is attached.
    /// </summary>
    public sealed class TraceCollector : TraceListener
    {
        /// <summary>
        /// Locked on itself, as lines can arrive from worker and dispatcher threads.
        /// </summary>
        public readonly List<string> Lines = new List<string>();

        public TraceCollector()
        {
            // Capturing starts on construction and stops on Dispose, so a using block bounds it.
            Trace.Listeners.Add(this);
        }

        public override void Write(string message)
        {
            lock (Lines) Lines.Add(message);
        }

        public override void WriteLine(string message)
        {
            lock (Lines) Lines.Add(message);
        }

        public string All()
        {
            // Each Write or WriteLine call becomes one line of the joined text.
            lock (Lines) return string.Join("\n", Lines);
        }

        /// <summary>
        /// All that has arrived once it holds the text, or after five seconds.
        /// </summary>
        public string AllOnceItHolds(string text)
        {
            var deadline = DateTime.Now.AddSeconds(5);
            // Polls every 20 ms for text logged from another thread; on timeout it returns what it
            // has, so the assertion then fails while showing the whole trace.
            while (!All().Contains(text) && DateTime.Now < deadline)
            {
                Thread.Sleep(20);
            }

            return All();
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A dispatcher object living on a thread that runs its dispatcher.
    /// </summary>
    public class GuiWorker : DispatcherObject
    {
        /// <summary>
        /// One for all tests: Mono runs a dispatcher loop on one thread per process only.
        /// </summary>
        public static readonly Lazy<GuiWorker> Shared = new Lazy<GuiWorker>(StartOnOwnThread);

        private static GuiWorker StartOnOwnThread()
        {
            GuiWorker worker = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                // Created on the new thread, so the worker belongs to the dispatcher that
                // Dispatcher.Run drives there.
                worker = new GuiWorker();
                // Signalled from inside the running loop: under Mono the object's Dispatcher is
                // set only once its dispatcher runs.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ready.Set()));
                Dispatcher.Run();
            }) { IsBackground = true };
            thread.Start();
            // Blocks until the loop is running, so callers get a worker whose Dispatcher can take
            // work.
            ready.WaitOne();
            return worker;
        }

        public int CallOnOwnThread(Func<int> call)
        {
            var result = 0;
            var done = new ManualResetEvent(false);
            // Queues the call on the worker's dispatcher thread and blocks for it; the event also
            // makes the result written there visible here.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                result = call();
                done.Set();
            }));
            // After five seconds without an answer the result stays 0.
            done.WaitOne(5000);
            return result;
        }

        /// <summary>
        /// Set by RecordBodyThread, so a test can wait for a body that runs asynchronously.
        /// </summary>
        public readonly ManualResetEvent BodyRan = new ManualResetEvent(false);
        public int BodyThreadId;

        /// <summary>
        /// Asynchronous: Mono's Dispatcher.Invoke from another thread never returns, BeginInvoke works.
        /// </summary>
        [GuiThread(Asynchronous = true)]
        public void RecordBodyThread()
        {
            BodyThreadId = Thread.CurrentThread.ManagedThreadId;
            BodyRan.Set();
        }

        /// <summary>
        /// The tests expect 7 back when this body throws, with the failure logged as "The
        /// GuiWorker.Failing threw the exception - broken".
        /// </summary>
        [GuiThread(DispatcherPriority.Normal, true, typeof(int), 7)]
        public int Failing()
        {
            throw new InvalidOperationException("broken");
        }
    }

    /// <summary>
    /// Reached by a class-level multicast, though it has no dispatcher.
    /// </summary>
    [GuiThread]
    public class NoDispatcher
    {
        /// <summary>
        /// The test expects 5 from a direct call, with no dispatcher involved.
        /// </summary>
        public int Plain()
        {
            return 5;
        }

        /// <summary>
        /// A static method has no target object; the test expects 6 back.
        /// </summary>
        public static int Static()
        {
            return 6;
        }
    }

    public interface IWidget
    {
    }

    public class Widget : IWidget
    {
    }

    /// <summary>
    /// The test passes null for the widget and expects the registration named "named" in its place.
    /// </summary>
    public class WidgetUser
    {
        public object Received;

        /// <summary>
        /// Resolved by the concrete type Widget; UseAny does the same through IWidget.
        /// </summary>
        [AttsUnityResolver("no widget", "named", typeof(Widget))]
        public void Use(UnityContainer unity, Widget widget)
        {
            Received = widget;
        }

        [AttsUnityResolver("no widget", "named", typeof(IWidget))]
        public void UseAny(UnityContainer unity, IWidget widget)
        {
            Received = widget;
        }
    }

    public class BackgroundJob
    {
        public readonly ManualResetEvent Completed = new ManualResetEvent(false);
        public object Result;
        public int BodyThreadId;

        [WorkerThread]
        public int Run()
        {
            BodyThreadId = Thread.CurrentThread.ManagedThreadId;
            return 42;
        }

        /// <summary>
        /// Private; the test expects it to be called after Run, with Run's 42 as e.Result.
        /// UnwatchedBackgroundJob has no such method.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Result = e.Result;
            Completed.Set();
        }
    }

    public class UnwatchedBackgroundJob
    {
        [WorkerThread]
        public void Run()
        {
            // With no RunWorkerCompleted on the class, the test expects this failure to show up in
            // Trace.
            throw new InvalidOperationException("worker broke");
        }
    }

    public class AttributesCodeInjectorTests
    {
        [Fact]
        public void GuiThreadRunsTheBodyOnTheDispatcherThreadAndGivesTheFallbackOnFailure()
        {
            var worker = GuiWorker.Shared.Value;
            var dispatcherThreadId = worker.Dispatcher.Thread.ManagedThreadId;

            worker.RecordBodyThread();

            Assert.True(worker.BodyRan.WaitOne(5000));
            Assert.Equal(dispatcherThreadId, worker.BodyThreadId);
            Assert.Equal(7, worker.CallOnOwnThread(worker.Failing));
            Assert.Equal(5, new NoDispatcher().Plain());
            Assert.Equal(6, NoDispatcher.Static());
        }

        [Fact]
        public void WorkerThreadRunsTheBodyOnAWorkerAndHandsItsResultToRunWorkerCompleted()
        {
            var job = new BackgroundJob();

            // The call returns while the body may still be running elsewhere; the result arrives
            // through Completed.
            job.Run();

            Assert.True(job.Completed.WaitOne(5000));
            Assert.Equal(42, job.Result);
            // Shows the body ran on a thread other than the test's.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, job.BodyThreadId);
        }

        [Fact]
        public void WorkerThreadLogsAFailureWhenTheTargetHasNoRunWorkerCompleted()
        {
            using (var trace = new TraceCollector())
            {
                new UnwatchedBackgroundJob().Run();

                const string logged = "The UnwatchedBackgroundJob.Run threw the exception - worker broke";
                // Waits for the line, because it is logged from the worker thread after Run has
                // returned.
                Assert.Contains(logged, trace.AllOnceItHolds(logged));
            }
        }

        [Fact]
        public void AttsUnityResolverPutsTheNamedRegistrationAtArgumentOne()
        {
            var unity = new UnityContainer();
            var registered = new Widget();
            unity.RegisterInstance(typeof(Widget), "named", registered);
            var user = new WidgetUser();

            // Null on purpose: the resolved instance must replace argument one.
            user.Use(unity, null);

            Assert.Same(registered, user.Received);

            unity.RegisterInstance(typeof(IWidget), "named", registered);
            // Cleared so the second assertion cannot pass on the first call's value.
            user.Received = null;
            user.UseAny(unity, null);

            Assert.Same(registered, user.Received);
        }

        [Fact]
        public void LoggedErrorsCarryTheirNamespaceCategoriesElseTheDefaultOnes()
        {
            // Categories without a namespace are the default; those with one apply to errors from
            // that namespace and are joined with commas in the logged line.
            AttsUnityContainer.AddLogEntryCategoryCollection(new[] { "General" });
            AttsUnityContainer.AddLogEntryCategoryCollection(new[] { "Tests", "Special" }, "IxroTor.SyteVex.Tests");
            using (var trace = new TraceCollector())
            {
                AttsUnityContainer.LogErrorUsingEnterpriseLogger("first failure", "IxroTor.SyteVex.Tests");
                // A namespace with no categories of its own falls back to General.
                AttsUnityContainer.LogErrorUsingEnterpriseLogger("second failure", "Some.Other.Namespace");

                Assert.Contains("Tests, Special: Error: first failure", trace.All());
                Assert.Contains("General: Error: second failure", trace.All());
            }
        }

        [Fact]
        public void AnErrorFromADecoratedMethodIsLoggedWithItsNamespaceCategories()
        {
            // Registered again so this test holds when it runs alone or first.
            AttsUnityContainer.AddLogEntryCategoryCollection(new[] { "Tests", "Special" }, "IxroTor.SyteVex.Tests");
            var worker = GuiWorker.Shared.Value;
            using (var trace = new TraceCollector())
            {
                // Runs on the dispatcher thread; the returned 7 is ignored and only the logged
                // line is checked.
                worker.CallOnOwnThread(worker.Failing);

                Assert.Contains("Tests, Special: Error: The GuiWorker.Failing threw the exception - broken", trace.All());
            }
        }
    }
}
