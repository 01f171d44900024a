/*
 * Tests the threading helpers: a manager that runs For and ForEach loops in parallel and hands out
 * sized pools while counting used and total threads, a concurrency-limited pool whose jobs take a
 * finally callback and an exception handler, and an atomic boolean. Each pool test runs through
 * Bounded, so a deadlock fails the test instead of hanging the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalviRel.Threading;
using Xunit;

namespace JalviRel.Tests
{
    public class ThreadPoolTests
    {
        private static void Bounded(Action test)
        {
            // Wait returns false once the 30 second timeout passes, which turns a hang into an
            // assertion failure; the task itself is not cancelled.
            Assert.True(Task.Run(test).Wait(30000), "the thread pool did not finish in time");
        }

        [Fact]
        public void TheManagerRunsForAndForEachOverEveryIndexOnce() => Bounded(() =>
        {
            using (var manager = new ThreadPoolManager(2))
            {
                var hits = new int[100];
                // Iterations run on several threads, so each slot is bumped with Interlocked to
                // keep the counts exact.
                manager.For(0, hits.Length, i => Interlocked.Increment(ref hits[i]));
                manager.For(0L, 100L, i => Interlocked.Increment(ref hits[i]));
                manager.ForEach(Enumerable.Range(0, 100), i => Interlocked.Increment(ref hits[i]), 3);
                // Three passes over 100 indices (int For, long For, and ForEach with a third
                // argument of 3) must leave every slot at exactly 3; a skipped index shows as 2
                // and a repeated one as 4.
                Assert.All(hits, h => Assert.Equal(3, h));

                using (var pool = manager.AquireThreadPool(5))
                {
                    Assert.Equal(5, pool.MaxThreadNum);
                    Assert.Equal(5, manager.UsedThreadCount);
                    // While the 5-thread pool is held, a further request with false as its second
                    // argument is rejected with ArgumentException.
                    Assert.Throws<ArgumentException>(() => manager.AquireThreadPool(1, false));
                }
                Assert.Equal(0, manager.UsedThreadCount);
                // After the pool is disposed, used threads drop back to 0 but the total stays 5,
                // so the total counts threads created, not threads in use.
                Assert.Equal(5, manager.TotalThreadCount);
                Assert.Throws<ArgumentOutOfRangeException>(() => manager.AquireThreadPool(0));
            }
        });

        [Fact]
        public void APoolRunsNoMoreJobsAtOnceThanItsThreadsAndHandsExceptionsToTheHandler() => Bounded(() =>
        {
            using (var pool = new LimitedConcurrencyLevelThreadPool(2))
            {
                int running = 0, maxRunning = 0, finallyRuns = 0;
                var jobs = new List<IThreadPoolJobInfo>();
                for (int i = 0; i < 8; i++)
                {
                    jobs.Add(pool.StartJob(() =>
                    {
                        // Each job records how many jobs are running as it enters, and the Sleep
                        // keeps jobs overlapping, so 8 jobs on 2 threads must reach a peak of
                        // exactly 2.
                        int now = Interlocked.Increment(ref running);
                        InterlockedMax(ref maxRunning, now);
                        Thread.Sleep(10);
                        Interlocked.Decrement(ref running);
                    }, () => Interlocked.Increment(ref finallyRuns)));
                }
                LimitedConcurrencyLevelThreadPool.WaitAll(jobs);
                // Job ids are numbered from 1 in start order.
                Assert.Equal(Enumerable.Range(1, 8), jobs.Select(j => j.JobId));
                Assert.Equal(2, maxRunning);
                Assert.Equal(8, finallyRuns);

                Exception caught = null;
                var failing = pool.StartJob(() => { throw new InvalidOperationException("boom"); },
                    () => Interlocked.Increment(ref finallyRuns), (sender, e) => caught = e.ExceptionObject);
                failing.Join();
                Assert.True(failing.IsStarted);
                Assert.Equal("boom", caught.Message);
                // The count stays at 8, so the test expects the finally callback not to run for a
                // job that throws; the exception goes to the handler instead.
                Assert.Equal(8, finallyRuns);

                var sum = 0L;
                pool.ForEach(new[] { 1L, 2L, 3L }, x => Interlocked.Add(ref sum, x));
                pool.For(10, 12, x => Interlocked.Add(ref sum, x));
                // 1+2+3 is 6, and For(10, 12) adds 10+11 for 21, giving 27, so the upper bound of
                // For is exclusive.
                Assert.Equal(27L, sum);
            }
        });

        /// <summary>
        /// Raises target to value without locks: it stops once target is already at least value or
        /// the CompareExchange succeeds, and it retries when another thread changed target in
        /// between.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }

        [Fact]
        public void AtomicBoolComparesAndExchanges()
        {
            var flag = new AtomicBool();
            // Current false matches the comparand false, so true is stored and the old false is
            // returned.
            Assert.False(flag.CompareExchange(true, false));
            Assert.True(flag.Get());
            // Comparand false no longer matches true, so nothing changes and the current true is
            // returned.
            Assert.True(flag.CompareExchange(false, false));
            Assert.True(flag == true);
            flag.Set(false);
            Assert.True(flag.Equals(new AtomicBool(false)));
            Assert.Equal(-1, flag.CompareTo(true));
        }
    }
}
