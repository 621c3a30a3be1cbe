/*
 * Drives the app from the device list into the settings page and the pages it opens, each case in
 * a process of its own through AppProcess.Run, checking the screen through User and the simulated
 * panels through Central. Every case calls Panels.Start first, since that builds the panels, the
 * servers and the app. Two facts run two processes one after the other: the old-firmware fact
 * gives each panel set a fresh process, and the test-cycle fact shares one data folder so the
 * customer name typed in the first process is there when the second starts.
 */
using System.IO;
using System.Linq;
using CyriLin.BLE_device;
using CyriLin.common_code;
using CyriLin.my_code;
using CyriLin.special_func;
using CyriLin.ui;
using PhoneStandIn;
using Talralor.BleLibrary.Simulation;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>The settings page and what it leads to; old-firmware panels; the app going to sleep and back.</summary>
    public class SettingsJobs
    {
        /// <summary>
        /// Single fails the case unless exactly one panel of the central is connected.
        /// </summary>
        private static PanelNode ConnectedPanel(Central central) => central.Nodes.Single(n => n.Connected);

        /// <summary>The gear on the device list opens the settings page.</summary>
        internal static void OpenSettings()
        {
            User.WaitPage<device_selection_page>();
            // Single fails if the device list shows no settings button or more than one.
            User.Tap(User.Views().OfType<MyButtonSettings>().Single());
            User.WaitPage<miscell_page>();
        }

        [Fact]
        public void Settings_page_info_shows_the_version_and_closes() => AppProcess.Run(SettingsAndInfo);

        private static void SettingsAndInfo()
        {
            Panels.Start();
            OpenSettings();
            User.Tap("Info");
            User.WaitPage<terms_page>();
            User.WaitText("App version: " + global_data.APP_version_number);
            User.Tap<Frame>("close_button");
            User.WaitPage<miscell_page>();
        }

        [Fact]
        public void Panel_debug_entries_are_read_into_the_log() => AppProcess.Run(PanelDebugLog);

        // Each panel starts with a debug entry ("boot ok"): entering the device list reads them.
        private static void PanelDebugLog()
        {
            var central = Panels.Start();
            User.WaitPage<device_selection_page>();
            var panel = ConnectedPanel(central);
            // Waits for the panel's starting entry to be read, so the two entries added below are
            // the only ones the later read can take.
            User.WaitFor(() => panel.DebugCount == 0, "the debug queue read on entering the list");
            OpenSettings();

            User.Tap("Log setup");
            User.Type(User.WaitPage<log_setup_page>().FindByName<Entry>("ent_log_enable"), "5");
            User.Tap<Frame>("close_button");
            User.WaitPage<miscell_page>();
            panel.AddDebug(7, "overheat 71C");
            panel.AddDebug(8, "fan stall");
            User.Tap("Read log info");
            User.WaitFor(() => panel.DebugCount == 0, "the panel's debug queue read");
            Phone.Sleep();
            // Joins the text of every log file, so the asserts hold whichever file an entry went
            // into.
            string log = string.Concat(LogJobs.LogFiles().Select(File.ReadAllText));
            // Codes are expected as two digits: AddDebug(7, ...) shows as code:07.
            Assert.Contains("code:07 overheat 71C", log);
            Assert.Contains("code:08 fan stall", log);
        }

        [Fact]
        public void Old_firmware_panel_gives_the_alert_and_the_settings_page()
        {
            // Each panel set runs in its own process, so the second case starts with no app state
            // from the first.
            AppProcess.Run(LegacyNamedPanel);
            AppProcess.Run(PanelWithoutNewFirmwareFlag);
        }

        private static void LegacyNamedPanel()
        {
            var central = new Central();
            central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR, "GALMETRO00000001");
            OldFirmware(central);
        }

        private static void PanelWithoutNewFirmwareFlag()
        {
            var central = new Central();
            var panel = central.AddNode((byte)panel_model.DAYLED_650_MONOCOLOR);
            // With SrFlags set to 0x20 the panel must still give the old firmware alert, as the
            // legacy-named panel does.
            panel.SrFlags = 0x20;
            OldFirmware(central);

            // The panel is gone when the OTA scan runs: the OTA list opens empty.
            panel.Powered = false;
            User.Tap("OTA modulo radio");
            // Waits up to 90 s, longer than the 60 s default, for the OTA page after its scan.
            User.WaitPage<OTA_selection_page>(90);
            Assert.Empty(User.Views().OfType<ListView>().First().TemplatedItems);
        }

        private static void OldFirmware(Central central)
        {
            Panels.Start(central);
            User.WaitAlert("old FW panel detected");
            User.WaitPage<miscell_page>();
        }

        [Fact]
        public void Test_cycle_runs_the_fades_with_a_service_customer_name()
        {
            // One data folder for both runs: the second process starts with what the first one
            // saved.
            string data = AppProcess.NewDataFolder();
            AppProcess.Run(ServiceName, data);
            AppProcess.Run(TestCycle, data);
        }

        /// <summary>The customer name that unlocks the service features, typed on the log setup page.</summary>
        internal static void ServiceName()
        {
            Panels.Start();
            OpenSettings();
            // Before the customer name is set, Special function must not be on the settings page.
            Assert.False(User.Shows("Special function"));
            User.Tap("Log setup");
            User.Type(User.WaitPage<log_setup_page>().FindByName<Entry>("ent_customer_name"), "Galmetro_lab");
            User.WaitAlert("created successfully");
        }

        // The head's panels are full, dual and mono colour: only the mono CCT test suits all.
        private static void TestCycle()
        {
            var central = Panels.Start();
            OpenSettings();
            User.Tap("Special function");
            var menu = User.WaitPage<main_test_page>();
            // The offered tests are the tappable frames whose content is a label.
            var offered = User.Views().OfType<Frame>().Where(f => f.GestureRecognizers.Count > 0 && f.Content is Label).Select(f => ((Label)f.Content).Text);
            Assert.Equal(new[] { "CCT test mono" }, offered.Where(t => t.Contains("test")));
            User.Tap("CCT test mono");
            User.WaitPage<exec_test_page>();
            User.Tap("START");
            User.Wait(4000);
            foreach (var panel in central.Nodes)
            {
                var lum = panel.Output.Where(o => o.Type == 1).Select(o => o.Field(0)).ToList();
                // In 4 s each panel's type 1 outputs must reach both 4096 and 65535 and take at
                // least 16 distinct values, so a gradual fade is required, not a jump; the message
                // lists the values seen.
                Assert.True(lum.Contains(4096) && lum.Contains(65535) && lum.Distinct().Count() >= 16, panel.UserName + ": " + string.Join(",", lum));
            }
            User.Tap("STOP");
            User.Wait(1000);
            // After STOP and 1 s, the last output of every panel must have field 0 at zero.
            Assert.All(central.Nodes, panel => Assert.Equal(0, panel.Output.Last().Field(0)));

            // The back arrow returns to the page that opened this one.
            User.Tap(User.Views().OfType<Image>().First(i => (i.Parent as View)?.GestureRecognizers.Count > 0));
            // Assert.Same requires the same page instance as before, not a new main_test_page.
            Assert.Same(menu, User.WaitPage<main_test_page>());
        }

        [Fact]
        public void Sleep_and_resume_reach_the_connected_panel() => AppProcess.Run(SleepAndResume);

        private static void SleepAndResume()
        {
            var central = Panels.Start();
            User.WaitPage<device_selection_page>();
            var panel = ConnectedPanel(central);
            Phone.Sleep();
            // Only the last command received is checked, so commands sent earlier do not affect
            // the result.
            Assert.Equal((byte)APP_SPEC_CMD.APP_SLEEP, panel.ReceivedCommands.Last());
            Phone.Resume();
            Assert.Equal((byte)APP_SPEC_CMD.APP_RESUME, panel.ReceivedCommands.Last());
        }
    }
}
