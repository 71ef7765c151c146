/*
 * Plain data holder for one registration alias record, filled by the adapter's parser with its
 * start time in UTC.
 */
using System;

namespace Sellano.vAnalytics.RealTime
{
	public class PexipRegistrationAlias
	{
		public long Id { get; set; }

		public string Alias { get; set; }

		public string Protocol { get; set; }

		public bool IsNatted { get; set; }

		public string Node { get; set; }

		public Guid RegistrationId { get; set; }

		public DateTime StartTime { get; set; }

		public string Username { get; set; }
	}
}
