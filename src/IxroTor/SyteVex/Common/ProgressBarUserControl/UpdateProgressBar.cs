using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;
using IxroTor.SyteVex.Common.AttributesCodeInjector.AttsException;

namespace IxroTor.SyteVex.Common.ProgressBarUserControl
{

    /// <summary>
    /// updates the progressbar
    /// </summary>
    internal class UpdateProgressBar
    {
        /// <summary>
        /// Only one worker per instance; StartProgressBarThread replaces it without stopping the
        /// previous one, so callers pair starts with stops.
        /// </summary>
        private BackgroundWorker _worker;
        private readonly ProgressBar _progressBar;
        /// <summary>
        /// Volatile because DoWork polls it on a pool thread while Stop clears it from the caller's
        /// thread.
        /// </summary>
        private volatile bool _isProgressInUse;
        private int _percentCompleted;

        public BackgroundWorker Worker
        {
            get { return _worker; }
            set { _worker = value; }
        }

        /// <summary>
        /// Gets or sets the value for progress
        /// </summary>
        /// <value>the value for progress</value>
        public int PercentCompleted
        {
            get { return _percentCompleted; }
            set
            {
                _percentCompleted = value;
                // A first percent update with no running worker starts one, so hosts may report
                // progress without setting the start flag.
                if (Worker == null)
                {
                    StartProgressBarThread();
                }
                //guard against race conditions where Worker has already closed
                try
                {
                    if (Worker != null)
                    {
                        // ReportProgress raises ProgressChanged on the context that called
                        // RunWorkerAsync, so the bar is only touched there; passing the bar as
                        // user state lets the static handler find it.
                        Worker.ReportProgress(value, _progressBar);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        [OnCatchAllExceptionHandling]
        public UpdateProgressBar(ProgressBar progressBar)
        {
            _progressBar = progressBar;
        }

        /// <summary>
        /// Starts the process that updates the progressbar
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void StartProgressBarThread()
        {
            //instantiate bgw
            Worker = new BackgroundWorker
                         {
                             WorkerReportsProgress = true,
                             WorkerSupportsCancellation = true
                         };
            // Set before RunWorkerAsync so the DoWork loop does not exit on its first check.
            _isProgressInUse = true;
            Worker.DoWork += _worker_DoWork;
            Worker.ProgressChanged += OnProgressChangedEventHandler;
            Worker.RunWorkerCompleted += OnRunWorkerCompletedEventHandler;
            Worker.RunWorkerAsync(_progressBar);
        }

        private void OnRunWorkerCompletedEventHandler(object sender1, RunWorkerCompletedEventArgs args)
        {
            // Completion args carry the DoWork result, not the bar, so the bar is taken from
            // this monitor and forced to 100.
            if (_progressBar != null)
                _progressBar.Value = 100;
        }

        private static void OnProgressChangedEventHandler(object s, ProgressChangedEventArgs args)
        {
            var po = (ProgressBar)args.UserState;
            if (po != null)
                po.Value = args.ProgressPercentage;
        }


        /// <summary>
        /// Forces the progress bar thread to stop
        /// </summary>
        [OnCatchAllExceptionHandling]
        public void StopProgressBarThread()
        {
            if (Worker == null)
                return;
            // Cancellation and the flag both end the DoWork polling loop; either alone is enough.
            Worker.CancelAsync();
            _isProgressInUse = false;
            Worker.Dispose();
            // Cleared so the next PercentCompleted or start creates a fresh worker.
            Worker = null;
        }

        [OnCatchAllExceptionHandling]
        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // A thread's name can be set only once, so pool threads reused from an earlier run
            // keep their name.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "BackgroundWorker-UpdateProgressBar";
            }

            if (worker != null)
            {
                // The loop only keeps the worker busy so progress can be reported; it checks every
                // 10 ms.
                while (!worker.CancellationPending && _isProgressInUse)
                {
                    Thread.Sleep(10);
                }
            }

            // Returning ends the work, and the worker then posts RunWorkerCompleted.
        }
    }
}
