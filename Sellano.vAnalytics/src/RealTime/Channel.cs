/*
 * Holds the live media statistics for one call direction and tracks whether any of them changed
 * since the last poll. Numeric setters pass each new value to a per-metric Stat, with a threshold
 * and a reference to the shared _isChanged flag. The resolution and peak setters raise that flag
 * themselves. Packet loss arrives either as error and total counts or as a ratio, and each path
 * updates the current, total and peak figures together. A reader consumes the change flag through
 * IsStatChanged, which clears it.
 */
using System;
using Newtonsoft.Json;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.RealTime
{
    public class Channel
    {
        [JsonIgnore]
        internal Stat StatFrameRate = new Stat("frameRate");
        [JsonIgnore]
        internal Stat StatBitRate = new Stat("bitRate");
        [JsonIgnore]
        internal Stat StatPacketLossRate = new Stat("packetLossRate");
        [JsonIgnore]
        internal Stat StatTotalPacketLossRate = new Stat("totalPacketLossRate");
        [JsonIgnore]
        internal Stat StatJitter = new Stat("jitter");
        [JsonIgnore]
        internal Stat StatLatency = new Stat("latency");

        [JsonIgnore]
        private readonly RatioOfSums _packetLoss = new RatioOfSums();
        [JsonIgnore]
        private readonly RollingAverage _packetLossAvg = new RollingAverage();

        public string Codec;

        private static Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Thresholds are in each metric's own unit. They are passed to Stat.Pass and reused by
        /// Similiar as the largest difference still treated as equal.
        /// </summary>
        private static int jitterThreshold         = 10;
        private static int latencyThreshold        = 10;
        private static double packetLossThreshold  = 0.001;
        private static double frameRateThreshold   = 2;
        private static int bitRateThreshold        = 2048;

        private double? _frameRate;
        public double? FrameRate
        {
            get { return _frameRate; }
            // The field takes the return value of Pass, not the raw value assigned; the other
            // threshold-checked setters follow the same pattern.
            set { _frameRate = StatFrameRate.Pass(value, ref _isChanged, frameRateThreshold); }
        }
        private string _resolution;
        public string Resolution
        {
            get { return _resolution; }
            set { _resolution = value;  _isChanged = true; }
        }
        private int? _bitRate;
        public int? BitRate
        {
            get { return _bitRate; }
            set { _bitRate = StatBitRate.Pass(value, ref _isChanged, bitRateThreshold); }
        }
        private int? _jitter;
        public int? Jitter
        {
            get { return _jitter; }
            set { _jitter = StatJitter.Pass(value, ref _isChanged, jitterThreshold); }
        }
        private int? _latency;
        public int? Latency
        {
            get { return _latency; }
            set { _latency = StatLatency.Pass(value, ref _isChanged, latencyThreshold); }
        }
        private double? _packetLossRate;
        public double? PacketLossRate
        {
            get { return _packetLossRate; }
            set { _packetLossRate = StatPacketLossRate.Pass(value, ref _isChanged, packetLossThreshold); }
        }
        private double? _totalPacketLoss;
        public double? TotalPacketLossRate
        {
            get { return _totalPacketLoss; }
            set
            {
                _totalPacketLoss = StatTotalPacketLossRate.Pass(value, ref _isChanged, packetLossThreshold);
            }
        }
        private double? _peakPacketLoss;
        public double? PeakPacketLoss
        {
            get { return _peakPacketLoss; }
            set
            {
                // The peak only rises: a value not above the current peak is ignored. A comparison
                // involving null is false, though, so a null on either side gets assigned.
                if (_peakPacketLoss >= value) { return; }
                _peakPacketLoss = value;
                _isChanged = true;
            }
        }
        private DateTime? _peakPacketLossTime;
        public DateTime? PeakPacketLossTime
        {
            get { return _peakPacketLossTime; }
            set
            {
                // Unlike the peak, the time is stored unconditionally; only a differing value
                // marks a change.
                if (_peakPacketLossTime != value) { _isChanged = true; }
                _peakPacketLossTime = value;
            }
        }

        /// <summary>
        /// Peak-loss time must match exactly, and the other metrics must fall within their
        /// thresholds: jitter 12 against 20 differs by 8 and passes, while 12 against 31 fails. Bit
        /// rate, resolution and total loss are not compared. If only one side has a value, reading
        /// .Value throws and the catch returns false.
        /// </summary>
        public bool Similiar(Channel other)
        {
            try
            {
                if (PeakPacketLossTime != other.PeakPacketLossTime) return false;
                if ((PacketLossRate != other.PacketLossRate) && (Math.Abs(PacketLossRate.Value - other.PacketLossRate.Value) > packetLossThreshold))
                    return false;
                if ((Jitter != other.Jitter) && (Math.Abs(Jitter.Value - other.Jitter.Value) > jitterThreshold)) return false;
                if ((Latency != other.Latency) && (Math.Abs(Latency.Value - other.Latency.Value) > latencyThreshold)) return false;
                if ((FrameRate != other.FrameRate) && Math.Abs(FrameRate.Value - other.FrameRate.Value) > frameRateThreshold) return false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "Caught an exception in Channel.Similiar");
            }

            return false;
        }

        private bool _isChanged;

        [JsonIgnore]
        internal bool IsStatChanged
        {
            get
            {
                // Reading clears the flag, so a second read with no change in between returns
                // false, and two consumers reading in turn see a change only once.
                var changed = _isChanged;

                _isChanged = false;

                return changed;
            }
        }

        public void UpdatePacketLoss(double? packetsError, double? packetsTotal)
        {
            if (packetsError == null || packetsTotal == null) { return; }

            // Correct for possibly bad input data.
            if (packetsError > packetsTotal) { packetsTotal = packetsError; }

            // After the correction above, 12 errors against 10 packets enter the sums as 12 of 12.
            _packetLoss.UpdateSums(packetsError.Value, packetsTotal.Value);

            // Each figure goes through its property setter, so threshold handling and the change
            // flag apply just as they do for direct assignment.
            PacketLossRate = NumberOrNull(_packetLoss.Current);
            TotalPacketLossRate = NumberOrNull(_packetLoss.Total);
            PeakPacketLoss = NumberOrNull(_packetLoss.Peak);
            PeakPacketLossTime = _packetLoss.PeakTime;
        }

        public void UpdatePacketLoss(double? packetLossRatio)
        {
            // This path takes loss as a fraction and feeds a separate rolling average. If both
            // overloads are used on one channel, two independent histories overwrite the same
            // properties.
            if (packetLossRatio == null) { return; }

            _packetLossAvg.UpdateAverage(packetLossRatio.Value);

            PacketLossRate = NumberOrNull(_packetLossAvg.Current);
            TotalPacketLossRate = NumberOrNull(_packetLossAvg.Average);
            PeakPacketLoss = NumberOrNull(_packetLossAvg.Peak);
            PeakPacketLossTime = _packetLossAvg.PeakTime;
        }

        private static double? NumberOrNull(double value)
        {
            // Keeps NaN and infinity out of the properties, and so out of the JSON, where null
            // members are skipped.
            return double.IsNaN(value) || double.IsInfinity(value) ? (double?) null : value;
        }
    }
}
