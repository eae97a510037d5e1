/*
 * Callback delegates for log output and for delivering received items, plus the log severity
 * levels.
 */
namespace AlveNia.Net.Events
{
     public delegate void LogEvent(LogLevel level, string msg);
     public enum LogLevel
    {
        Info=0,
        Warn=1,
        Error=2
    }

     public delegate void ReceiveEventHandler<T>(T recv);
}
