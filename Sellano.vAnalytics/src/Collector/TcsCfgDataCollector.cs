/*
 * Collects a TCS's status and configuration XML through the Windows-authenticated XML collector
 * base. Poll fetches four fixed XML files in order: status, configuration, Clusterstatus,
 * Clusterconfiguration. It uploads each as its own document, keyed by system name and a suffix,
 * with no metadata. TestConnection succeeds when status.xml loads and contains a Status node.
 */
using System;
using System.Xml.XPath;
using NLog;
using Sellano.Common;
using Sellano.vAnalytics.Utils;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Collector
{
  public sealed class TcsCfgDataCollector : WindowsAuthXmlCollector
  {
    static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private const string XmlStatus = "tcs/status.xml";
    private const string XmlConfig = "tcs/configuration.xml";
    private const string XmlClusterConfig = "tcs/Clusterconfiguration.xml";
    private const string XmlClusterStatus = "tcs/Clusterstatus.xml";

    internal TcsCfgDataCollector(ViSystem system)
        : base(system)
    {
    }

    public override TestConnectionStatus TestConnection()
    {
      try
      {
        var xmlNavigator = XPathUtil.Load(GetXmlFile(XmlStatus));
        var statusNode = XPathUtil.GoTo(xmlNavigator, "Status");
        // A document without a Status node gives a failed status with no error message.
        return new TestConnectionStatus(statusNode != null);
      }
      catch (Exception e)
      {
        Logger.Error(e, "Test connection failed for system {0} #{1}, {2}", System.name, System.id, e.Message);
        // An exception is logged and returned as failure with a fixed port-requirements message.
        return new TestConnectionStatus(false, "Unable to connect to system. Please confirm that the device address and/or the username and password are correct. \r\n\r\nPort Requirements: TCP port 1433 outbound from collector to MS SQL Server, TCP 443 to TCSTCP port 2090 outbound from collector to local TCS SQL Server, TCP 443 to TCS");
      }
    }

    public override bool Poll()
    {
      var doc = GetXmlFile(XmlStatus);
      // Upload results are not checked, and Poll returns true whatever they were.
      UploadDocument(string.Format("{0}:status", System.name), null, doc);

      doc = GetXmlFile(XmlConfig);
      UploadDocument(string.Format("{0}:configuration", System.name), null, doc);

      // If a fetch throws, the remaining files are skipped, while the uploads already made stay
      // done.
      doc = GetXmlFile(XmlClusterStatus);
      UploadDocument(string.Format("{0}:Clusterstatus", System.name), null, doc);

      doc = GetXmlFile(XmlClusterConfig);
      UploadDocument(string.Format("{0}:Clusterconfiguration", System.name), null, doc);

      return true;
    }
  }
}
