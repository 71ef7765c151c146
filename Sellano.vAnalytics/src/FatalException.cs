using System;

namespace Sellano.vAnalytics
{
	/// <summary>
	/// If this exception is thrown then we assume there is no hope of recovery. 
	/// </summary>
	public class FatalException : Exception
	{
		public FatalException(string message) : base(message)
		{
		}

		/// <summary>
		/// The original exception is kept as InnerException, so its stack trace survives.
		/// </summary>
		public FatalException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
