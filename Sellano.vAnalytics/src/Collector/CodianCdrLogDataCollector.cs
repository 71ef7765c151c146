/*
 * Pages through a Codian device's CDR log and uploads each page as a document. Each page is keyed
 * by system name and index range. The start index comes from the metadata of the last uploaded
 * document and is clipped by ExtractNextIndex when the device holds fewer records. When
 * GetUtcOffset finds the device clock offset, rounded to half hours, it is stamped on each page as
 * a utcOffset attribute. Paging goes on only while the device reports more records and the
 * previous page was uploaded.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using NLog;
using Sellano.CodianRemoteManagement;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
  public abstract class CodianCdrLogDataCollector : CodianDataCollector
  {
    private const string MetaDataNextIndex = "nextIndex";
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    protected CodianCdrLogDataCollector(ViSystem system)
      : base(system)
    {
    }

    public override bool Poll()
    {
      var doc = GetLastDocument();
      var nextIndex = ExtractNextIndex(doc);
      var utcOffset = GetUtcOffset();
      bool hasMore;
      bool uploaded;

      do
      {
        var oldNextIndex = nextIndex;
        uploaded = false;
        bool isValid;
        // CdrLogEnumerate moves nextIndex forward by ref, so the next round starts where this page
        // ended.
        var allCdrs = Remote.CdrLogEnumerate(ref nextIndex, out hasMore, out isValid);
        if (!isValid)
        {
          Logger.Error("Poll on system {0} was unsuccessful in extracting CDR Logs, returned XML data: {1}", System.name, allCdrs);
          // A response marked invalid is logged and ends the poll. It still returns true.
          return true;
        }
        if (utcOffset.HasValue)
        {
          var nav = XPathUtil.Load(allCdrs);
          // the offset attribute goes on the first element of the response
          nav.MoveToFirstChild();
          nav.CreateAttribute("", "utcOffset", "", utcOffset.ToString());
          nav.MoveToRoot();
          allCdrs = nav.OuterXml;
        }
        // A page is uploaded only if the index advanced. Otherwise uploaded stays false, which
        // ends the loop instead of fetching the same index again.
        if (nextIndex > oldNextIndex)
        {
          // The new index goes into the metadata, so the next Poll resumes from it through
          // ExtractNextIndex.
          var meta = new Dictionary<string, string> { { MetaDataNextIndex, nextIndex.ToString() } };
          var metaData = StringDataUtil.ComposeData(meta);

          var key = string.Format("{0}:{1}-{2}", System.name, oldNextIndex, nextIndex);
          uploaded = UploadDocument(key, metaData, allCdrs);
        }
        else
        {
          Logger.Warn("Poll on system {0}: value of nextIndex {1} is less than or equal to value of oldIndex {2}", System.name, nextIndex, oldNextIndex);
        }

      } while (hasMore && uploaded);
      return true;
    }

    private int ExtractNextIndex(Document doc)
    {
      try
      {
        var metaData = ExtractMetadataValueFromDoc(MetaDataNextIndex, doc);
        var index = (null != metaData) ? Convert.ToInt32(metaData) : 0;

        var logData = Remote.CdrLogQuery();
        int totalNumRecords;
        int countRecords;
        var result = Remote.ParseResponseForNextIndex(logData, out totalNumRecords, out countRecords);
        // For example, with a saved index of 500 and a countRecords of 200, the index is replaced
        // by totalNumRecords.
        if (result && index > countRecords)
        {
          // CDR logs have been cleaned up and clipped off, reset offset to last existing record
          return totalNumRecords;
        }
        return index;
      }
      catch (Exception e)
      {
        Logger.Error(e, "Exception while deriving metadata for key {0} for system {1} #{2}", MetaDataNextIndex, System.name, System.id);
        throw;
      }
    }

    protected virtual TimeSpan? GetUtcOffset()
    {
      try
      {
        var codianTime = XPathUtil.Load(Remote.DeviceQuery());
        var dateTime = DateTime.Parse((String)CodianRemote.GetApiResponseValue(codianTime, "currentTime", typeof(DateTime)));
        var utcTime = DateTime.UtcNow;
        var diff = dateTime - utcTime;
        // The offset is rounded to the nearest 1800 seconds. A 3h14m difference (11640 s, or 6.47
        // units) becomes 6 × 1800 = 3h. A -45 min difference (-1.5 units) rounds away from zero to
        // -2 units, which is -1h.
        var secs = (int)(Math.Round(diff.TotalSeconds / 1800, MidpointRounding.AwayFromZero) * 1800);
        return new TimeSpan(0, 0, secs);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Unable to determine local time zone offset on system {0} #{1}", System.name, System.id);
        // Null means no utcOffset attribute is added to the pages.
        return null;
      }
    }
  }
}
