/*
 * Base for collectors whose connection test fetches the "devices" document with GetXmlFile and
 * checks it with ValidateResponseData. An exception from either step is logged and turned into a
 * failed status with a fixed message about address, credentials, administrator role and port 443.
 * Success carries no message.
 */
using System;
using NLog;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public abstract class RprmCollector : PolycomDataCollector
  {
    /// <summary>
    /// Passed unchanged to both GetXmlFile and ValidateResponseData, so the name must mean the same
    /// thing to each.
    /// </summary>
    protected const string Devices = "devices";

    static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    protected RprmCollector(ViSystem system)
      : base(system)
    {
    }

    public override TestConnectionStatus TestConnection()
    {
      string errorMessage;
      try
      {
        var xml = GetXmlFile(Devices);
        ValidateResponseData(Devices, xml);
        return new TestConnectionStatus(true);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Test connection failed for system {0} #{1}", System.name, System.id);
        errorMessage = "Unable to connect to system. Please confirm that the device address and/or the username and password are correct. In addition please make sure the user account has the administrator role assigned. \r\n\r\nPort Requirements: TCP port 443 outbound from collector";
      }
      return new TestConnectionStatus(false, errorMessage);
    }
  }
}
