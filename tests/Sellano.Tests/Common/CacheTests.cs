/*
 * Tests the caches in Sellano.Common and AsyncTask. They check when RefreshingCache,
 * ShortTermCache and SimpleCache load, refresh or drop entries under their TTL. They also check
 * that AsyncTask runs its work on a background thread that AbortTask ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sellano.Common;
using Xunit;

namespace Sellano.Tests.Common
{
    public class CacheTests
    {
        [Fact]
        public void RefreshingCacheLoadsOnMissAndRefreshesEntriesOlderThanTtl()
        {
            var calls = new List<string>();
            RefreshingCache<string, string> cache = null;
            // The refresher records each call as "key:old value" and returns the old value plus
            // "+". For "gone" it clears its own key while it is being refreshed.
            cache = new RefreshingCache<string, string>((k, v) =>
            {
                calls.Add(k + ":" + v);
                if (k == "gone")
                    cache.Clear(k);
                return v + "+";
            }) { Ttl = 60 };

            // A miss calls the refresher with no old value, which is recorded as "a:" and gives
            // "+".
            Assert.Equal("+", cache.GetEntry("a"));
            cache.Set("b", "x");
            // Set does not call the refresher. With Ttl 60 both entries are still fresh, so
            // Refresh calls nothing and the only recorded call is the miss for "a".
            cache.Refresh();
            Assert.Equal(new[] { "a:" }, calls);

            // Ttl 0 makes every entry due. Refresh then turns b "x" into "x+" and a "+" into "++".
            cache.Ttl = 0;
            cache.Set("gone", "y");
            cache.Refresh();
            Assert.Equal("x+", cache.GetEntry("b"));
            Assert.Equal("++", cache.GetEntry("a"));
            // a refresher that clears its own key leaves it cleared: the next read loads it afresh
            Assert.Equal("+", cache.GetEntry("gone"));

            cache.Clear("b");
            calls.Clear();
            cache.Refresh();
            // A cleared key is no longer refreshed, even with Ttl 0.
            Assert.DoesNotContain(calls, c => c.StartsWith("b:"));
        }

        [Fact]
        public void ShortTermCacheReloadsAfterTtl()
        {
            int loads = 0;
            // Each load returns the next count. Within the 1 s TTL the cached 1 is returned; after
            // the 1.1 s sleep the loader runs again and gives 2.
            var cache = new ShortTermCache<string, int>(k => ++loads) { Ttl = 1 };
            Assert.Equal(1, cache.GetEntry("/participants"));
            Assert.Equal(1, cache.GetEntry("/participants"));
            Thread.Sleep(1100);
            Assert.Equal(2, cache.GetEntry("/participants"));
        }

        [Fact]
        public void SimpleCacheRefreshesLiveEntriesAndExpiresOldOnes()
        {
            SimpleCache<string> cache = null;
            cache = new SimpleCache<string>(k =>
            {
                if (k == "gone")
                    cache.RemoveEntry(k);
                // The refresher appends "+" to the current value. "gone" removes itself first, and
                // the test expects it to stay removed after RefreshAll.
                return cache.GetEntryWithoutSet(k) + "+";
            }, 60, "test");
            cache.SetEntry("a", "x");
            cache.SetEntry("gone", "y");
            cache.RefreshAll();
            Assert.Equal("x+", cache.GetEntryWithoutSet("a"));
            Assert.Null(cache.GetEntryWithoutSet("gone"));

            // With a TTL of 0, RefreshAll drops the entry instead of calling the refresher.
            var expiring = new SimpleCache<string>(k => "refreshed", 0, "test");
            expiring.SetEntry("a", "x");
            expiring.RefreshAll();
            Assert.Null(expiring.GetEntryWithoutSet("a"));
        }

        [Fact]
        public void AsyncTaskRunsInTheBackgroundUntilAborted()
        {
            var started = new ManualResetEvent(false);
            var ended = new ManualResetEvent(false);
            bool background = false;
            var task = new AsyncTask(() =>
            {
                try
                {
                    background = Thread.CurrentThread.IsBackground;
                    started.Set();
                    // The loop never ends by itself, so only AbortTask can end it. The finally
                    // then signals "ended".
                    while (true)
                        Thread.Sleep(10);
                }
                finally
                {
                    ended.Set();
                }
            });
            task.StartTask();
            Assert.True(started.WaitOne(2000));
            Assert.True(background);
            task.AbortTask();
            Assert.True(ended.WaitOne(2000));
        }
    }
}
