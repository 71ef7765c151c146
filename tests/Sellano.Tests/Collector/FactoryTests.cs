/*
 * Checks which collector classes CollectorFactory and RealTimeCollectorFactory create for each
 * system type. It compares the sorted class names with the expected list. Each test's constructor
 * logs in first. Names disposes the collectors it was given on a thread-pool thread, so a slow
 * Dispose does not hold up the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sellano.vAnalytics.Collector;
using Sellano.vAnalytics.RealTime;
using Sellano.vAnalytics.VAS;
using Xunit;

namespace Sellano.Tests.Collector
{
    /// <summary>
    /// The collectors the factories create per system type: the fixed switch first, else every
    /// class whose name gives the type (CollectorInfo: up to the first capital after two letters;
    /// real-time: up to the first capital after one letter, matched as a prefix).
    /// </summary>
    [Collection("Backend")]
    public class FactoryTests
    {
        public FactoryTests(BackendFixture backend)
        {
            backend.NewServiceWrapper(config: false).Login();
        }

        /// <summary>
        /// Only the type changes between cases. The id, address and credentials are fixed values.
        /// </summary>
        private static ViSystem System(string type) => new ViSystem
        {
            id = 7, name = "sys-" + type, type = type, host = "127.0.0.1", username = "u", password = "p"
        };

        private static string Names(IEnumerable<IDisposable> collectors)
        {
            var list = collectors.ToList();
            // In the background: CtpsRealTimeCollector's Dispose waits up to a minute for its
            // idle refresh thread.
            ThreadPool.QueueUserWorkItem(_ => list.ForEach(c => c.Dispose()));
            // The ordinal sort makes the result independent of the order in which the factory
            // returns collectors. When the factory gives none, the result is the empty string.
            return string.Join(" ", list.Select(c => c.GetType().Name).OrderBy(n => n, StringComparer.Ordinal));
        }

        /// <summary>
        /// VCS and VCSX give the same two classes. TPE gives TmsProvisioningCollector, whose name
        /// does not start with the type. VBRICK gives no scheduled collector.
        /// </summary>
        [Theory]
        [InlineData("ACANO", "AcanoCdrLogCollector AcanoDataCollector")]
        [InlineData("BJN", "BjnCdrLogCollector BjnStatusDataCollector")]
        [InlineData("CTPC", "CtpcStatusCollector")]
        [InlineData("CTPS", "CtpsCdrLogCollector CtpsStatusCollector")]
        [InlineData("CUCM", "CucmCdrLogCollector CucmDataCollector")]
        [InlineData("DMA", "DmaDataCollector")]
        [InlineData("EXCHG", "ExchgCalendarLogCollector ExchgRoomsSyncCollector")]
        [InlineData("ISDN", "IsdnCdrLogCollector")]
        [InlineData("LYNC", "LyncDataCollector LyncQoeDataCollector")]
        [InlineData("MCU", "McuCdrLogCollector McuStatusCollector")]
        [InlineData("PEXIP", "PexipCdrLogCollector PexipStatusCollector")]
        [InlineData("RMX", "RmxCdrLogCollector")]
        [InlineData("RPRM", "RprmDataCollector")]
        [InlineData("SKYPE", "SkypeDataCollector SkypeRetrospectDataCollector")]
        [InlineData("TCS", "TcsCfgDataCollector TcsDataCollector")]
        [InlineData("TMS", "TmsDataCollector")]
        [InlineData("TPE", "TmsProvisioningCollector")]
        [InlineData("VCS", "VcsHistoryCollector VcsStatusCollector")]
        [InlineData("VCSX", "VcsHistoryCollector VcsStatusCollector")]
        [InlineData("VIDYO", "VidyoCdrDataCollector VidyoDataCollector")]
        [InlineData("WEBEX", "WebexCdrDataCollector WebexDataCollector")]
        [InlineData("WIRE", "WireDataCollector")]
        [InlineData("ZOOM", "ZoomCdrLogCollector ZoomStatusCollector")]
        [InlineData("VBRICK", "")]
        public void ScheduledCollectorsPerSystemType(string type, string expected)
        {
            Assert.Equal(expected, Names(CollectorFactory.CreateCollectorsForSystem(System(type))));
        }

        /// <summary>
        /// TMS and RPRM get no real-time collector, although they do get scheduled ones above.
        /// </summary>
        [Theory]
        [InlineData("ACANO", "AcanoRealTimeCollector")]
        [InlineData("BJN", "BjnRealTimeCollector")]
        [InlineData("CTPC", "CtpcRealTimeCollector")]
        [InlineData("CTPS", "CtpsRealTimeCollector")]
        [InlineData("CUCM", "CucmRealTimeCollector")]
        [InlineData("DMA", "DmaRealTimeCollector")]
        [InlineData("MCU", "McuRealTimeCollector")]
        [InlineData("PEXIP", "PexipRealTimeCollector")]
        [InlineData("RMX", "RmxRealTimeCollector")]
        [InlineData("SKYPE", "SkypeRealTimeCollector")]
        [InlineData("VCS", "VcsRealTimeCollector")]
        [InlineData("VCSX", "VcsRealTimeCollector")]
        [InlineData("ZOOM", "ZoomRealTimeCollector")]
        [InlineData("TMS", "")]
        [InlineData("RPRM", "")]
        public void RealTimeCollectorsPerSystemType(string type, string expected)
        {
            Assert.Equal(expected, Names(RealTimeCollectorFactory.CreateCollectorsForSystem(System(type))));
        }
    }
}
