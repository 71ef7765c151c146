/*
 * Holds a message and code describing a failed connection test; the code defaults to None and the
 * chained constructors layer the message and code on top.
 */
namespace Sellano.vAnalytics.Utils
{
    public class TestConnectionError
    {
        public string Message { get; set; }

        public TestConnectionStatus.ErrorCode Code { get; set; }

        public TestConnectionError()
        {
            Code = TestConnectionStatus.ErrorCode.None;
        }

        public TestConnectionError(string message)
            : this()
        {
            Message = message;
        }

        public TestConnectionError(string message, TestConnectionStatus.ErrorCode code)
            : this(message)
        {
            Code = code;
        }

        public override string ToString()
        {
            // With no message set this yields "Code = None, Message = ", since a null Message
            // formats as empty.
            return string.Format("Code = {0}, Message = {1}", Code.ToString(), Message);
        }
    }
}
