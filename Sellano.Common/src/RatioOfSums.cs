using System;

namespace Sellano.Common
{
    /// <summary>
    /// Ratio statistics of two running counters, e.g. lost and total packets since a call started.
    /// Each update gives the counters' current sums: Total is their ratio, Current the ratio of what
    /// they grew by since the previous update (0/0, NaN, when neither grew), and Peak the highest
    /// Current with the time (UTC) it was seen.
    /// </summary>
    public class RatioOfSums
    {
        private double _numerator;
        private double _denominator;

        public double Current { get; private set; }

        public double Total
        {
            get { return _numerator / _denominator; }
        }

        /// <summary>
        /// NaN until a ratio is known.
        /// </summary>
        public double Peak { get; private set; }

        public DateTime? PeakTime { get; private set; }

        public RatioOfSums()
        {
            Current = double.NaN;
            Peak = double.NaN;
        }

        public void UpdateSums(double numerator, double denominator)
        {
            Current = (numerator - _numerator) / (denominator - _denominator);
            _numerator = numerator;
            _denominator = denominator;
            if (!double.IsNaN(Current) && !double.IsInfinity(Current) && (double.IsNaN(Peak) || Current > Peak))
            {
                Peak = Current;
                PeakTime = DateTime.UtcNow;
            }
        }
    }
}
