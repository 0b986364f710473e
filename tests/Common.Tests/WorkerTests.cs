/*
 * Runs Work items through Worker synchronously, awaited and overlapping, and checks the Status it
 * reports during each run and afterwards. While it runs, a Foreground work shows as EXTERNAL_IO
 * and a Busy work shows as INTERNAL_OPERATION.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common.Workers;
using Xunit;

namespace Common.Tests
{
    public class WorkerTests
    {
        [Fact]
        public async Task StatusFollowsTheRunningWorkAndIsIdleAfter()
        {
            Worker worker = new Worker();
            List<WorkStatus> seen = new List<WorkStatus>();
            worker.StatusChanged += w => seen.Add(worker.Status);
            WorkStatus during = WorkStatus.IDLE;

            object result = null;
            // The second argument receives the work's return value, 7, after the work has run.
            await worker.DoWorkAsyncAwait(new Work("reading", WorkStatus.Foreground, () => { during = worker.Status; return 7; }), o => result = o);

            Assert.Equal(WorkStatus.EXTERNAL_IO, during);
            Assert.Equal(7, result);
            // StatusChanged fires once as the work starts and once as it ends, and the ending
            // status is Standby.
            Assert.Equal(new[] { WorkStatus.EXTERNAL_IO, WorkStatus.Standby }, seen.ToArray());
        }

        [Fact]
        public void AWorkThatThrowsStillEndsAndGoesIdle()
        {
            Worker worker = new Worker();

            Assert.Throws<System.InvalidOperationException>(() => worker.DoWork(new Work("failing", WorkStatus.Busy, new System.Action(() => throw new System.InvalidOperationException()))));

            // Even when the work throws, the exception reaches the caller and the work is still
            // taken off WorkList.
            Assert.Empty(worker.WorkList);
            Assert.Equal(WorkStatus.Idle, worker.Status);
        }

        [Fact]
        public async Task OverlappingWorksGoIdleOnlyWhenBothEnd()
        {
            Worker worker = new Worker();
            // Each work signals that it has started and then blocks on its release event, so both
            // run at once and the test sets the order in which they end.
            ManualResetEventSlim firstStarted = new ManualResetEventSlim(), releaseFirst = new ManualResetEventSlim(),
                secondStarted = new ManualResetEventSlim(), releaseSecond = new ManualResetEventSlim();

            Task first = worker.DoWorkAsyncAwait(new Work("first", WorkStatus.Foreground, () => { firstStarted.Set(); releaseFirst.Wait(); }));
            firstStarted.Wait();
            Assert.Equal(WorkStatus.EXTERNAL_IO, worker.Status);

            Task second = worker.DoWorkAsyncAwait(new Work("second", WorkStatus.Busy, () => { secondStarted.Set(); releaseSecond.Wait(); }));
            secondStarted.Wait();
            // With two works running, Status follows the one started last.
            Assert.Equal(WorkStatus.INTERNAL_OPERATION, worker.Status);

            releaseFirst.Set();
            await first;
            Assert.NotEqual(WorkStatus.Idle, worker.Status);

            releaseSecond.Set();
            await second;
            Assert.Equal(WorkStatus.Idle, worker.Status);
        }
    }
}
