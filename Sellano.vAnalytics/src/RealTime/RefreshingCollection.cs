/*
 * Runs a background thread that visits keyed elements in round-robin order and raises an event for
 * one element per step. Steps are spaced so that one full pass takes about RefreshInterval
 * seconds, and each step also adds an optional delay. Add and Remove change a dictionary under its
 * lock and recompute the time per element, while a queue keeps the visit order. StartRefreshing
 * must be called to begin the cycle, and StopRefreshing or Dispose ends it. An AutoResetEvent
 * wakes the idle thread when an element arrives, and TurnLogOn enables debug logging tagged with a
 * system id and name.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Sellano.Common;

namespace Sellano.vAnalytics.RealTime
{
    public class RefreshingCollection<TK, T> : IDisposable
    {
        public long _systemId;
        public string _systemName;
        private volatile bool _logOn;
        public double TimePerElement { get; private set; }
        private const double DefaultRefreshInterval = 10.0;
        private Thread _refreshingThread;
        private volatile bool _keepRefreshing;
        private double _delayTime;

        public double RefreshInterval
        {
            get { return _refreshInterval; }
            set
            {
                if (_refreshInterval == value)
                    return;

                // Non-positive values fall back to 10 seconds, and the interval is split evenly
                // across elements: 10 s over 4 elements gives 2.5 s per element. With no elements
                // the time per element is 1 s.
                _refreshInterval = value <= 0 ? DefaultRefreshInterval : value;
                TimePerElement = _activeElements.Count == 0 ? 1.0 : _refreshInterval / _activeElements.Count;
            }
        }

        public double MaxDelayTime
        {
            get { return _maxDelayTime; }
            set
            {
                // Zero or negative limits are ignored, so the previous cap (600 s by default)
                // stays in force.
                if (value > 0)
                    _maxDelayTime = value;
            }
        }

        public bool TurnLogOn (long systemId, string systemName)
        {
            // Logging turns on only with a non-negative id and a non-blank name; otherwise this
            // returns false and nothing changes.
            if (systemId < 0)
                return false;

            if (string.IsNullOrWhiteSpace(systemName))
                return false;

            _systemId = systemId;
            _systemName = systemName;
            _logOn = true;

            return true;
        }

        public void TurnLogOff()
        {
            _logOn = false;
        }

        //the delay is specified in seconds; negative values are ignored
        public double DelayTime
        {
            get { return _delayTime; }
            set
            {
                // The value is first capped at MaxDelayTime, then a negative result keeps the old
                // delay; with the default cap, 900 becomes 600. The delay is added to every
                // element's sleep, not once per pass.
                value = Math.Min(value, _maxDelayTime);
                _delayTime = value >= 0 ? value : _delayTime;
                if (_logOn)
                    Logger.Debug("A delay of {0:f1} seconds is set for {1} #{2}.", _delayTime, _systemName, _systemId);
            }
        }

        public int ActiveElements { get { return _activeElements.Count; } }

        private readonly Dictionary<TK, T> _activeElements = new Dictionary<TK, T>(); //<TK, T>
        private readonly Queue<TK> _elementsOrder = new Queue<TK>(); //<TK>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private double _maxDelayTime = 600;
        private double _refreshInterval = DefaultRefreshInterval;
        /// <summary>
        /// Add signals this event so a thread waiting on an empty collection resumes as soon as an
        /// element exists.
        /// </summary>
        AutoResetEvent oneElement = new AutoResetEvent(false);
        public event EventHandler<RefreshElementEventArgs<T>> RefreshElementDataHandler;




        //public methods
        public RefreshingCollection()
        {
        }

        public RefreshingCollection(double refreshInterval, EventHandler<RefreshElementEventArgs<T>> refreshHandler)
        {
            RefreshInterval = refreshInterval;
            RefreshElementDataHandler += refreshHandler;
        }

        public void StartRefreshing()
        {
            // A second call while a thread exists does nothing.
            if (_refreshingThread != null) return;
            _refreshingThread = new Thread(RefreshingCycle) { IsBackground = true };
            _keepRefreshing = true;
            _refreshingThread.Start();
        }

        private void RefreshingCycle()
        {
            if (_logOn)
            {
                // Set on the refreshing thread itself so that its log entries carry the system id.
                ServerLoggingTarget.CurrentContext = _systemId; //for logging
                Logger.Debug("Starting refreshing thread for system {0} #{1}", _systemName, _systemId);
            }
            while (_keepRefreshing)
            {
                try
                {
                    RefreshNextElement();
                    // The sleep converts seconds to milliseconds: (2.5 + 0.5) * 1000 = 3000 ms.
                    Thread.Sleep((int)((TimePerElement + _delayTime) * 1000.0));
                }
                catch (Exception e)
                {
                    if (_logOn)
                        Logger.Error(e, "Error when refreshing elements for system {0} #{1}", _systemName, _systemId);

                    // Exceptions do not end the loop; it pauses 5 s and carries on.
                    Thread.Sleep(5000);
                }
                if (_activeElements.Count == 0)
                {
                    // The thread waits at most 60 s, then rechecks _keepRefreshing, so it can stop
                    // even if nothing is ever added.
                    oneElement.WaitOne(60000);
                }
            }
            if (_logOn)
                Logger.Debug("Refreshing thread terminated for system {0} #{1}", _systemName, _systemId);
        }

        public void StopRefreshing()
        {
            _keepRefreshing = false;
            // Join returns only after the loop finishes its current sleep or wait and sees the
            // cleared flag.
            _refreshingThread.Join();
            _refreshingThread = null;
        }

        public bool Add(TK uniqueId, T element)
        {
            lock (_activeElements)
            {
                // A duplicate key returns false and leaves the visit order unchanged.
                if (_activeElements.ContainsKey(uniqueId)) return false;
                _activeElements.Add(uniqueId, element);
                if (_activeElements.Count > 0)
                {
                    oneElement.Set();
                }
                TimePerElement = _refreshInterval / _activeElements.Count;
                // New keys join the back of the queue, after the elements already waiting.
                _elementsOrder.Enqueue(uniqueId);
                return true;
            }
        }

        public bool Remove(TK uniqueId)
        {
            lock (_activeElements)
            {
                if (!_activeElements.ContainsKey(uniqueId)) return false;
                // The key stays in _elementsOrder; RefreshNextElement discards it when it reaches
                // the front.
                _activeElements.Remove(uniqueId);
                if (_activeElements.Count == 0)
                {
                    TimePerElement = 1.0;
                }
                else
                {
                    TimePerElement = _refreshInterval / _activeElements.Count;
                }
                return true;
            }
        }

        private void RefreshNextElement()
        {
            RefreshElementEventArgs<T> e;

            lock (_activeElements)
            {
                if (_elementsOrder.Count == 0)
                    return;

                var elementId = _elementsOrder.Dequeue();
                // Keys of removed elements are dropped until an active one is found or the queue
                // runs out.
                while (!_activeElements.ContainsKey(elementId) && _elementsOrder.Count > 0)
                {
                    elementId = _elementsOrder.Dequeue();
                }

                if (!_activeElements.ContainsKey(elementId))
                    return;

                // The handler runs while the lock is held, so Add and Remove block until it
                // returns.
                e = new RefreshElementEventArgs<T> { Element = _activeElements[elementId], RefreshTime = DateTime.Now };
                try
                {
                    OnRefreshElementData(e);
                }
                finally
                {
                    // Re-enqueuing in finally keeps an element in the rotation even when its
                    // handler throws.
                    _elementsOrder.Enqueue(elementId);
                }
            }
        }
        protected virtual void OnRefreshElementData(RefreshElementEventArgs<T> e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot null it.
            var handler = RefreshElementDataHandler;
            if (handler != null) handler(this, e);
        }

        ~RefreshingCollection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // An explicit Dispose aborts the thread, whereas the finalizer path only clears the
            // flag and drops the reference.
            if (disposing)
            {
                if (_refreshingThread != null)
                {
                    _refreshingThread.Abort();
                    _refreshingThread = null;
                }
            }
            else
            {
                _keepRefreshing = false;
                _refreshingThread = null;
            }
        }
    }
}
