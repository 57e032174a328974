/*
 * Holds one operation's result for callers that poll, subscribe or block. A derived class calls
 * Complete when the value is ready; it stores Result, marks IsCompleted, raises CompletedEvent and
 * then sets the wait handle if one was created. SyncResult blocks on a Monitor pulse fed by
 * CompletedEvent and gives up after MaxWait. Aggregate joins many results and completes with their
 * values once all of them have completed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Zalvevex.WIF
{
    public abstract class AsyncResult<T> : IAsyncResult
    {
        private bool _isCompleted;
        /// <summary>
        /// Static, so every instance with the same T shares this lock for IsCompleted; _guard is
        /// per instance and only orders wait-handle creation against Complete.
        /// </summary>
        private static readonly object _lock;
        private readonly object _guard = new object();
        private EventWaitHandle _waitHandle;

        static AsyncResult()
        {
            _lock = new object();
            DefaultMaxWait = TimeSpan.FromSeconds(30);
        }

        protected AsyncResult()
        {
            MaxWait = DefaultMaxWait;
        }

        public static TimeSpan DefaultMaxWait { get; set; }

        public event CompletedHandler CompletedEvent;

        protected void Complete(T result)
        {
            Result = result;
            IsCompleted = true;
            var ce = CompletedEvent;
            if (ce != null)
                ce(this);
            // Under _guard, a handle created earlier is set here, and one created later starts
            // signalled because IsCompleted is already true, so no waiter misses completion either
            // way.
            lock (_guard)
                if (_waitHandle != null)
                    _waitHandle.Set();
        }

        public T Result { get; private set; }

        public TimeSpan MaxWait { get; set; }

        /// <summary>
        /// Thread safe, synchronous waiting for this call to finish.
        /// Resilient to multiple concurrent calls, and early completion signals.
        /// Maximum wait is defined by "MaxWait" property (default: 30 sec).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public T SyncResult
        {
            get
            {
                if (IsCompleted)
                    return Result;
                var signal = new object();
                lock (signal)
                {
                    // The handler must take the lock on signal, which this thread holds until
                    // Monitor.Wait releases it, so a racing completion pulses only once the wait
                    // has begun. The IsCompleted recheck covers an event raised before the handler
                    // was added. On timeout Result is returned as it stands.
                    CompletedHandler eh = delegate { lock (signal) { Monitor.Pulse(signal); } };
                    CompletedEvent += eh;
                    if (IsCompleted)
                        CompletedEvent -= eh;
                    else
                        Monitor.Wait(signal, MaxWait);
                }
                return Result;
            }
        }

        public event ProgressHandler ProgressEvent;

        protected void ReportProgress(ProgressEventArgs e)
        {
            var pe = ProgressEvent;
            if (pe != null)
                pe(this, e);
        }

        public object AsyncState
        {
            get { return Result; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (_guard)
                    return _waitHandle ?? (_waitHandle = new EventWaitHandle(IsCompleted, EventResetMode.ManualReset));
            }
        }

        public bool CompletedSynchronously { get; protected set; }

        public bool IsCompleted
        {
            get { lock (_lock) return _isCompleted; }
            private set { lock (_lock) _isCompleted = true; }
        }

        public delegate void CompletedHandler(AsyncResult<T> ar);

        public delegate void ProgressHandler(AsyncResult<T> me, ProgressEventArgs e);

        public class Aggregate : AsyncResult<T[]>
        {
            private readonly AsyncResult<T>[] _all;
            private int _tallied;

            /// <summary>
            /// The final Tally catches items that completed before they were subscribed; an empty
            /// array completes at once with an empty result.
            /// </summary>
            public Aggregate(AsyncResult<T>[] items)
            {
                _all = new AsyncResult<T>[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    _all[i] = items[i];
                    // Progress is re-raised with new args carrying the same Stage and Value, with
                    // Owner set to the aggregate.
                    _all[i].ProgressEvent += (ar, p) => ReportProgress(new ProgressEventArgs(p.Stage, p.Value) { Owner = this });
                    _all[i].CompletedEvent += delegate { Tally(); };
                }
                Tally();
            }

            public AsyncResult<T> this[int index]
            {
                get { return _all[index]; }
            }

            public int Count
            {
                get { return _all.Length; }
            }

            private void Tally()
            {
                // Each item's completion calls this method, and it returns until every item
                // reports completed; only the first call that sees them all completes.
                if (_all.Count(ar => ar.IsCompleted) < _all.Length || Interlocked.Exchange(ref _tallied, 1) == 1)
                    return;
                // Values follow the order of the items array, not the order in which the items
                // completed.
                var all = new T[_all.Length];
                for (int i = 0; i < _all.Length; i++)
                    all[i] = (_all[i].Result);
                Complete(all);
            }
        }
    }
}
