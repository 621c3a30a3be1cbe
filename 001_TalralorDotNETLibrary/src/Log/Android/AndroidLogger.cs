/*
 * Writes log messages to the Android system log and, after each write, notifies subscribers
 * through LogWritten with a LogEntry. Every logging method first compares the instance's Level
 * with its own level. When the message is filtered out it returns early, so neither the Android
 * log nor the event sees it. Both events use lock-free compare-and-swap accessors, so handlers can
 * be added and removed from several threads at once. Dispose raises Disposed once, however many
 * times it is called.
 */
using System;

namespace Talralor.DotNETLibrary.Log.Android
{
    /// <summary>
    /// Implements ILog over the Android Util.Log calls. Each instance keeps its own Level and
    /// subscriber lists, and its Level starts from the library-wide default at construction.
    /// </summary>
    internal sealed class AndroidLogger : ILog, IDisposable
    {
        /// <summary>
        /// Tag passed to every Android log call; both constructors set it to the same text as
        /// loggerName.
        /// </summary>
        private readonly string logTag;
        /// <summary>
        /// Set once, under lock in Dispose, so Disposed fires a single time.
        /// </summary>
        private bool disposed;
        private readonly string loggerName;
        private LogLevel level;
        /// <summary>
        /// Backing delegate for LogWritten. Each logging method copies it to a local before raising
        /// it.
        /// </summary>
        private EventHandler<LogWrittenEventArgs> logWritten;
        /// <summary>
        /// Backing delegate for Disposed, read directly by Dispose.
        /// </summary>
        private EventHandler disposed2;

        public event EventHandler<LogWrittenEventArgs> LogWritten
        {
            add
            {
                // Lock-free subscribe: build a combined delegate from the value read, then store
                // it only if the field still holds that value. If another thread changed it in
                // between, CompareExchange returns the newer delegate and the loop retries with
                // it, so no concurrent subscription is lost.
                EventHandler<LogWrittenEventArgs> comparand = this.logWritten;
                EventHandler<LogWrittenEventArgs> eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler<LogWrittenEventArgs> value2 = (EventHandler<LogWrittenEventArgs>) Delegate.Combine(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler<LogWrittenEventArgs>>(ref this.logWritten, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                // Same retry loop as add, but using Delegate.Remove. Removing a handler that is
                // not subscribed leaves the list unchanged, and removing the last one leaves null.
                EventHandler<LogWrittenEventArgs> comparand = this.logWritten;
                EventHandler<LogWrittenEventArgs> eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler<LogWrittenEventArgs> value2 = (EventHandler<LogWrittenEventArgs>) Delegate.Remove(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler<LogWrittenEventArgs>>(ref this.logWritten, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }

        public event EventHandler Disposed
        {
            add
            {
                // Same compare-and-swap pattern as LogWritten, applied to the disposal
                // notification.
                EventHandler comparand = this.disposed2;
                EventHandler eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler value2 = (EventHandler) Delegate.Combine(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.disposed2, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
            remove
            {
                EventHandler comparand = this.disposed2;
                EventHandler eventHandler;
                do
                {
                    eventHandler = comparand;
                    EventHandler value2 = (EventHandler) Delegate.Remove(eventHandler, value);
                    comparand = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.disposed2, value2, eventHandler);
                }
                while (comparand != eventHandler);
            }
        }

        internal AndroidLogger(string loggerName)
        {
            // The string name serves as both the Android tag and Name.
            this.logTag = loggerName;
            this.loggerName = loggerName;
            // Level is copied from LogManager.DefaultLevel here only, so reassigning the default
            // later does not affect loggers already built.
            this.Level = LogManager.DefaultLevel;
        }

        internal AndroidLogger(Type loggerName)
        {
            // Type.ToString gives the type's full name. For example, class Sync in namespace
            // App.Services yields "App.Services.Sync" as both tag and Name.
            this.logTag = ((object) loggerName).ToString();
            this.loggerName = ((object) loggerName).ToString();
            this.Level = LogManager.DefaultLevel;
        }

        public string Name => this.loggerName;

        /// <summary>
        /// Plain field with no synchronization. Each logging call reads it once, at entry, to
        /// decide whether to write.
        /// </summary>
        public LogLevel Level
        {
            get => this.level;
            set => this.level = value;
        }

        public void Debug(object message)
        {
            // Output happens only when Level compares at or above LogLevel.Debug in LogLevel's
            // ordering. Every other method uses the same test with its own level.
            if (this.Level < LogLevel.Debug)
                return;
            global::Android.Util.Log.Debug(this.logTag, message.ToString());
            // Copying to a local means a handler removed by another thread between the null check
            // and the call cannot turn the call into a null invocation.
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            // Subscribers run synchronously on the logging thread, after the Android write. An
            // exception thrown by a handler propagates to whoever called Debug.
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message)));
        }

        public void Debug(object message, Exception exception)
        {
            if (this.Level < LogLevel.Debug)
                return;
            string logTag = this.logTag;
            // A null message becomes a null string, which the later concatenation treats as empty.
            string message1 = message != null ? message.ToString() : (string) null;
            Exception exception1 = exception;
            string str1;
            // Without an exception the text is the message alone. With one it becomes message + "
            // - " + exception.ToString(), e.g. "Save failed - System.IO.IOException: disk full"
            // followed by any stack trace.
            if ((object) exception == null)
            {
                str1 = "";
            }
            else
            {
                string str2 = " - ";
                Exception exception2 = exception1;
                string str3;
                if ((object) exception == null)
                    str3 = (string) null;
                else
                    str3 = ((object) exception2).ToString();
                str1 = str2 + str3;
            }
            string str4 = message1 + str1;
            global::Android.Util.Log.Debug(logTag, str4);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            // The event carries the raw message object and exception, not the combined text sent
            // to Android.
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, message, exception)));
        }

        public void DebugFormat(string format, object arg0)
        {
            if (this.Level < LogLevel.Debug)
                return;
            // Format and argument are handed to the Android binding as they are, and the LogEntry
            // receives the same unformatted pieces.
            global::Android.Util.Log.Debug(this.logTag, format, arg0);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, arg0)));
        }

        public void DebugFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Debug)
                return;
            // The args array goes through unchanged as the params array of the Android call.
            global::Android.Util.Log.Debug(this.logTag, format, args);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Debug, format, args)));
        }

        public void Error(object message)
        {
            if (this.Level < LogLevel.Error)
                return;
            global::Android.Util.Log.Error(this.logTag, message.ToString());
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message)));
        }

        public void Error(object message, Exception exception)
        {
            if (this.Level < LogLevel.Error)
                return;
            string logTag = this.logTag;
            // Same message-and-exception joining as Debug(object, Exception), but sent at Android
            // error priority.
            string message1 = message != null ? message.ToString() : (string) null;
            Exception exception1 = exception;
            string str1;
            if ((object) exception == null)
            {
                str1 = "";
            }
            else
            {
                string str2 = " - ";
                Exception exception2 = exception1;
                string str3;
                if ((object) exception == null)
                    str3 = (string) null;
                else
                    str3 = ((object) exception2).ToString();
                str1 = str2 + str3;
            }
            string str4 = message1 + str1;
            global::Android.Util.Log.Error(logTag, str4);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, message, exception)));
        }

        public void ErrorFormat(string format, object arg0)
        {
            if (this.Level < LogLevel.Error)
                return;
            // Error and Fatal both map to Log.Error; only the LogEntry level differs between them.
            global::Android.Util.Log.Error(this.logTag, format, arg0);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, arg0)));
        }

        public void ErrorFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Error)
                return;
            global::Android.Util.Log.Error(this.logTag, format, args);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Error, format, args)));
        }

        public void Fatal(object message)
        {
            if (this.Level < LogLevel.Fatal)
                return;
            // Fatal is written through Log.Error, so in the Android log it looks like an error.
            // Only the LogEntry's LogLevel.Fatal tells subscribers it was fatal.
            global::Android.Util.Log.Error(this.logTag, message.ToString());
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message)));
        }

        public void Fatal(object message, Exception exception)
        {
            if (this.Level < LogLevel.Fatal)
                return;
            string logTag = this.logTag;
            string message1 = message != null ? message.ToString() : (string) null;
            Exception exception1 = exception;
            string str1;
            if ((object) exception == null)
            {
                str1 = "";
            }
            else
            {
                string str2 = " - ";
                Exception exception2 = exception1;
                string str3;
                if ((object) exception == null)
                    str3 = (string) null;
                else
                    str3 = ((object) exception2).ToString();
                str1 = str2 + str3;
            }
            string str4 = message1 + str1;
            // The joined message and exception text goes to the Android error priority, as in
            // Error(object, Exception).
            global::Android.Util.Log.Error(logTag, str4);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, message, exception)));
        }

        public void FatalFormat(string format, object arg0)
        {
            if (this.Level < LogLevel.Fatal)
                return;
            // Formatted fatal messages likewise use the Android error priority.
            global::Android.Util.Log.Error(this.logTag, format, arg0);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, arg0)));
        }

        public void FatalFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Fatal)
                return;
            global::Android.Util.Log.Error(this.logTag, format, args);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Fatal, format, args)));
        }

        public void Info(object message)
        {
            if (this.Level < LogLevel.Info)
                return;
            // Info maps directly to the Android info priority.
            global::Android.Util.Log.Info(this.logTag, message.ToString());
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message)));
        }

        public void Info(object message, Exception exception)
        {
            if (this.Level < LogLevel.Info)
                return;
            string logTag = this.logTag;
            // Same joining rule as the Debug overload: a null exception leaves just the message
            // text.
            string message1 = message != null ? message.ToString() : (string) null;
            Exception exception1 = exception;
            string str1;
            if ((object) exception == null)
            {
                str1 = "";
            }
            else
            {
                string str2 = " - ";
                Exception exception2 = exception1;
                string str3;
                if ((object) exception == null)
                    str3 = (string) null;
                else
                    str3 = ((object) exception2).ToString();
                str1 = str2 + str3;
            }
            string str4 = message1 + str1;
            global::Android.Util.Log.Info(logTag, str4);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, message, exception)));
        }

        public void InfoFormat(string format, object arg0)
        {
            if (this.Level < LogLevel.Info)
                return;
            // Unformatted pieces go both to Android and into the LogEntry, as in DebugFormat.
            global::Android.Util.Log.Info(this.logTag, format, arg0);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, arg0)));
        }

        public void InfoFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Info)
                return;
            global::Android.Util.Log.Info(this.logTag, format, args);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Info, format, args)));
        }

        public void Warn(object message)
        {
            if (this.Level < LogLevel.Warn)
                return;
            // Warn maps directly to the Android warn priority.
            global::Android.Util.Log.Warn(this.logTag, message.ToString());
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message)));
        }

        public void Warn(object message, Exception exception)
        {
            if (this.Level < LogLevel.Warn)
                return;
            string logTag = this.logTag;
            // Same joining rule as the other exception overloads, written at warn priority.
            string message1 = message != null ? message.ToString() : (string) null;
            Exception exception1 = exception;
            string str1;
            if ((object) exception == null)
            {
                str1 = "";
            }
            else
            {
                string str2 = " - ";
                Exception exception2 = exception1;
                string str3;
                if ((object) exception == null)
                    str3 = (string) null;
                else
                    str3 = ((object) exception2).ToString();
                str1 = str2 + str3;
            }
            string str4 = message1 + str1;
            global::Android.Util.Log.Warn(logTag, str4);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, message, exception)));
        }

        public void WarnFormat(string format, object arg0)
        {
            if (this.Level < LogLevel.Warn)
                return;
            global::Android.Util.Log.Warn(this.logTag, format, arg0);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, arg0)));
        }

        public void WarnFormat(string format, params object[] args)
        {
            if (this.Level < LogLevel.Warn)
                return;
            // The args array is passed on unchanged, as with the other params overloads.
            global::Android.Util.Log.Warn(this.logTag, format, args);
            EventHandler<LogWrittenEventArgs> logWritten = this.logWritten;
            if (logWritten == null)
                return;
            logWritten((object) this, new LogWrittenEventArgs(new LogEntry(LogLevel.Warn, format, args)));
        }

        /// <summary>
        /// Only the first call flips the flag and raises Disposed; later calls return from inside
        /// the lock.
        /// </summary>
        public void Dispose()
        {
            // Locks on the instance itself, so two threads disposing at once cannot both see
            // disposed as false.
            lock (this)
            {
                if (this.disposed)
                    return;
                this.disposed = true;
            }
            // Raised after the lock is released, so handlers run without holding it. The ?.
            // operator skips the call when nobody has subscribed.
            this.disposed2?.Invoke((object) this, EventArgs.Empty);
        }
    }
}
