/*
 * Exercises the library's asynchronous results, persistence, progress, threading and stopwatch
 * types from the caller's side. SquareFactory plugs a thread-pool builder into AsyncResultFactory.
 * Two tests drive it through separate instances that share one temp folder, so persistence is
 * shown by a fresh instance finding the earlier result. A static build counter, read at the start
 * of each test, shows whether a result was rebuilt or restored. The other tests check aggregation
 * and waiting, nested progress fractions, abort and cancellation, worker fan-out with exception
 * rethrow, and stopwatch timing and formatting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zalvevex.WIF;

namespace Zalvevex.WIF.Tests
{
    /// <summary>
    /// A caller's factory: builds {n, n*n} on a worker thread and keeps results in a folder.
    /// </summary>
    class SquareFactory : AsyncResultFactory<int, int[]>
    {
        /// <summary>
        /// Static, so it counts builds across every instance and test; tests record it first and
        /// compare differences rather than absolute values.
        /// </summary>
        public static int Builds;
        readonly string _folder, _version;
        readonly List<Record> _records = new List<Record>();

        public SquareFactory(string folder, string version = "1")
        {
            _folder = folder;
            _version = version;
        }

        protected override string Folder { get { return _folder; } }
        protected override List<Record> Records { get { return _records; } }
        protected override string Version { get { return _version; } }
        /// <summary>
        /// Each call gets its own Builder, so concurrent builds never share bootstrapper state.
        /// </summary>
        protected override BaseBootstrapper NewBootstrapper() { return new Builder(); }

        class Builder : BaseBootstrapper
        {
            /// <summary>
            /// Returns at once and finishes on a pool thread, so callers first see a pending result
            /// that completes later. Progress is reported before Complete, so it arrives while the
            /// result is still pending.
            /// </summary>
            public override BaseBootstrapper Init(Record record, int item)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Interlocked.Increment(ref Builds);
                    ReportProgress(new ProgressEventArgs("square", 1));
                    Complete(new[] { item, item * item });
                });
                return this;
            }
        }
    }

    /// <summary>
    /// Exposes Complete so a test decides exactly when, and from which thread, the result finishes.
    /// </summary>
    class Later : AsyncResult<int>
    {
        public void Finish(int value) { Complete(value); }
    }

    public class AsyncProgressTimingTests
    {
        /// <summary>
        /// A unique path per call, so no test reads files persisted by another; the path is only
        /// combined here, not created.
        /// </summary>
        static string NewFolder() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")); }

        [Fact]
        public void FactoryBuildsPersistsAndRestoresInALaterInstance()
        {
            string folder = NewFolder();
            int builds = SquareFactory.Builds;
            // The key carries a trailing '#', yet the later lookups use "seven" without it, so the
            // stored entry is found by the bare name.
            var first = new SquareFactory(folder).GetResult(7, "seven#", null);
            Assert.Equal(new[] { 7, 49 }, first.SyncResult);
            // The pause allows for the result file being written after SyncResult has already
            // returned; exactly one ".de" file is expected in the version "1" subfolder.
            Thread.Sleep(100);
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "1"), "*.de"));

            var second = new SquareFactory(folder);
            Assert.True(second.IsPersisted("seven"));
            Assert.Equal(new[] { 7, 49 }, second.GetResult(7, "seven", null).SyncResult);
            // The prefix "sev" is expected to find the same result, and the next assertion shows
            // that none of these lookups built it again.
            Assert.Equal(new[] { 7, 49 }, second.GetPersistedResult("sev", null).SyncResult);
            Assert.Equal(builds + 1, SquareFactory.Builds);
            Assert.Null(second.GetPersistedResult("eight", null));

            // A factory with a different version is expected to ignore the version "1" entries and
            // remove their folder.
            var newer = new SquareFactory(folder, "2");
            Assert.False(newer.IsPersisted("seven"));
            Assert.False(Directory.Exists(Path.Combine(folder, "1")));
        }

        [Fact]
        public void PersistStoresAResultWithoutARecord()
        {
            string folder = NewFolder();
            int builds = SquareFactory.Builds;
            // Persist stores a value directly, so the build count stays unchanged when a later
            // instance serves it.
            new SquareFactory(folder).Persist(new[] { 3, 9 }, "three#");
            var later = new SquareFactory(folder);
            Assert.True(later.IsPersisted("three"));
            Assert.Equal(new[] { 3, 9 }, later.GetResult(3, "three", null).SyncResult);
            Assert.Equal(builds, SquareFactory.Builds);

            // A damaged result file is rebuilt, rewritten and restored by the next instance.
            File.WriteAllText(Path.Combine(folder, "1", "three"), "garbage");
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Equal(new[] { 3, 9 }, new SquareFactory(folder).GetResult(3, "three", null).SyncResult);
            // The time bound shows the damaged file is handled promptly by a rebuild rather than
            // by a long wait.
            Assert.True(watch.Elapsed.TotalSeconds < 5);
            Thread.Sleep(100);
            // A third instance restores the rewritten file, so the whole test adds only one build.
            Assert.Equal(new[] { 3, 9 }, new SquareFactory(folder).GetResult(3, "three", null).SyncResult);
            Assert.Equal(builds + 1, SquareFactory.Builds);
        }

        [Fact]
        public void AsyncResultsAggregateWaitAndSignal()
        {
            var a = new Later();
            var b = new Later();
            var all = new AsyncResult<int>.Aggregate(new AsyncResult<int>[] { a, b });
            int completions = 0;
            all.CompletedEvent += _ => completions++;
            WaitHandle handle = a.AsyncWaitHandle;
            Assert.False(handle.WaitOne(0));
            b.Finish(2);
            Assert.False(all.IsCompleted);
            // a finishes 100 ms later on a pool thread, so a.SyncResult must block until then and
            // return 1.
            ThreadPool.QueueUserWorkItem(_ => { Thread.Sleep(100); a.Finish(1); });
            Assert.Equal(1, a.SyncResult);
            Assert.True(handle.WaitOne(1000));
            // The aggregate keeps the order of its inputs, not the order they finished: b finished
            // first, yet 2 comes second.
            Assert.Equal(new[] { 1, 2 }, all.SyncResult);
            Assert.Equal(1, completions);
            Assert.Equal(all.Result, all.AsyncState);
            Assert.True(new AsyncResult<int>.Aggregate(new AsyncResult<int>[0]).IsCompleted);
            // MaxWait limits how long SyncResult blocks; with no Finish call it gives up after
            // about 50 ms and returns default(int), 0.
            var slow = new Later { MaxWait = TimeSpan.FromMilliseconds(50) };
            Assert.Equal(0, slow.SyncResult);
        }

        [Fact]
        public void ProgressMovesMonotonicallyThroughNestedLevels()
        {
            var pk = new ProgressKeeper();
            var seen = new List<double>();
            // Records every published value so the test can check that progress never goes
            // backwards.
            pk.PropertyChanged += (s, e) => { if (e.PropertyName == "ComputeProgress") seen.Add(pk.ComputeProgress); };
            Assert.True(pk.Enter(2));
            for (int i = 0; i < 2; i++)
            {
                Assert.True(pk.Enter(4));
                for (int j = 0; j < 4; j++)
                    Assert.True(pk.AdvanceToNextFractionInterval());
                pk.Leave();
                Assert.True(pk.AdvanceToNextFractionInterval());
            }
            pk.Leave();
            Assert.Equal(1, pk.ComputeProgress, 9);
            Assert.Equal(0, seen.First());
            Assert.Equal(seen.OrderBy(x => x), seen);
            // The outer level has 2 intervals and the inner level 4, so each inner step is 1/8;
            // after the second inner step of the first outer interval, progress is 2/8 = 0.25.
            Assert.Contains(0.25, seen);
            Assert.Equal("progress=1, end=1", pk.DbgStr);
        }

        [Fact]
        public void AbortStopsProgressAndCancelsTheToken()
        {
            var pk = new ProgressKeeper();
            pk.Enter(4);
            // Taken before the abort to show that a token already handed out is cancelled too.
            CancellationToken early = pk.CancellationToken;
            pk.IsAbortDesired = true;
            Assert.True(early.IsCancellationRequested);
            Assert.False(pk.AdvanceToNextFractionInterval());
            Assert.False(pk.Enter(2));

            // Setting the flag before the token is first read still gives an already cancelled
            // token.
            var later = new ProgressKeeper { IsAbortDesired = true };
            Assert.True(later.CancellationToken.IsCancellationRequested);

            var overridden = new ProgressKeeper();
            overridden.SetIsAbortDesiredOverride(flag => true);
            Assert.True(overridden.IsAbortDesired);

            // Wrapping copies the inner text and fraction and adds an owner; 0.999 shows as 99%,
            // so the percentage is truncated, not rounded to 100.
            var e = new ProgressEventArgs(new ProgressEventArgs("load", 0.999), "me");
            Assert.Equal(new object[] { "load (99%)", "me" }, new object[] { e.ToString(), e.Owner });
            StatusEventArgs status = "ready";
            Assert.Equal("ready", (string)status);
        }

        [Fact]
        public void ThreadsRunEveryIndexAndRethrow()
        {
            var seen = new int[4];
            // Each of the 4 indices must run exactly once; Interlocked keeps workers from racing
            // on the counts.
            MultiThreading.Run((int i, int n, object data, ref Exception ex) => { Interlocked.Increment(ref seen[i]); }, null, 4);
            Assert.Equal(new[] { 1, 1, 1, 1 }, seen);
            Assert.Throws<InvalidOperationException>(() => MultiThreading.Run((int i, int n, object data, ref Exception ex) =>
            {
                // Only worker 1 reports an exception through its ref parameter, and Run is
                // expected to rethrow it on the calling thread.
                if (i == 1) ex = new InvalidOperationException("worker");
            }, null, 3));
            var subs = new int[2];
            // Each delegate receives its position as the index, so the first writes 10 and the
            // second 11.
            MultiThreading.RunSubs(null, (int i, int n, object d, ref Exception ex) => subs[0] = i + 10, (int i, int n, object d, ref Exception ex) => subs[1] = i + 10);
            Assert.Equal(new[] { 10, 11 }, subs);
            Assert.Throws<ArgumentException>(() => MultiThreading.RunSubs(null, (int i, int n, object d, ref Exception ex) => ex = new ArgumentException()));
            Assert.Equal(Log.LogLevel.Info, Log.Level);
            MultiThreading.PinCurrentThreadToCpuCore(0);

            var data = new List<int[]> { new int[1], new int[1] };
            // Each list item is passed to the action as an object, so both arrays get 5.
            SysUtils.RunMultithreaded(2, o => ((int[])o)[0] = 5, data);
            Assert.Equal(new[] { 5, 5 }, data.Select(x => x[0]));
            Assert.True(SysUtils.SuggestedThreadsCount >= 1);
        }

        [Fact]
        public void StopWatchMeasuresPausesAndCountsDown()
        {
            var sw = new SysUtils.WIFStopWatch("t");
            Thread.Sleep(200);
            // The upper bound leaves room for scheduler delay beyond the 200 ms sleep.
            Assert.InRange(sw.Seconds, 0.19, 0.5);
            sw.Pause();
            double paused = sw.Seconds;
            Thread.Sleep(50);
            Assert.Equal(paused, sw.Seconds);
            sw.Go();
            Assert.True(sw.Milliseconds >= 190);
            sw.SecondsRemaining = 10;
            // Set to 10 and read back at once, the remaining time has dropped by less than a
            // second.
            Assert.InRange(sw.SecondsRemaining, 9, 10);
            sw.Restart();
            Assert.True(sw.Seconds < 0.1);
            sw.Reset();
            Assert.Equal(0, sw.Seconds);
            sw.Seconds = 75.5;
            // 75.5 seconds is 1 minute and 15.5 seconds; the text is 10 characters wide, and
            // StringToSeconds parses it back.
            Assert.Equal("  1m 15.5s", sw.ToString());
            Assert.Equal(75.5, SysUtils.WIFStopWatch.StringToSeconds(sw.ToString()), 6);
            sw.Seconds = 2.5;
            Assert.Equal(2.5, SysUtils.WIFStopWatch.StringToSeconds(sw.ToString()), 6);
            Assert.True(WifShared.GlobalTime.Seconds > 0);
            Assert.True(SysUtils.TimeReferenceMeasureSingleThread() > 0);
        }

        [Fact]
        public void StopWatchParsesItsMillisecondOutput()
        {
            var sw = new SysUtils.WIFStopWatch { Seconds = 0.123456 };
            // Values under a second print in milliseconds: 0.123456 s becomes 123.456 ms, again 10
            // characters wide.
            Assert.Equal(" 123.456ms", sw.ToString());
            Assert.Equal(0.123456, SysUtils.WIFStopWatch.StringToSeconds(sw.ToString()), 6);
        }
    }
}
