/*
 * Holds the outcome of a connection test: a success flag and a list of errors, each with a message
 * and a code. Every constructor chains to the parameterless one, so ErrorMessages starts as an
 * empty list. The string-based and single-error constructors skip empty input. OverallStatus
 * merges several results into one.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Sellano.vAnalytics.Utils
{
	public class TestConnectionStatus
	{
		public bool Status { get; set; }

		public IList<TestConnectionError> ErrorMessages { get; set; }

		/// <summary>
		/// HasErrors is left out of JSON, which serializes only Status and ErrorMessages.
		/// </summary>
		[JsonIgnore]
		public bool HasErrors {
			// Also guards against ErrorMessages having been set to null through the public setter.
			get { return ErrorMessages != null && ErrorMessages.Any(); }
		}

		public TestConnectionStatus()
		{
			this.ErrorMessages = new List<TestConnectionError>();
		}

		public TestConnectionStatus(bool isSuccess) : this()
		{
			this.Status = isSuccess;
		}

		public TestConnectionStatus(bool isSuccess, string error) : this(isSuccess)
		{
			if (!string.IsNullOrEmpty(error)) {
				this.ErrorMessages.Add(new TestConnectionError(error));
			}
		}

		public TestConnectionStatus(bool isSuccess, IList<string> errorMessages) : this(isSuccess)
		{
			if (errorMessages != null && errorMessages.Any()) {
				foreach (var error in errorMessages) {
					this.ErrorMessages.Add(new TestConnectionError(error));
				}
			}
		}

		public TestConnectionStatus(bool isSuccess, TestConnectionError errorData) : this(isSuccess)
		{
			if (errorData != null) {
				// An error is kept if it has a message or a code other than None, so a code-only
				// error is still added.
				if (!string.IsNullOrEmpty(errorData.Message) || errorData.Code != ErrorCode.None) {
					this.ErrorMessages.Add(errorData);
				}
			}
		}

		public TestConnectionStatus(bool isSuccess, IList<TestConnectionError> errorMessages) : this(isSuccess)
		{
			if (errorMessages != null && errorMessages.Any()) {
				foreach (var error in errorMessages) {
					this.ErrorMessages.Add(error);
				}
			}
		}

		/// <summary>
		/// Errors are merged in input order with duplicates dropped, two errors counting as the
		/// same only when both Code and Message match. Status stays true unless any input is false,
		/// and with no inputs the result is true with no errors.
		/// </summary>
		public static TestConnectionStatus OverallStatus(params TestConnectionStatus[] statusList)
		{
			// Overall status is success only if all are successful.
			var overallStatus = new TestConnectionStatus {Status = true};
			foreach (var statusData in statusList) {
				if (!statusData.ErrorMessages.Any()) {
					continue;
				}

				foreach (var newErrorMessage in statusData.ErrorMessages) {
					if (
						overallStatus.ErrorMessages.Any(
							error => error.Code == newErrorMessage.Code && error.Message == newErrorMessage.Message)) {
						continue;
					}
					overallStatus.ErrorMessages.Add(newErrorMessage);
				}
			}
			if (statusList.Any(statusData => !statusData.Status)) {
				overallStatus.Status = false;
			}
			return overallStatus;
		}

		public override string ToString()
		{
			if (this.HasErrors) {
				// Errors are joined with "; ", using each error's own ToString.
				return string.Format(@"Status = {0}, Error Message(s): {1}", this.Status, string.Join("; ", this.ErrorMessages));
			}
			return string.Format(@"Status = {0}", this.Status);
		}

		/// <summary>
		/// None marks an error with no code; the single-error constructor drops such an error when
		/// its message is also empty.
		/// </summary>
		public enum ErrorCode
		{
			None = 0,
			Unauthorized,
			ApiCallError,
			DataPollError,
		}
	}
}
