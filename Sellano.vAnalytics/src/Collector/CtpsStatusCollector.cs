/*
 * Collects status from a device through the base class's Remote. Construction marks the remote as
 * Ctps. TestConnection rejects devices of the wrong kind or mode after the base test passes. Poll
 * uploads each query response as a document named after the system.
 */
#region

using System;
using System.Xml.XPath;
using Sellano.CodianRemoteManagement;
using Sellano.Common;
using Sellano.vAnalytics.VAS;
using Sellano.vAnalytics.Utils;

#endregion

namespace Sellano.vAnalytics.Collector
{
	public sealed class CtpsStatusCollector : CodianDataCollector
	{
		internal CtpsStatusCollector(ViSystem system)
			: base(system)
		{
			// Set in the constructor, before any query runs through Remote.
			Remote.IsCtps = true;
		}

		public override TestConnectionStatus TestConnection()
		{
			TestConnectionStatus testResult = base.TestConnection();
			if (testResult.Status == true)
			{
				// Runs only after the base test passed. A model without either marker string is
				// rejected. A model with only the second marker is rejected unless
				// HasTsScreenLicense is set.
				if (!Model.ToUpper().Contains("TELEPRESENCE"))
				{
					if (!Model.ToUpper().Contains("MSE"))
					{
						return new TestConnectionStatus(false, "The device you have specified is not a TelePresence Server. It is " + Model + ". Please cancel and retry by adding the appropriate device type.");
					}
					else if (!HasTsScreenLicense)
					{
						return new TestConnectionStatus(false, "The device you have specified is a Cisco MCU. Please cancel and retry by adding the appropriate device type.");
					}
				}
				string operationMode = GetOperationMode();
				// Even a model that passes the checks above is rejected when its operation mode
				// contains "SLAVE".
				if (operationMode.ToUpper().Contains("SLAVE"))
				{
					return new TestConnectionStatus(false, "The device you have specified is a TelePresence Server Slave Blade. Slave blades do not need to be added.");
				}
			}
			return testResult;
		}

		/// <summary>
		/// Poll the system
		/// </summary>
		/// <returns>false to indicate rescheduling needed due to errors</returns>
		public override bool Poll()
		{
			// Each response is uploaded under "<system name>:status:<query>".
			String results = Remote.DeviceQuery();
			UploadDocument(String.Format("{0}:status:DeviceQuery", System.name), null, results);

			results = Remote.SystemInfo();
			UploadDocument(String.Format("{0}:status:SystemInfo", System.name), null, results);

			// At this point results holds the SystemInfo response; its operationMode value decides
			// whether the two flex queries run.
			XPathNavigator navigator = XPathUtil.Load(results);
			Object operationMode = CodianRemote.GetApiResponseValue(navigator, "operationMode", typeof(String));
			if (Object.Equals(operationMode, "flexible"))
			{
				// Query the resource list and their used status
				results = Remote.FlexResourceQuery();
				UploadDocument(String.Format("{0}:status:FlexResourceQuery", System.name), null, results);

				results = Remote.FlexResourceStatus();
				UploadDocument(String.Format("{0}:status:FlexResourceStatus", System.name), null, results);
			}

			// Always returns true. A failing query throws instead, and ExecuteOne logs it and
			// advances the schedule.
			return true;
		}
	}
}
