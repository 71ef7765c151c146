/*
 * Event data carrying a refreshed element of any type and its refresh time.
 */
using System;

namespace Sellano.vAnalytics.RealTime
{
    public class RefreshElementEventArgs<T> : EventArgs
    {
        public T Element { get; set; }
        public DateTime RefreshTime { get; set; }
    }
}
