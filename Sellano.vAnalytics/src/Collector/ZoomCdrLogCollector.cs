using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Collector.Models;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.VRS;

namespace Sellano.vAnalytics.Collector
{
  /// <summary>
  /// Collects past meetings, webinars and CRC port usage. Each one resumes from its own timestamp
  /// key, which is stored in the metadata of the last uploaded document.
  /// </summary>
  public sealed class ZoomCdrLogCollector : UrlDataCollector
  {
    private const string MetadataMeetings = "Meetings";
    private const string MetadataWebinars = "Webinars";
    private const string MetadataCrcPortUsage = "CrcPortUsage";
    private const string MetadataDailyReport = "DailyReport";
    private const string MetadataAccountReport = "AccountReport";

    private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly int _maxMeetingsPerDocument;
    private readonly int _maxWebinarsPerDocument;
    private readonly double _historicalQueryDays;
    private readonly double _historicalLookBackCorrectionDays;

    private readonly ZoomAdapter _zoomAdapter;
    private IDictionary<string, string> _metadata;

    internal ZoomCdrLogCollector(ViSystem system) : base(system)
    {
      var apiCoolDownMs = system.GetConfig("van.zoom.apiOveruseDelay.ms", ZoomAdapter.DefaultApiOveruseDelayMs);
      var apiThrottlingDelayMs = system.GetConfig("van.zoom.apiThrottlingDelay.ms", ZoomAdapter.DefaultApiThrottlingDelayMs);
      var apiPageSize = system.GetConfig("van.zoom.apiPageSize", ZoomAdapter.DefaultApiPageSize);
      var apiLogInfoIntervalMinutes = system.GetConfig("van.zoom.apiLogInfoInterval.minutes", ZoomAdapter.DefaultApiLogInfoIntervalMinutes);

      _zoomAdapter = ZoomAdapter.GetZoomAdapter(Url, system.username, system.password);
      _zoomAdapter.ApiOveruseDelayMs = apiCoolDownMs;
      _zoomAdapter.ApiThrottlingDelayMs = apiThrottlingDelayMs;
      _zoomAdapter.ApiPageSize = apiPageSize;
      _zoomAdapter.ApiLogInfoIntervalMinutes = apiLogInfoIntervalMinutes;

      var maxMeetingsPerDocument = system.GetConfig("van.zoom.maxMeetingsPerDocument", 200);
      var maxWebinarsPerDocument = system.GetConfig("van.zoom.maxWebinarsPerDocument", 200);
      var historicalQueryDays = system.GetConfig("van.zoom.historicalQuery.days", 2.0);
      var historicalLookBackCorrectionDays = system.GetConfig("van.zoom.historicalLookBackCorrection.days", 1.0);

      _maxMeetingsPerDocument = maxMeetingsPerDocument;
      _maxWebinarsPerDocument = maxWebinarsPerDocument;
      // A floor of 0.01 days (14.4 minutes) keeps the window positive. With a zero or negative
      // span, targetedTill would sit at or before filterFrom and the cursor would never advance.
      _historicalQueryDays = Math.Max(historicalQueryDays, 0.01);
      _historicalLookBackCorrectionDays = Math.Max(historicalLookBackCorrectionDays, 0.01);
    }

    public override TestConnectionStatus TestConnection()
    {
      try
      {
        // Exceptions thrown by persistent connections propogate through NLog diagonistics this leads to 
        // deadlocks. By disabling them this deadlock is removed.
        _zoomAdapter.EnablePersistentApi = false;

        // One result from the last day is enough. Any non-null response counts as a working
        // connection.
        var r = _zoomAdapter.GetMeetingsList(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow, ZoomMeetingActivityType.PastMeeting, 1);
        if (r != null)
        {
          return new TestConnectionStatus(true);
        }
        var error = new TestConnectionError
                    {
                      Code = TestConnectionStatus.ErrorCode.ApiCallError
                    };
        return new TestConnectionStatus(false, error);
      }
      catch (ZoomApiException ex)
      {
        Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
        // Code 200 is reported as Unauthorized. Any other code only carries the message.
        if (ex.Code == 200)
        {
          return new TestConnectionStatus(false, new TestConnectionError(ex.Message, TestConnectionStatus.ErrorCode.Unauthorized));
        }
        return new TestConnectionStatus(false, ex.Message);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, ex.Message);
        return new TestConnectionStatus(false, ex.Message);
      }
      finally
      {
        // Restored on every exit path, including failures, so polling runs with the persistent API
        // enabled.
        _zoomAdapter.EnablePersistentApi = true;
      }
    }

    public override bool Poll()
    {
      Document doc = GetLastDocument();

      try
      {
        // A parse failure is rethrown, so no upload runs with missing keys that would send every
        // type back to its first-run path.
        _metadata = ExtractMetadataFromDoc(doc);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Zoom CDR Log collector for system {0} #{1} failed to parse metadata",
                        System.name, System.id);
        throw;
      }

      // Every uploaded document carries the whole dictionary. Keys other than the five known ones
      // are dropped here rather than copied into each new document.
      CleanMetadata();

      var isUploadSuccessful = UploadMeetings();

      // UploadWebinars sits before the && so it still runs when meetings failed. Poll reports
      // success only when both have caught up to now; CRC port usage never affects the result.
      isUploadSuccessful = UploadWebinars() && isUploadSuccessful;

      UploadCrcPortUsage();

      return isUploadSuccessful;
    }

    private bool UploadMeetings()
    {
      try
      {
        var docTypeName = MetadataMeetings;

        // Get timestamp based on most recent document -or- DateTime.MinValue if there are no historical docs
        var from = MetadataTimeForKey(docTypeName);

        // Define period of time for the targeted query
        var till = DateTime.UtcNow;
        var filterFrom = from;
        // First run: start at the earliest end time the list call returns between
        // DateTime.MinValue and now, or at now when there is none.
        if (from == DateTime.MinValue)
        {
          filterFrom = _zoomAdapter.GetMeetingsList(filterFrom, till, ZoomMeetingActivityType.PastMeeting, 1).Meetings.Min(m => m.EndTime) ?? till;
          filterFrom = filterFrom.AddSeconds(-1); // Values before the passed date are filtered out, so pass the date as min-MetadataTimeForKey-1s.
        }
        // Each poll covers at most _historicalQueryDays. Example: with the cursor 10 days back and
        // a 2-day window, this poll covers days 10 to 8, returns false, and the next poll
        // continues from the new cursor.
        var targetedTill = filterFrom.AddDays(_historicalQueryDays);

        // If targetedTill is too close to till value then set targetedTill to till
        if (targetedTill > till)
        {
          targetedTill = till;
        }

        var lookBackFilterFrom = filterFrom;

        // Near the present, the request also reaches back one correction span before the cursor.
        // Example: with the cursor 6 hours old and a 1-day correction, lookBackFilterFrom is 30
        // hours back.
        if (filterFrom.AddDays(_historicalLookBackCorrectionDays) > till)
        {
          lookBackFilterFrom = filterFrom.AddDays(-_historicalLookBackCorrectionDays);
        }

        // Track whether any document was uploaded
        var isAnyUploaded = false;

        try
        {
          var responseBatches = _zoomAdapter.GetDetailedMeetingsInBatches(lookBackFilterFrom, filterFrom, targetedTill, ZoomMeetingActivityType.PastMeeting, _maxMeetingsPerDocument);

          foreach (var responseBatch in responseBatches)
          {
            var meetings = responseBatch.Meetings;

            // Find latest reported endtime for over lapping meeting CDRs; Zoom CDRs are not ordered by modified date
            var maxReportedEndtime = meetings
              .Where(m => m.EndTime > filterFrom)
              .Max(m => m.EndTime) ?? filterFrom;

            // Only end times after filterFrom count, so look-back items never move the cursor
            // backward, and a batch without such items leaves it at filterFrom. The cursor is set
            // before the upload because it travels inside that document.
            string previousCursor;
            _metadata.TryGetValue(docTypeName, out previousCursor);
            _metadata[docTypeName] = MetadataValueFromDateTime(maxReportedEndtime);

            // Create a document, passing payload
            var result = UploadDocument($"{System.name}:meetings", StringDataUtil.ComposeData(_metadata),
                ZoomAdapter.SerializeToXml(responseBatch, "result"));

            // Error check
            if (!result)
            {
              Logger.Warn("Something went wrong during uploading of Zoom meetings. Aborting upload.");
              if (previousCursor == null)
              {
                _metadata.Remove(docTypeName);
              }
              else
              {
                _metadata[docTypeName] = previousCursor;
              }
              return false;
            }

            isAnyUploaded = true;
          }
        }
        // If a page request fails, missing calls will cause a misleading count for that page
        // so stop here and report failure
        catch (ZoomApiPagingTimeoutException ze)
        {
          // Batches uploaded before the failure have already stored their cursor in their own
          // documents.
          Logger.Warn(ze);
          return false;
        }

        if (!isAnyUploaded)
        {
          // When nothing was returned, the cursor jumps to targetedTill and an empty document
          // records it. Otherwise the same empty window would be queried on every poll.
          _metadata[docTypeName] = MetadataValueFromDateTime(targetedTill);

          var emptyPayload = ZoomAdapter.SerializeToXml(new ZoomGetMeetingsListResponse(), "result");
          var emptyUploaded = UploadDocument($"{System.name}:meetings", StringDataUtil.ComposeData(_metadata), emptyPayload);
          if (!emptyUploaded)
          {
            Logger.Warn("Something went wrong during uploading of empty Zoom meetings document. Aborting upload.");
            return false;
          }
        }

        // True only when the window was capped at now, meaning this type has caught up.
        return till == targetedTill;
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", "meetings");
        return false;
      }
    }

    /// <summary>
    /// Same windowing, look-back and cursor rules as UploadMeetings, applied to webinars under
    /// their own key.
    /// </summary>
    private bool UploadWebinars()
    {
      try
      {
        var docTypeName = MetadataWebinars;

        // Get timestamp based on most recent document -or- DateTime.MinValue if there are no historical docs
        var from = MetadataTimeForKey(docTypeName);

        //Define period of time for the targeted query
        var till = DateTime.UtcNow;
        var filterFrom = from;
        if (from == DateTime.MinValue)
        {
          filterFrom = _zoomAdapter.GetWebinarsList(filterFrom, till, ZoomMeetingActivityType.PastMeeting, 1).Webinars.Min(m => m.EndTime) ?? till;
          filterFrom = filterFrom.AddSeconds(-1); // Values before the passed date are filtered out, so pass the date as min-MetadataTimeForKey-1s.
        }
        var targetedTill = filterFrom.AddDays(_historicalQueryDays);

        // If targetedTill is too close to till value then set targetedTill to till
        if (targetedTill > till)
        {
          targetedTill = till;
        }

        var lookBackFilterFrom = filterFrom;

        if (filterFrom.AddDays(_historicalLookBackCorrectionDays) > till)
        {
          lookBackFilterFrom = filterFrom.AddDays(-_historicalLookBackCorrectionDays);
        }

        // Track whether any document was uploaded
        var isAnyUploaded = false;

        try
        {
          var responseBatches = _zoomAdapter.GetDetailedWebinarsInBatches(lookBackFilterFrom, filterFrom, targetedTill, ZoomMeetingActivityType.PastMeeting, _maxWebinarsPerDocument);

          foreach (var responseBatch in responseBatches)
          {
            var webinars = responseBatch.Webinars;

            // Find latest reported endtime for over lapping webinar CDRs; Zoom CDRs are not ordered by modified date
            var maxReportedEndtime = webinars
              .Where(m => m.EndTime > filterFrom)
              .Max(m => m.EndTime) ?? filterFrom;

            string previousCursor;
            _metadata.TryGetValue(docTypeName, out previousCursor);
            _metadata[docTypeName] = MetadataValueFromDateTime(maxReportedEndtime);

            // Create a document, passing payload
            var result = UploadDocument($"{System.name}:webinars", StringDataUtil.ComposeData(_metadata),
                ZoomAdapter.SerializeToXml(responseBatch, "result"));

            // Error check
            if (!result)
            {
              Logger.Warn("Something went wrong during uploading of Zoom webinars. Aborting upload.");
              if (previousCursor == null)
              {
                _metadata.Remove(docTypeName);
              }
              else
              {
                _metadata[docTypeName] = previousCursor;
              }
              return false;
            }

            isAnyUploaded = true;
          }
        }
        // If a page request fails, missing calls will cause a misleading count for that page
        // so stop here and report failure
        catch (ZoomApiPagingTimeoutException ze)
        {
          Logger.Warn(ze);
          return false;
        }

        if (!isAnyUploaded)
        {
          _metadata[docTypeName] = MetadataValueFromDateTime(targetedTill);

          var emptyPayload = ZoomAdapter.SerializeToXml(new ZoomGetWebinarsListResponse(), "result");
          var emptyUploaded = UploadDocument($"{System.name}:webinars", StringDataUtil.ComposeData(_metadata), emptyPayload);
          if (!emptyUploaded)
          {
            Logger.Warn("Something went wrong during uploading of empty Zoom webinars document. Aborting upload.");
            return false;
          }
        }

        return till == targetedTill;
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", "webinars");
        return false;
      }
    }

    /// <summary>
    /// Failures are only logged; the upload result is ignored and nothing is reported back to Poll.
    /// </summary>
    private void UploadCrcPortUsage()
    {
      try
      {
        var docTypeName = MetadataCrcPortUsage;

        // Get timestamp based on most recent document -or- DateTime.MinValue if there are no historical docs
        var from = MetadataTimeForKey(docTypeName);

        // Define period of time for the targeted query
        var till = DateTime.UtcNow;

        // Poll the response
        var response = _zoomAdapter.GetCrcPortUsage(from, till);

        // The cursor moves to the day after the latest dated entry whose day has ended, and never
        // backward. Undated entries are ignored; with no dated entry it stays at from, which may
        // be DateTime.MinValue.
        foreach (var u in response.CrcPortsUsage)
        {
          if (u.Date.HasValue)
          {
            var nextFrom = u.Date.Value.AddDays(1);
            if (nextFrom > from && nextFrom <= till)
            {
              from = nextFrom;
            }
          }
        }

        // Create document payload
        var payload = ZoomAdapter.SerializeToXml(response, "result");

        // Update latest metadata timestamp
        _metadata[docTypeName] = MetadataValueFromDateTime(from);

        // Create a document, passing payload, suppressing result error warning;
        // a successful getCrcPortUsage response with an empty payload is valid
        UploadDocument($"{System.name}:crcPortUsage", StringDataUtil.ComposeData(_metadata), payload);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", "crcPortUsage");
      }
    }

    private void QueryAndUploadReportDocument(string docName, string metadataKey)
    {
      try
      {
        var from = MetadataTimeForKey(metadataKey);

        var payload = string.Empty;
        switch (metadataKey)
        {
          case MetadataDailyReport:
            var dailyReportResponse = _zoomAdapter.GetDailyReport(DateTime.UtcNow.Year, DateTime.UtcNow.Month);
            payload = ZoomAdapter.SerializeToXml(dailyReportResponse, "result");
            break;
          case MetadataAccountReport:
            var accountReportResponse = _zoomAdapter.GetAccountReports(from, DateTime.UtcNow);
            payload = ZoomAdapter.SerializeToXml(accountReportResponse, "result");
            break;
          default:
            Logger.Error("ZoomCdrLogCollector.QueryAndUploadReportDocument does not implement polling for document \"{0}\". Returning...", docName);
            return;
        }

        _metadata[metadataKey] = MetadataValueFromDateTime(from);

        UploadDocument($"{System.name}:{docName}", StringDataUtil.ComposeData(_metadata),
                       payload);
      }
      catch (Exception ex)
      {
        Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", docName);
      }
    }

    private void CleanMetadata() {
      foreach (var k in _metadata.Keys.ToList()) {
        if (!MetadataMeetings.Equals(k)
          && !MetadataWebinars.Equals(k)
          && !MetadataCrcPortUsage.Equals(k)
          && !MetadataDailyReport.Equals(k)
          && !MetadataAccountReport.Equals(k)) {
          _metadata.Remove(k);
        }
      }
    }

    /// <summary>
    /// The stored value counts milliseconds from DateTime.MinValue, not from the Unix epoch; 1 ms
    /// is 10,000 ticks. A missing, empty or unparsable value returns DateTime.MinValue, which sends
    /// the caller down its first-run path.
    /// </summary>
    private DateTime MetadataTimeForKey(string key)
    {
      try
      {
        if (_metadata.ContainsKey(key) && !String.IsNullOrEmpty(_metadata[key]))
        {
          var storedValue = _metadata[key];
          var milliseconds = Convert.ToInt64(storedValue);
          return DateTime.SpecifyKind(new DateTime(milliseconds * TimeSpan.TicksPerMillisecond), DateTimeKind.Utc);
        }

        Logger.Warn("Unable to derive delta timestamp metadata for key {0} for Zoom system {1} #{2}", key, System.name, System.id);
        return DateTime.MinValue;
      }
      catch (Exception ex)
      {
        Logger.Warn(ex, "Error in extracting start DateTime for key {0} for Zoom system {1} #{2}", key, System.name, System.id);
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Sub-millisecond ticks and the Kind are dropped, and the value is read back as UTC, so
    /// callers must pass UTC times. Example: 12,345 ticks are stored as "1".
    /// </summary>
    private static string MetadataValueFromDateTime(DateTime dt)
    {
      return (dt.Ticks / TimeSpan.TicksPerMillisecond).ToString();
    }
  }
}
