using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog.Common;

namespace Sellano.Common
{
    /// <summary>
    /// The process-wide queue of log records bound for the server. Records are queued by
    /// ServerLoggingTarget and handed in batches to the Sink on a background thread, so logging
    /// never waits for the server. Records queue up while no Sink is set or while the Sink cannot
    /// take them (before the login, or while the server is down): a batch whose delivery throws
    /// goes back to the head of the queue and is tried again after RetryDelay (the failure is
    /// reported to NLog's internal log, never to NLog itself, which would feed it back into the
    /// queue). Past MaxQueued the oldest records are dropped.
    /// </summary>
    public class AsyncLogger
    {
        private const int MaxQueued = 10000;
        private const int MaxBatch = 200;
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        private static readonly AsyncLogger _instance = new AsyncLogger();

        private readonly object _lock = new object();
        private readonly Queue<LogMessage> _queue = new Queue<LogMessage>();
        private ILogSink _sink;
        private Thread _thread;
        private bool _delivering;
        private bool _stopped;

        private AsyncLogger()
        {
        }

        public static AsyncLogger Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Receives the batches; records queued before it is set are delivered once it is.
        /// </summary>
        public ILogSink Sink
        {
            set
            {
                lock (_lock)
                {
                    _sink = value;
                    Monitor.PulseAll(_lock);
                }
            }
        }

        /// <summary>
        /// True on the delivery thread: what the Sink logs while delivering is not queued again.
        /// </summary>
        public bool IsDeliveryThread
        {
            get { return Thread.CurrentThread == _thread; }
        }

        /// <summary>
        /// Queues a record; ignored after Stop.
        /// </summary>
        public void Enqueue(LogMessage message)
        {
            lock (_lock)
            {
                if (_stopped)
                {
                    return;
                }
                if (_queue.Count >= MaxQueued)
                {
                    _queue.Dequeue();
                }
                _queue.Enqueue(message);
                if (_thread == null)
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "AsyncLogger" };
                    _thread.Start();
                }
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Waits until every queued record has been handed to the Sink, or the timeout has passed.
        /// Returns true when nothing is left to deliver.
        /// </summary>
        public bool Flush(TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (_lock)
            {
                while ((_queue.Count > 0 && _sink != null && !_stopped) || _delivering)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        break;
                    }
                    Monitor.Wait(_lock, left);
                }
                return _queue.Count == 0 && !_delivering;
            }
        }

        /// <summary>
        /// Ends the delivery thread after the batch in hand; records still queued are dropped
        /// (Flush first to deliver them) and later ones are ignored.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                _queue.Clear();
                Monitor.PulseAll(_lock);
            }
        }

        private void Run()
        {
            while (true)
            {
                LogMessage[] batch;
                ILogSink sink;
                lock (_lock)
                {
                    while (!_stopped && (_queue.Count == 0 || _sink == null))
                    {
                        Monitor.Wait(_lock);
                    }
                    if (_stopped)
                    {
                        return;
                    }
                    batch = new LogMessage[Math.Min(_queue.Count, MaxBatch)];
                    for (int i = 0; i < batch.Length; i++)
                    {
                        batch[i] = _queue.Dequeue();
                    }
                    sink = _sink;
                    _delivering = true;
                }
                bool failed = false;
                try
                {
                    sink.WriteLog(batch);
                }
                catch (Exception e)
                {
                    failed = true;
                    InternalLogger.Warn(e, "{0} log records could not be delivered to the server; trying again in {1}", batch.Length, RetryDelay);
                }
                lock (_lock)
                {
                    _delivering = false;
                    if (failed)
                    {
                        // Back to the head, in their order, before what was queued meanwhile.
                        var later = _queue.ToArray();
                        _queue.Clear();
                        foreach (var message in batch.Concat(later).Skip(Math.Max(0, batch.Length + later.Length - MaxQueued)))
                        {
                            _queue.Enqueue(message);
                        }
                    }
                    Monitor.PulseAll(_lock);
                    DateTime retry = DateTime.UtcNow + RetryDelay;
                    TimeSpan left;
                    while (failed && !_stopped && (left = retry - DateTime.UtcNow) > TimeSpan.Zero)
                    {
                        Monitor.Wait(_lock, left);
                    }
                }
            }
        }
    }
}
