using System;

namespace Talralor.DotNETLibrary.Log
{
    /// <summary>
    /// A named logger: an entry is written only when Level is not below the entry's level.
    /// </summary>
    public interface ILog
    {
        string Name { get; }

        LogLevel Level { get; set; }

        event EventHandler<LogWrittenEventArgs> LogWritten;

        void Debug(object message);

        void Info(object message);

        void Warn(object message);

        void Error(object message);

        void Fatal(object message);
    }

    public interface ILogProvider
    {
        ILog CreateLogger(string name);

        ILog CreateLogger(Type type);

        ILog CreateLogger(System.Reflection.Assembly repositoryAssembly, string name);

        ILog CreateLogger(System.Reflection.Assembly repositoryAssembly, Type type);

        ILog CreateLogger(string repository, string name);

        ILog CreateLogger(string repository, Type type);
    }

    /// <summary>
    /// Higher values let more through: Fatal &lt; Error &lt; Warn &lt; Info &lt; Debug.
    /// </summary>
    public enum LogLevel
    {
        Fatal,
        Error,
        Warn,
        Info,
        Debug
    }
}
