/*
 * Marks a cancelable event's arguments as failed by setting Cancel to true.
 */
using System.ComponentModel;

namespace Sellano.vAnalytics.Utils.Extensions
{
    public static class EventExtensions
    {
        public static void ErrorOccured(this CancelEventArgs e)
        {
            e.Cancel = true;
        }
    }
}
