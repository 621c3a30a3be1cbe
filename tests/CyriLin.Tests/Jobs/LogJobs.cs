using System;
using System.IO;
using System.Linq;
using CyriLin.BLE_device;
using CyriLin.Droid;
using CyriLin.ui;
using PhoneStandIn;
using Talralor.BleLibrary.Simulation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>Log setup (file logging, customer name) and the upload of the log files at the next start.</summary>
    public class LogJobs
    {
        private static string LogFolder => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "CyriLin", "log");

        [Fact]
        public void Log_setup_turns_file_logging_on_and_survives_a_new_start()
        {
            string data = AppProcess.NewDataFolder();
            AppProcess.Run(SetUpLogging, data);
            AppProcess.Run(SetupKept, data);
        }

        // No panel in range; on the no-device page, Logging: refused counts leave the old one.
        private static void SetUpLogging()
        {
            Panels.Start(new Central());
            User.WaitPage<nodevice_page>();
            User.Tap("Logging");
            User.WaitPage<log_setup_page>();
            var count = User.Named<Entry>("ent_log_enable");
            Keys(count, "1.5");
            Keys(count, "100");
            Assert.Equal("00", count.Text);
            Assert.Empty(LogFiles());
            Keys(count, "5");
            Assert.Equal("05", count.Text);
            Assert.NotEmpty(LogFiles());
            User.Type(User.Named<Entry>("ent_customer_name"), "Acme");
            Assert.Contains("Acme", User.WaitAlert("created successfully").Message);
            LeaveApp();
            Assert.True(new FileInfo(LogFiles().Single()).Length > 0);
        }

        // The app goes to the background, which writes the log out; log files are named to the
        // second, so the next start comes a second later.
        private static void LeaveApp()
        {
            Phone.Sleep();
            User.Wait(1000);
        }

        private static void SetupKept()
        {
            Connectivity.NetworkAccess = NetworkAccess.None;
            Panels.Start(new Central());
            User.WaitPage<nodevice_page>();
            User.Tap("Logging");
            User.WaitPage<log_setup_page>();
            Assert.Equal("05", User.Named<Entry>("ent_log_enable").Text);
            Assert.Equal("Acme", User.Named<Entry>("ent_customer_name").Text);
        }

        [Fact]
        public void Logs_of_the_last_start_are_uploaded_at_start_only_with_Internet()
        {
            string data = AppProcess.NewDataFolder();
            AppProcess.Run(SetUpLogging, data);
            AppProcess.Run(NoInternet, data);
            AppProcess.Run(ServerDown, data);
            AppProcess.Run(Upload, data);
        }

        // The user closes the warning with its blank second button.
        private static void NoInternet()
        {
            Connectivity.NetworkAccess = NetworkAccess.None;
            Phone.Answer = alert => false;
            Panels.Start(new Central());
            User.WaitPage<log_upload_page>();
            User.WaitAlert("Internet not available");
            User.WaitPage<autoconnection_page>();
            Assert.False(Directory.Exists(Panels.Servers.UploadFolder));
            LeaveApp();
        }

        // The log server does not answer: each upload fails and its file stays for the next start.
        private static void ServerDown()
        {
            var waiting = LogFiles();
            Program.StartServers(Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "uploads")).Dispose();
            MainActivity.Start(new Central());
            var upload = User.WaitPage<log_upload_page>();
            User.WaitPage<autoconnection_page>();
            Assert.Contains("Result : failure", User.Views(upload).OfType<Label>().Select(l => l.Text));
            Assert.All(waiting, f => Assert.True(File.Exists(f), f));
            LeaveApp();
        }

        private static void Upload()
        {
            var waiting = LogFiles().ToDictionary(Path.GetFileName, File.ReadAllBytes);
            Panels.Start();
            var upload = User.WaitPage<log_upload_page>();
            User.WaitPage<autoconnection_page>();
            Assert.Contains("Result : OK", User.Views(upload).OfType<Label>().Select(l => l.Text));
            string folder = Path.Combine(Panels.Servers.UploadFolder, "Acme_" + DateTime.Now.ToString("ddMMyyyy"));
            Assert.Equal(waiting.Count, Directory.GetFiles(folder).Length);
            Assert.All(waiting, w => Assert.Equal(w.Value, File.ReadAllBytes(Path.Combine(folder, w.Key))));
            Assert.All(waiting, w => Assert.False(File.Exists(Path.Combine(LogFolder, w.Key))));
            User.WaitPage<device_selection_page>();
        }

        internal static string[] LogFiles() => Directory.Exists(LogFolder) ? Directory.GetFiles(LogFolder, "log_*") : new string[0];

        /// <summary>Types key by key, as on the phone's keyboard, then presses Enter.</summary>
        private static void Keys(Entry entry, string keys)
        {
            foreach (char key in keys)
                entry.Text += key;
            entry.SendCompleted();
        }
    }
}
