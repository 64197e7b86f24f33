/*
 * Drives a rotation angle from a background task. DoRotationTask starts a loop that, once per
 * Period milliseconds, steps the angle, keeps it within 0 to 360 and passes it to
 * ProgressBarRotation.DoRotationAmountChangedEvent. StopRotationTask ends the loop in two ways: a
 * shared volatile flag checked at the head of the loop, and a cancellation token checked inside
 * it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace IxroTor.SyteVex.Common.ProgressBarWindow.Animation
{
    public class DoUpdateRotationTask
    {
        #region Variables

        private CancellationTokenSource _tokenSource;

        private volatile bool _cancelRotationTaskAction;

        #endregion

        /// <summary>
        /// Starts a task which periodically advances the rotation amount by the given increment
        /// and reports each new value to the given <see cref="ProgressBarRotation"/>, until stopped.
        /// </summary>
        public Task<bool> DoRotationTask(ProgressBarRotation progressBarRotation, int rotationIncrement = 1, int period = 25, int rotationAmount = 0)
        {
            // A new token source is made on each start, so StopRotationTask cancels only the task
            // started most recently.
            _tokenSource = new CancellationTokenSource();
            var cancellationToken = _tokenSource.Token;
            _cancelRotationTaskAction = false;

            // The returned task completes with true whether the flag or the token stopped it.
            return Task.Factory.StartNew(
                DoTaskActionCallback,
                new TaskObjectState
                {
                    ProgressBarRotationObject = progressBarRotation,
                    RotationIncrement = rotationIncrement,
                    RotationAmount = rotationAmount,
                    CancellationToken = cancellationToken,
                    Period = period
                });
        }

        public void StopRotationTask()
        {
            // If no task has started yet, only the flag is set.
            if (_tokenSource != null)
                _tokenSource.Cancel(false);
            // Cleared again when the next task starts.
            _cancelRotationTaskAction = true;
        }

        private bool DoTaskActionCallback(object arg)
        {
            var taskObjectState = (TaskObjectState)arg;

            while (!_cancelRotationTaskAction)
            {
                // Timing starts before the event is raised, so the handler's run time counts
                // toward the period.
                taskObjectState.Stopwatch.Start();
                if (taskObjectState.CancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // The exception is caught at once, so the task ends normally with true
                        // instead of in the canceled state.
                        taskObjectState.CancellationToken.ThrowIfCancellationRequested();
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    return true;
                }

                taskObjectState.RotationAmount += taskObjectState.RotationIncrement;
                // The angle wraps only once it leaves the range: 360 stays 360, but 360 plus 1
                // gives 361, which resets to 0. With an increment of -1, 0 becomes -1, which
                // resets to 360.
                if (taskObjectState.RotationAmount > 360)
                {
                    taskObjectState.RotationAmount = 0;
                }
                // ReSharper disable once RedundantCheckBeforeAssignment
                if (taskObjectState.RotationAmount < 0)
                {
                    taskObjectState.RotationAmount = 360;
                }
                taskObjectState.ProgressBarRotationObject.DoRotationAmountChangedEvent(taskObjectState.RotationAmount);

                // This waits in 1 ms sleeps until Period ms have passed since the stopwatch
                // started. A handler slower than Period skips the wait entirely.
                while (taskObjectState.Stopwatch.ElapsedMilliseconds < taskObjectState.Period)
                {
                    Thread.Sleep(1);
                }
                taskObjectState.Stopwatch.Reset();
            }
            return true;
        }

        private class TaskObjectState
        {
            public ProgressBarRotation ProgressBarRotationObject;
            public int RotationIncrement = 1;
            public volatile int RotationAmount;
            public int Period = 25;
            public CancellationToken CancellationToken;
            public readonly Stopwatch Stopwatch = new Stopwatch();
        }
    }
}
