/*
 * Configures a MySQL-based collector for a Vidyo system's CDR database. It passes the system, the
 * database name portal2, a null third argument and the default direction to the base class, and
 * supplies its own error text for connection tests.
 */
namespace Sellano.vAnalytics.Collector
{
	using System.Xml.XPath;

	using Sellano.vAnalytics.VAS;

	public sealed class VidyoCdrDataCollector : MySqlDatabaseDataCollector
	{
		public const string DefaultDbName = "portal2";

		public const string ErrorMsg =
			"Unable to connect to the database. Please confirm that the address and/or the cdraccess user account password is correct. " +
			"In addition make sure that the address of your vAnalytics data collector has been entered in the IP/Hostname field on the " +
			"CDR Access tab within your Vidyo Management Portal.\r\n\r\n" +
			"Port Requirements: TCP port 443/3306 outbound from collector";

		protected override string TestConnectionErrorMsg
		{
			get
			{
				return ErrorMsg;
			}
		}

		internal VidyoCdrDataCollector(ViSystem system)
			: base(system, DefaultDbName, null, CollectorDirection.Default)
		{
		}
    }
}
