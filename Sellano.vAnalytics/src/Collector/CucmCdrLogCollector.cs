using System;
using System.Linq;
using NLog;
using Sellano.CucmRemoteManagement;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Fetches the CDR and CMR files CUCM has written since the stored time mark and uploads each
    /// one as it arrives. The files are listed one window of at most an hour at a time, the most
    /// CDR on Demand accepts, and every file of a window carries that window's end as the time mark
    /// in its metadata.
    /// </summary>
    public sealed class CucmCdrLogCollector : CucmCdrDataCollector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const string MetadataTimeMark = "timeMark";
        private const int MaxWindowMinutes = 60;

        internal CucmCdrLogCollector(ViSystem system)
            : base(system)
        {
        }

        /// <summary>
        /// Windows run from the minute after the time mark (an hour back on the first poll) to the
        /// last whole minute; the current minute is left for the next poll, as CUCM may still
        /// write files for it. Files a failed poll listed but did not fetch are fetched first,
        /// under the metadata they were listed with.
        /// </summary>
        /// <returns>always true; failures surface as exceptions</returns>
        public override bool Poll()
        {
            if (!CompletedLastPoll)
            {
                GetFiles();
                CompletedLastPoll = true;
            }

            Metadata = ExtractMetadataFromDoc(GetLastDocument());
            // The round trip through the CUCM date format drops the seconds.
            DateTime last = CucmRemote.CucmDateFromString(CucmRemote.CucmDateString(DateTime.Now)).AddMinutes(-1);
            string timeMark;
            DateTime markedEnd = Metadata.TryGetValue(MetadataTimeMark, out timeMark)
                                     ? CucmRemote.CucmDateFromString(timeMark)
                                     : DateTime.MinValue;
            // A missing or unreadable mark gives MinValue.
            DateTime start = markedEnd == DateTime.MinValue ? last.AddMinutes(1 - MaxWindowMinutes) : markedEnd.AddMinutes(1);

            while (start <= last)
            {
                DateTime end = start.AddMinutes(MaxWindowMinutes - 1);
                if (end > last)
                {
                    end = last;
                }
                FileNames = CucmRemote.GuaranteedGetFileList(start, end, true, false).ToList();
                Logger.Debug("{0} CDR files listed from {1} to {2} for system {3} #{4}", FileNames.Count, start, end, System.name, System.id);
                Metadata[MetadataTimeMark] = CucmRemote.CucmDateString(end);
                CompletedLastPoll = false;
                GetFiles();
                CompletedLastPoll = true;
                start = end.AddMinutes(1);
            }
            return true;
        }
    }
}
