using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvevex.WIF
{
    public static class MultiThreading
    {
        /// <summary>
        /// A worker reports failure by setting threadException; Run throws it only after every
        /// worker has finished.
        /// </summary>
        public delegate void ThreadWorkerSub(int ThreadIndex, int numThreads, object threadData, 
           ref Exception threadException); // !! must be passed by ref

        class ThreadStartArguments
        {
            public ThreadWorkerSub _op;
            public int _myThreadI;
            public int _numThreads;
            public Exception _ex;
            public object _threadData;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThread();
        [DllImport("kernel32.dll")]
        private static extern IntPtr SetThreadAffinityMask(IntPtr hThread, IntPtr dwThreadAffinityMask);
        public static void PinCurrentThreadToCpuCore(int threadI)
        {
            // Pin to 0-2, 2-4, 4-6, 8-10 pairs of real CPU cores in inverted order (hyper-threaded cores listed in ascending order)
            // Use it in case of heavy memory operations (e.g. image filtering)
            int cpuI = threadI * 2;
            // Wraps indices past the core count onto the odd CPUs. With 4 CPUs, threads 0 to 3 get
            // 0, 2, 1, 3, which the inversion below turns into 3, 1, 2, 0.
            if (cpuI >= Environment.ProcessorCount)
                cpuI = (cpuI % Environment.ProcessorCount + 1) % Environment.ProcessorCount;
            // invert cpu core list
            cpuI = Environment.ProcessorCount - 1 - cpuI;
            // The mask has exactly one bit set, so the thread may run only on that logical CPU.
            SetThreadAffinityMask(GetCurrentThread(), new IntPtr(1L << cpuI));
        }


        private static int _ThreadsCount = 0;
        public static int RunningThreadsCount { get { return _ThreadsCount; } }
        static void ThreadStartWorkerSub(object _params)
        {
            ThreadStartArguments tsArgs = (ThreadStartArguments)_params;
            // A thrown exception is kept like a reported one, so the caller restores logging and
            // the thread count before rethrowing it.
            try { tsArgs._op(tsArgs._myThreadI, tsArgs._numThreads, tsArgs._threadData, ref tsArgs._ex); }
            catch (Exception e) { tsArgs._ex = e; }
        }
        /// <summary>
        /// Runs func on the suggested number of threads; RunSubs() is mostly meant for cases when funcs.Length > 1
        /// </summary>
        /// <param name="func"></param>
        /// <param name="threadData"></param>
        public static void Run(ThreadWorkerSub func, object threadData)
        {
            Run(func, threadData, SysUtils.SuggestedThreadsCount); 
        }
        public static void Run(ThreadWorkerSub func, object threadData, int numThreads)
        {
            Exception ex = null;
            // A single thread runs on the caller, and logging is left on.
            if (numThreads == 1)
            { func(0, 1, threadData, ref ex); }
            else
            {
                // if threading, turn off logging because logging isn't thread safe
                Log.LogLevel logLevelSaved = Log.Level;
                Log.Level = Log.LogLevel.Off;

                var tsArgs = new ThreadStartArguments[numThreads];
                for (int i = 0; i < tsArgs.Length; i++)
                {
                    // Separate arguments per worker, so each exception slot belongs to one worker
                    // only.
                    tsArgs[i] = new ThreadStartArguments { _op = func, _myThreadI = i, _numThreads = numThreads, _threadData = threadData, _ex = ex };
                    Interlocked.Increment(ref _ThreadsCount);
                }
                // Blocks until every item is done; Parallel.ForEach may run several items on the
                // same pool thread, so numThreads is the number of slices, not a promise of that
                // many OS threads.
                Parallel.ForEach(tsArgs, o => ThreadStartWorkerSub(o));
                // When several workers fail, the one with the highest index wins and the others
                // are dropped.
                for (int i = 0; i < tsArgs.Length; i++)
                {
                    Interlocked.Decrement(ref _ThreadsCount);
                    if (tsArgs[i]._ex != null)
                        ex = tsArgs[i]._ex;
                }

                Log.Level = logLevelSaved;
            }
            if (ex != null)
                throw ex;
        }
        public static void RunSubs(object threadData, params ThreadWorkerSub[] funcs)
        {
            int numThreads = funcs.Length;
            // When only one thread is suggested, all funcs run in order on the caller, each seeing
            // index 0 of 1 and sharing one exception slot.
            if (SysUtils.SuggestedThreadsCount == 1)
                numThreads = 1;

            Exception ex = null;
            if (numThreads == 1)
            {
                foreach (var func in funcs) 
                    func(0, 1, threadData, ref ex);
            }
            else
            {
                // if threading, turn off logging because logging isn't thread safe
                Log.LogLevel logLevelSaved = Log.Level;
                Log.Level = Log.LogLevel.Off;

                var tsArgs = new ThreadStartArguments[numThreads];
                for (int i = 0; i < tsArgs.Length; i++)
                {
                    // Index i passed to a worker is its position in funcs.
                    tsArgs[i] = new ThreadStartArguments {  _op = funcs[i], _myThreadI = i, _numThreads = numThreads, _threadData = threadData, _ex = ex };
                    Interlocked.Increment(ref _ThreadsCount);
                }
                Parallel.ForEach(tsArgs, o => ThreadStartWorkerSub(o)); // wait for all pointed threads to finish.
                for (int i = 0; i < tsArgs.Length; i++)
                {
                    Interlocked.Decrement(ref _ThreadsCount);
                    if (tsArgs[i]._ex != null)
                        ex = tsArgs[i]._ex;
                }

                Log.Level = logLevelSaved;
            }
            if (ex != null)
                throw ex;
        }

    }
}
