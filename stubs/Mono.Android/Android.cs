// Stand-in for Mono.Android: Android.Util.Log writes to standard error one line per entry, as
// logcat would show it; Android.Runtime.ResourceIdManager has no resources to renumber here.
using System;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Info(string tag, string format, params object[] args) => Write("I", tag, string.Format(format, args));

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Warn(string tag, string format, params object[] args) => Write("W", tag, string.Format(format, args));

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));

        /// <summary>
        /// Writes each entry to standard error instead of the Android log.
        /// </summary>
        private static int Write(string priority, string tag, string msg)
        {
            string line = $"{DateTime.Now:MM-dd HH:mm:ss.fff} {priority} {tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Empty here, unlike Mono.Android, where it updates the resource id values.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
