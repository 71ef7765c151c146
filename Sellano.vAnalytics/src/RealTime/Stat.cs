/*
 * Flags a caller-owned alert when a tracked value moves beyond a threshold from its last recorded
 * value; null input is ignored and every input is returned unchanged.
 */
using NLog;

namespace Sellano.vAnalytics.RealTime
{
    /// <summary>
    /// Track a value and if it changes by some amount, request an alert (client pushes data as it's updated).
    /// </summary>
    class Stat
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _name;
        /// <summary>
        /// Zero until the first alert, so early values are measured against 0.
        /// </summary>
        protected double Last;

        public Stat(string name)
        {
            _name = name;
        }

        public int? Pass(int? val, ref bool alert, int threshold)
        {
            if (val.HasValue)
            {
                Pass((double)val.Value, ref alert, (double)threshold);
            }

            return val;
        }

        public double? Pass(double? val, ref bool alert, double threshold)
        {
            if (val.HasValue)
            {
                Pass(val.Value, ref alert, threshold);
            }

            return val;
        }

        private void Pass(double v, ref bool alert, double threshold)
        {
            // Last moves only on alert, so drift accumulates: with Last 10 and threshold 5, a 13
            // keeps 10, then 16 alerts. The flag is never cleared here.
            if (System.Math.Abs(Last - v) > threshold)
            {
                Last = v;
                alert = true;
            }
        }
    }
}
