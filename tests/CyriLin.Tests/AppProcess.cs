using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>
    /// Runs a job in a process of its own, as the phone runs one app: the app keeps its state in
    /// statics and its background loop never ends, so each start needs a fresh process. The child is
    /// this test assembly started with the job's class and method; its data folder is given by
    /// XDG_DATA_HOME, so two runs on one folder are two starts of the same installed app.
    /// </summary>
    public static class AppProcess
    {
        public static int Main(string[] args)
        {
            try
            {
                Type type = typeof(AppProcess).Assembly.GetType(args[0], true);
                type.GetMethod(args[1], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("JOB FAILED: " + e.InnerException);
                return 1;
            }
        }

        public static string NewDataFolder() => Directory.CreateTempSubdirectory("cyrilin-").FullName;

        /// <summary>Runs the static method in a new process and fails with its output if the job failed.</summary>
        public static void Run(Action job, string dataFolder = null)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in new[] { "exec", typeof(AppProcess).Assembly.Location, job.Method.DeclaringType.FullName, job.Method.Name })
                start.ArgumentList.Add(arg);
            start.Environment["XDG_DATA_HOME"] = dataFolder ?? NewDataFolder();
            using var process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            var log = process.StandardError.ReadToEndAsync();
            bool ended = process.WaitForExit(TimeSpan.FromMinutes(4));
            if (!ended)
                process.Kill(true);
            process.WaitForExit();
            string tail = log.Result.Length > 6000 ? log.Result.Substring(log.Result.Length - 6000) : log.Result;
            Assert.True(ended && process.ExitCode == 0, (ended ? "" : "TIMED OUT\n") + output.Result + "\n--- log tail ---\n" + tail);
        }
    }
}
