#region

using System;
using Sellano.vAnalytics.VAS;

#endregion

namespace Sellano.vAnalytics.Collector
{
	/// <summary>
	/// Status of a Codian MCU. The real-time collectors of the Codian family (MCU, CTPS, CTPC) also
	/// use its Remote for their queries.
	/// </summary>
	public sealed class McuStatusCollector : CodianDataCollector
	{
		internal McuStatusCollector(ViSystem system)
			: base(system)
		{
		}

		/// <summary>
		/// Uploads the device query and system info responses and the configuration file, each as
		/// "&lt;system name&gt;:status:&lt;part&gt;".
		/// </summary>
		/// <returns>always true; failures surface as exceptions</returns>
		public override bool Poll()
		{
			String results = Remote.DeviceQuery();
			UploadDocument(String.Format("{0}:status:DeviceQuery", System.name), null, results);

			results = Remote.SystemInfo();
			UploadDocument(String.Format("{0}:status:SystemInfo", System.name), null, results);

			// configuration.xml is only served after a login through the web form.
			results = GetXmlFile(XmlConfig);
			UploadDocument(String.Format("{0}:status:configuration", System.name), null, results);

			return true;
		}
	}
}
