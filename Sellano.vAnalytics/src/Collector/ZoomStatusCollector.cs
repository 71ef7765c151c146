using System;
using NLog;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public sealed class ZoomStatusCollector : UrlDataCollector
  {
    private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ZoomAdapter _zoomAdapter;

    internal ZoomStatusCollector(ViSystem system): base(system)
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
    }

    public override TestConnectionStatus TestConnection()
    {
      try
      {
        // Exceptions thrown by persistent connections propogate through NLog diagonistics this leads to 
        // deadlocks. By disabling them this deadlock is removed.
        _zoomAdapter.EnablePersistentApi = false;

        // A page size of 1 keeps the check cheap. A null response is reported as ApiCallError.
        var response = _zoomAdapter.GetUsersList(1);
        if (response != null)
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
        // A ZoomApiException with code 200 is reported as Unauthorized; any other code returns
        // only the message.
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
        // Runs on every outcome, so persistent API calls are switched back on after the test.
        _zoomAdapter.EnablePersistentApi = true;
      }
    }

    public override bool Poll()
    {
      QueryAndUploadDocument("zoomRooms");
      QueryAndUploadDocument("users");
      QueryAndUploadDocument("groups");
      // Always true, because QueryAndUploadDocument swallows its own errors.
      return true;
    }

    private void QueryAndUploadDocument(string docName)
    {
      try
      {
        var payload = string.Empty;
        switch(docName)
        {
          case "zoomRooms":
            var till = DateTime.UtcNow;
            // Asks for the Zoom Rooms window covering the 24 hours up to now.
            var zrResponse = _zoomAdapter.GetZoomRooms(till.AddDays(-1), till, true);
            payload = ZoomAdapter.SerializeToXml(zrResponse, "result");
            break;
          case "users":
            var usersResponse = _zoomAdapter.GetUsers(true);
            payload = ZoomAdapter.SerializeToXml(usersResponse, "result");
            break;
          case "groups":
            var groupsResponse = _zoomAdapter.GetGroups(true);
            payload = ZoomAdapter.SerializeToXml(groupsResponse, "result");
            break;
          default:
            // An unknown document name is logged and nothing is uploaded.
            Logger.Error("ZoomStatusCollector.QueryAndUploadDocument does not implement polling for document \"{0}\". Returning...", docName);
            return;
        }
        
        // Suppressing result error warning
        UploadDocument($"{System.name}:{docName}", (string)null, payload);
      }
      catch (Exception ex)
      {
        // The exception is not rethrown, so Poll goes on to the remaining documents.
        Logger.Error(ex, "Unable to upload Zoom historical document \"{0}\"", docName);
      }
    }
  }
}
