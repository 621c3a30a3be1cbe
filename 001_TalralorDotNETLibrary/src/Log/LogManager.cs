/*
 * Hands out named loggers from a single provider created once per process, and defines the fixed
 * entry that a logger's LogWritten event carries inside LogWrittenEventArgs.
 */
using System;

namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// Hands out loggers made by the library's own provider; a new logger starts at DefaultLevel.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Created by the static initializer and shared by every GetLogger call.
        /// </summary>
        private static readonly ILogProvider provider = new Android.LogProvider();

        public static LogLevel DefaultLevel { get; set; } = LogLevel.Info;

        public static ILog GetLogger(string name)
        {
            return provider.CreateLogger(name);
        }
    }

    public class LogEntry
    {
        public LogEntry(LogLevel level, object message) : this(level, message, null)
        {
        }

        public LogEntry(LogLevel level, object message, Exception exception)
        {
            Level = level;
            Message = message;
            Exception = exception;
        }

        /// <summary>
        /// The cast to object makes this call bind to the (level, message, exception) constructor
        /// instead of to itself; the message is formatted once here, so the entry keeps the
        /// finished string.
        /// </summary>
        public LogEntry(LogLevel level, string format, params object[] args) : this(level, (object)string.Format(format, args), null)
        {
        }

        public LogLevel Level { get; }

        public object Message { get; }

        public Exception Exception { get; }
    }

    public class LogWrittenEventArgs : EventArgs
    {
        public LogWrittenEventArgs(LogEntry entry)
        {
            Entry = entry;
        }

        public LogEntry Entry { get; }
    }
}
