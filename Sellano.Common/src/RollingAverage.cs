using System;

namespace Sellano.Common
{
    /// <summary>
    /// Running statistics of a stream of values: the last value, the average of all values so far,
    /// and the highest value with the time (UTC) it was seen.
    /// </summary>
    public class RollingAverage
    {
        private double _sum;
        private long _count;

        public double Current { get; private set; }

        /// <summary>
        /// NaN until a value arrives.
        /// </summary>
        public double Average
        {
            get { return _sum / _count; }
        }

        /// <summary>
        /// NaN until a value arrives.
        /// </summary>
        public double Peak { get; private set; }

        public DateTime? PeakTime { get; private set; }

        public RollingAverage()
        {
            Current = double.NaN;
            Peak = double.NaN;
        }

        public void UpdateAverage(double value)
        {
            Current = value;
            _sum += value;
            _count++;
            if (double.IsNaN(Peak) || value > Peak)
            {
                Peak = value;
                PeakTime = DateTime.UtcNow;
            }
        }
    }
}
