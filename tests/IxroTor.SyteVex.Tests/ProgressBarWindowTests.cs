/*
 * Tests ProgressBarRotation's RotationAmountChanged events, which arrive on another thread after
 * StartRotation. The tests cover the step size, the wrap past 360, stopping, and starting again
 * after a stop.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxroTor.SyteVex.Common.ProgressBarWindow.Animation;
using Xunit;

namespace IxroTor.SyteVex.Tests
{
    public class ProgressBarWindowTests
    {
        /// <summary>
        /// Subscribes a handler, starts rotating, and waits up to five seconds for count events.
        /// The lock guards the list against the event thread, and the list keeps growing until the
        /// caller stops the rotation.
        /// </summary>
        private static List<int> AmountsAfterStart(ProgressBarRotation rotation, int count)
        {
            var amounts = new List<int>();
            var enough = new ManualResetEvent(false);
            rotation.RotationAmountChanged += (sender, e) =>
            {
                lock (amounts)
                {
                    amounts.Add(e.CurrentRotationAmount);
                    if (amounts.Count == count) enough.Set();
                }
            };

            rotation.StartRotation();
            Assert.True(enough.WaitOne(5000));
            return amounts;
        }

        [Fact]
        public void RotationGrowsByTheIncrementAndWrapsPast360()
        {
            var rotation = new ProgressBarRotation(1) { RotationIncrement = 90 };

            var amounts = AmountsAfterStart(rotation, 6);
            rotation.StopRotation();

            // Take(6) ignores events raised before the stop; 360 is reported once before the
            // amount falls back to 0.
            Assert.Equal(new[] { 90, 180, 270, 360, 0, 90 }, amounts.Take(6));
        }

        [Fact]
        public void StopRotationStopsItAndAStartAfterAStopTurnsAgain()
        {
            var rotation = new ProgressBarRotation(1) { RotationIncrement = 10 };
            var amounts = AmountsAfterStart(rotation, 3);

            rotation.StopRotation();
            // The first pause lets an in-flight tick finish; the count must then stay flat through
            // the second pause.
            Thread.Sleep(50);
            int countAfterStop;
            lock (amounts) countAfterStop = amounts.Count;
            Thread.Sleep(100);
            lock (amounts) Assert.Equal(countAfterStop, amounts.Count);

            // A second call adds another handler and restarts, so at least three new events show
            // that rotation resumed.
            Assert.True(AmountsAfterStart(rotation, 3).Count >= 3);
            rotation.StopRotation();
        }
    }
}
