using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Zalvevex.WIF
{
    /// <summary>
    /// Class that calculates subinterval fractions of the progress in execution of code.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Overall computational progress and the end of the current computation are accessable via ComputeProgress and ComputeEnd, respectively,
    /// which value is between 0 (no computation done) and 1 (everything in requested computation is complete).
    /// </para>
    /// <para>
    /// <code>
    /// Required usage pattern:
    /// ProgressKeeper pk = new ProgressKeeper; // progress is initially 0, ready to do computation
    /// bool ok = true;
    /// if (pk.Enter(totalcount))
    /// ? for (int i = 0; i < totalcount; i++)
    ///   ? if (i == 0 || !pk.AdvanceToNextFractionInterval()) return;  // supposed to be true all time, <i>totalcount</i> = <i>validatecount</i> + 1
    ///   ? if (!is one of <i>totalcount</i> - 1 cases) continue;
    ///   ? if (has values of i and j for 2-dimensional case)
    ///   ? ? for (int j = 0; j < totalcount; j++)
    ///     ? if (j == 0 || !pk.AdvanceToNextFractionInterval()) return;  // make sure it hasn't been aborted
    ///     ? if (!is one of <i>totalcount</i> - 1 cases) continue;
    ///     ? ok = <result of checking the j-th case and storing result order for sorting>
    ///   ? else
    ///     ? ok = <result of checking the i-th case and storing result order for sorting>
    ///   ? if (!ok) break;
    ///   ? if (!pk.AdvanceToNextFractionInterval()) return;  // already know we'll continue
    /// pk.Leave();
    /// if (ok)
    ///   ? <code for successful method result>,
    ///   ? <original result may be used for single, final check>,
    /// ? return
    /// return ...
    /// </code>
    /// 
    /// Of real importance (as shown) is that some manner a call to <c>AdvanceToNextFractionInterval()</c>follow
    /// every subinterval computation, and this function must know how many subintervals there are as it is called.
    /// </para>
    /// </remarks>
    [DebuggerDisplay("{DbgStr}")]
    public class ProgressKeeper : INotifyPropertyChanged
    {
        /// <summary>
        /// The proportion of the computation complete as determined by the calls to Advance().
        /// </summary>
        private double _computeProgress;
        /// <summary>
        /// The fraction that represents the expected termination of the currently nested 
        /// </summary>
        private double _computeEnd;
        private string _info;
        private Func<bool, bool> _isAbortDesiredOverride;
        private bool _isAbortDesired;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// The starting value of ComputeProgress upon nesting begunning level of monitoring (the value of _computeProgress below).
        /// </summary>
        private Stack<double> _progressBgnStack;
        /// <summary>
        /// The value of ComputeEnd upon nesting a new level of monitoring.
        /// </summary>
        private Stack<double> _progressEndStack;
        /// <summary>
        /// The fraction pairs that represent forward segments of potential progress.
        /// For example, if-else is [0,1]=[atfi,else] and a loop with sorting and iterative optimization is [0,0.6,1]=[k*d+atosc,atosc,else].
        /// </summary>
        private Stack<double[]> _progressFractionStack;
        /// <summary>
        /// Set by Leave and cleared by Enter and Advance; tells the next Advance that a nested
        /// level already carried progress to its end.
        /// </summary>
        private bool _lastCallWasLeave;
        public double ComputeProgress
        {
            get { return _computeProgress; }
            set
            {
                _computeProgress = value;
                OnPropertyChanged("ComputeProgress");
            }
        }
        public double ComputeEnd
        {
            get { return _computeEnd; }
            set
            {
                _computeEnd = value;
                OnPropertyChanged("ComputeEnd");
            }
        }
        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                OnPropertyChanged("Info");
            }
        }
        public void SetIsAbortDesiredOverride(Func<bool, bool> eval)
        {
            _isAbortDesiredOverride = eval;
        }
        public bool IsAbortDesired
        {
            // The override receives the stored flag and may replace it; without one the flag is
            // returned unchanged.
            get { return (_isAbortDesiredOverride ?? (_ => _))(_isAbortDesired); }
            set
            {
                _isAbortDesired = value;
                // A source that already exists is cancelled here; one created later by the getter
                // starts cancelled.
                if (_isAbortDesired && _cancellationTokenSource != null)
                    _cancellationTokenSource.Cancel();
                OnPropertyChanged("IsAbortDesired");
            }
        }
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                if (_cancellationTokenSource == null && _isAbortDesired)
                    (_cancellationTokenSource = new CancellationTokenSource()).Cancel();
                return _cancellationTokenSource ??
                    (_cancellationTokenSource = new CancellationTokenSource());
            }
            set
            {
                _cancellationTokenSource = value;
            }
        }
        public CancellationToken CancellationToken
        {
            get { return CancellationTokenSource.Token; }
        }
        public ProgressKeeper()
        {
            _computeProgress = 0.0;
            _computeEnd = 1.0;
            _info = "";
            _isAbortDesired = false;
            _progressBgnStack = new Stack<double>();
            _progressEndStack = new Stack<double>();
            _progressFractionStack = new Stack<double[]>();
        }
        /// <summary>
        /// This entry point allows a method to enter a segment of computation
        /// described by a vector of fractional endpoints in the non-negative
        /// integers that total the number of subintervals in the new level
        /// of computation. Thus, if the current segments complete at 30% of
        /// total compution, and this fragment of computation will report 4
        /// times intermediate computational progress before completion of
        /// this segment of computation, <c>Enter(.0, .7, .85, .95, 1)</c>
        /// will begin advance the computation from 30% to 70%, and after any
        /// checkpoint in the new computational segment up to the 85%, and likewise
        /// through 95% to 100%. Upon subsequent entry, the computational
        /// segment will resume from the last percentage completed. Again the previous
        /// example, if the fragment of computation above regains the thread after
        /// 92%, after the Enter(List&lt;double&gt;) continues we are at 95% complete.
        /// If our new level of computation expects to use 10 future checkpoints,
        /// the endpoints could be expressed as
        /// <code>
        /// if (progresskeeper.Enter(result.Count, .7, .8, .85, .9, .95, 1)) {...
        /// </code>
        /// However to minimize code, only the length of the intervals is required, so
        /// .7-.3=.4, .8-.7=.1, .85-.8=.05, .9-.85=.05, .95-.9=.05, and 1-.95=.05
        /// to total of 10 intervals is sufficient because the call can and will fill out
        /// the missing fractional pieces of all zero intervals at the beginning, at the end,
        /// or out of sequential order so the result is the same as above, i.e.,
        /// <code>
        /// if (progresskeeper.Enter(10, .4, .1, .05, .05, .05, .05)) {...
        /// </code>
        /// works as well, and accomplishes the same thing with less code.
        /// </summary>
        /// <param name="completionfractions">
        /// A set of non-negative integers describing either the length of
        /// nonnegative subintervals from 0 to 1, or whatever used to describe
        /// the ratios of the fractions of those intervals to 0 to 1, e.g., (while
        /// [0,.25,.5,.75,1] [0,1/4,1/2,3/4,1], [0,2,2,2,2], and, well, all the
        /// other possible arrangements),
        /// </param>
        public bool Enter(params double[] completionfractions)
        {
            double[] fractionIntervals;
            // One positive count n becomes n+1 evenly spaced endpoints: Enter(4) gives [0, .25,
            // .5, .75, 1]. The cast truncates, so 2.7 counts as 2.
            if (completionfractions.Length == 1 && completionfractions[0] > 0)
            {
                fractionIntervals = new double[(int)completionfractions[0] + 1];
                for (int ifrac = 0; ifrac < fractionIntervals.Length; ifrac++)
                    fractionIntervals[ifrac] = ifrac / (double)(fractionIntervals.Length - 1);
            }
            else
            {
                // Otherwise the values are the endpoints themselves, only padded with a leading 0
                // and a trailing 1 when absent: Enter(.7, .85) gives [0, .7, .85, 1], and Enter(0)
                // gives [0, 1].
                var fracL = completionfractions.ToList();
                if (fracL[0] != 0) fracL.Insert(0, 0);
                if (fracL.Last() != 1) fracL.Add(1);
                fractionIntervals = fracL.ToArray();
            }
            // The three stacks are pushed and popped together and must stay the same depth;
            // Advance and Leave read their tops as one level.
            _progressBgnStack.Push(_computeProgress);
            _progressEndStack.Push(_computeEnd);
            _progressFractionStack.Push(fractionIntervals);
            // With progress .3, end .7 and Enter(4), the level spans .3 to .7 and end becomes .3 +
            // .25 × .4 = .4.
            _computeEnd = _computeProgress + fractionIntervals[1] * (_computeEnd - _computeProgress);
            ComputeProgress = _computeProgress;
            _lastCallWasLeave = false;
            // The level is pushed even when abort is already desired and false is returned.
            return !IsAbortDesired;
        }
        /// <summary>
        /// Expected to follow an Enter() and a set of <c>AdvanceToNextFractionInterval()</c> calls,
        /// to guarantee the computational progress nests into the progress in the method that called
        /// this method. (Should only be called if return true occurs for each <c>AdvanceToNextFractionInterval()</c>
        /// call before Leave()).
        /// </summary>
        public void Leave()
        {
            // Progress and end only rise to the parent level's saved end, never fall. Assigning
            // _computeEnd directly raises no ComputeEnd notification, here and in Advance.
            _progressBgnStack.Pop();
            var progressEnd = _progressEndStack.Pop();
            if (_computeProgress < progressEnd)
                ComputeProgress = progressEnd;
            if (_computeEnd < progressEnd)
                _computeEnd = progressEnd;
            _progressFractionStack.Pop();
            _lastCallWasLeave = true;
        }
        public bool AdvanceToNextFractionInterval()
        {
            // Returns before touching any stack, so an abort leaves progress where it was.
            // Otherwise an Enter must be open: Peek on empty stacks throws
            // InvalidOperationException.
            if (IsAbortDesired) return false;
            var progressBgn = _progressBgnStack.Peek();
            var progressEnd = _progressEndStack.Peek();
            var fracs = _progressFractionStack.Peek();
            var index = 1;
            double frac = fracs[index];
            double range = progressEnd - progressBgn;
            double progress = progressBgn + range * frac;
            // Finds the first endpoint lying above the current progress, stopping at the level's
            // last one. With begin .3, range .4 and progress .3, that is index 1 and progress .4.
            while (progress <= _computeProgress && index < fracs.Length - 1)
            {
                index++;
                frac = fracs[index];
                progress = progressBgn + range * frac;
            }
            // After a Leave, progress stays and only the end rises to the found endpoint: with
            // progress .5, the loop skips .4 and .5 and the end becomes .6.
            if (_lastCallWasLeave)
            {
                double frac2 = range * fracs[index];
                double progressEnd2 = progressBgn + frac2;
                if (_computeEnd < progressEnd2)
                    _computeEnd = progressEnd2;
            }
            else
            {
                // Progress moves to the found endpoint and end to the one after, clamped at the
                // last: continuing the example, progress .4 and end .3 + .4 × .5 = .5.
                index = index < fracs.Length - 1 ? index + 1 : index;
                double frac2 = range * fracs[index];
                double progressEnd2 = progressBgn + frac2;
                if (_computeProgress < progress)
                    ComputeProgress = progress;
                if (_computeEnd < progressEnd2)
                    _computeEnd = progressEnd2;
            }
            _lastCallWasLeave = false;
            return true;
        }
        public string DbgStr
        {
            [DebuggerStepThrough]
            get { return "progress=" + MathUtils.NumberToSignificantDigitString(_computeProgress, 2, 0, true) +
                         ", end=" + MathUtils.NumberToSignificantDigitString(_computeEnd, 2, 0, true); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The local copy keeps a handler removed by another thread after the null check from
            // causing a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Calls are compiled away unless DEBUG is defined; throws when the name is no property of
        /// this instance.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
                throw new Exception("Invalid property name: " + propertyName);
        }



    }
}
