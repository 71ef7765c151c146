/*
 * Pulls Pexip conference and participant history records that ended inside a time window and
 * uploads them through the base class. Poll takes the window start from the forward time mark
 * stored in the metadata of the last uploaded document, or a fixed early default when there is
 * none. The window ends ten minutes before the current UTC time. Conference history is fetched and
 * uploaded before participant history, each through CreatePexipDocument with its own document name
 * and XML root.
 */
using System;
using System.Xml.XPath;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
    public sealed class PexipCdrLogCollector : PexipDataCollector
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        internal PexipCdrLogCollector(VAS.ViSystem system) : base(system)
        {
        }

        public override bool Poll()
        {
            var queryStartTime = GetLastQueryTime();
            // Records that ended in the last ten minutes are left for a later poll. When the final
            // upload stores this end as the forward time mark, the next poll starts here.
            var queryEndTime = DateTime.UtcNow.AddMinutes(-10);

            // An empty or reversed window is only logged, for example when the stored mark is
            // later than ten minutes ago. Poll still returns true and nothing is fetched.
            if(queryStartTime >= queryEndTime)
            {
                Logger.Error("Invalid query interval {{{0},{1}}} for Pexip CDR Log collector. Exiting...", queryStartTime, queryEndTime);
                return true;
            }
            
            GetPexipConferenceHistory(queryStartTime, queryEndTime);
            GetPexipParticipantHistory(queryStartTime, queryEndTime);

            return true;
        }

        private void GetPexipParticipantHistory(DateTime queryStartTime, DateTime queryEndTime)
        {
            var startTime = PexipDataCollector.PexipDateString(queryStartTime);
            var endTime = PexipDataCollector.PexipDateString(queryEndTime);
            // The filter end_time >= start and < end makes the window half-open. A record ending
            // exactly at the end mark falls in the next window instead of being fetched twice.
            var queryPath = String.Format(@"{0}{1}?end_time__gte={2}&end_time__lt={3}",
                PexipDataCollector.HistoryUrlRestApi,
                PexipDataCollector.ParticipantList, startTime, endTime);

            var docName = String.Format(@"{0}:ParticipantHistory", System.name);
            CreatePexipDocument(queryPath, startTime, endTime, docName, @"PexipParticipantHistory");
        }

        private void GetPexipConferenceHistory(DateTime queryStartTime, DateTime queryEndTime)
        {
            var startTime = PexipDataCollector.PexipDateString(queryStartTime);
            var endTime = PexipDataCollector.PexipDateString(queryEndTime);
            var queryPath = String.Format(@"{0}{1}?end_time__gte={2}&end_time__lt={3}",
                PexipDataCollector.HistoryUrlRestApi,
                PexipDataCollector.ConferenceHistoryList, startTime, endTime);

            var docName = String.Format(@"{0}:ConferenceHistory", System.name);
            CreatePexipDocument(queryPath, startTime, endTime, docName, @"PexipConferenceHistory");
        }

        /// <summary>
        /// Falls back to a fixed early date when no time mark is found, so the first poll requests
        /// all history up to the window end.
        /// </summary>
        private DateTime GetLastQueryTime()
        {
            var document = GetLastDocument();
            var queryTimeMarkStr = ExtractMetadataValueFromDoc(MetaDataForwardTimeMark, document);

            if (!String.IsNullOrEmpty(queryTimeMarkStr))
            {
                return PexipDataCollector.PexipDateFromString(queryTimeMarkStr);
            }
            // NOTE: Get conferences since 1900, 
            // just to be sure to get all the current conferences
            return new DateTime(1900, 1, 1);
        }
    }
}
