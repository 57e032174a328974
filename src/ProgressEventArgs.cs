/*
 * Carries a named progress stage, a fractional Value and an optional Owner for progress events.
 */
using System;

namespace Zalvevex.WIF
{
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(string stage, double value)
        {
            Stage = stage;
            Value = value;
        }
        public ProgressEventArgs(ProgressEventArgs e)
            : this(e.Stage, e.Value)
        {
        }
        public ProgressEventArgs(ProgressEventArgs e, object owner) : this(e.Stage, e.Value)
        {
            Owner = owner;
        }
        public string Stage { get; private set; }
        public double Value { get; private set; }
        /// <summary>
        /// Truncates toward zero. A Value of 0.756 gives 75, PercentageLabel "(75%)", and ToString
        /// "Stage (75%)".
        /// </summary>
        public int Percentage { get { return (int)(Value * 100); } }
        public string PercentageLabel { get { return "(" + Percentage + "%)"; } }
        public object Owner { get; set; }

        public override string ToString()
        {
            return Stage + ' ' + PercentageLabel;
        }
    }
}
