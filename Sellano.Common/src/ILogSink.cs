namespace Sellano.Common
{
    /// <summary>
    /// Receiver of the log records that AsyncLogger delivers in batches on its own thread.
    /// </summary>
    public interface ILogSink
    {
        void WriteLog(LogMessage[] messages);
    }
}
