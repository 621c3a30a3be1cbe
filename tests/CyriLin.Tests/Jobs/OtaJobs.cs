/*
 * Each test runs one job in a fresh process through AppProcess.Run. The job starts the app with
 * simulated panels, goes from the settings page to the OTA list and then checks the radio firmware
 * that the simulated nodes end up with. Start builds a Central of identical DAYLED_650_DUALCOLOR
 * nodes and hands it to Panels.Start. OpenOtaList goes through SettingsJobs.OpenSettings to the
 * list, and Fw turns a node's RadioFw into a tuple that can be compared with literals. The beta
 * test runs SettingsJobs.ServiceName first on the same data folder, so its second start sees what
 * that job stored.
 */
using System.Diagnostics;
using System.Linq;
using CyriLin.common_code;
using CyriLin.ui;
using Talralor.BleLibrary.Simulation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>
    /// Radio firmware over the air (settings page, "OTA modulo radio"): download from the firmware
    /// server, scan of the panels, the OTA list, upload and verify, and identify in the OTA list.
    /// The server holds radio_002.006.00000 (stable) and radbv_002.007.00001 (beta); the panels
    /// start at 2.5.10.
    /// </summary>
    public class OtaJobs
    {
        [Fact]
        public void Download_without_Internet_warns_then_lists_each_panel_and_identifies_one() => AppProcess.Run(DownloadListIdentify);

        private static void DownloadListIdentify()
        {
            var panels = Start(2);
            var (first, second) = (panels[0], panels[1]);
            // Only the second panel gets a different radio version, so that the two rows can be
            // told apart: 2.5.12 must show as 002.005.00012.
            second.RadioFw = (2, 5, 12);
            // With no network the OTA button only warns. The check a second later that
            // miscell_page is still the current page shows that no navigation took place.
            Connectivity.NetworkAccess = NetworkAccess.None;
            SettingsJobs.OpenSettings();
            User.Tap("OTA modulo radio");
            User.WaitAlert("Internet not available");
            User.Wait(1000);
            Assert.IsType<miscell_page>(User.Page);

            Connectivity.NetworkAccess = NetworkAccess.Internet;
            User.Tap("OTA modulo radio");
            User.WaitPage<OTA_selection_page>(90);
            // Skip(1) passes over the page's first text. The next four must be each panel's name
            // followed by its radio version, padded to three, three and five digits, so 2.5.10
            // reads 002.005.00010.
            Assert.Equal(new[] { "PANEL 1", "002.005.00010", "PANEL 2", "002.005.00012" }, User.Texts.Skip(1).Take(4));

            // The commands already received are counted here, so that only those sent because of
            // the bulb tap are compared below.
            int sent = second.ReceivedCommands.Length;
            User.Tap(Bulbs()[1]);
            User.WaitFor(() => second.Identify, "the second panel's identify on", 15);
            var on = Stopwatch.StartNew();
            User.WaitFor(() => !second.Identify, "the second panel's identify off", 15);
            // The identify must turn off by itself, with no second tap, after two to six seconds.
            // Exactly commands 9 and then 10 must reach the panel, and the first panel never
            // lights.
            Assert.InRange(on.ElapsedMilliseconds, 2000, 6000);
            Assert.Equal(new byte[] { 9, 10 }, second.ReceivedCommands.Skip(sent));
            Assert.False(first.Identify);
        }

        [Fact]
        public void Upload_one_panel_then_it_is_already_updated() => AppProcess.Run(UploadOne);

        private static void UploadOne()
        {
            var panel = Start(1)[0];
            OpenOtaList("OTA modulo radio");
            User.TapRow(OtaList(), 0);
            User.WaitPage<OTA_upload_page>();
            User.WaitText("Download OK", 90);
            User.WaitAlert("OTA dowload OK");
            // After the upload the panel holds the stable image's version, 2.6.0, which the list
            // shows as 002.006.00000.
            Assert.Equal((2, 6, 0), Fw(panel));

            // The app returns to the OTA list by itself. Once the list shows the new version, a
            // second tap on the same row is refused with an alert, because the versions match.
            User.WaitPage<OTA_selection_page>(90);
            Assert.True(User.Shows("002.006.00000"));
            User.TapRow(OtaList(), 0);
            User.WaitAlert("The version is already updated");
        }

        [Fact]
        public void Update_all_devices_updates_every_panel() => AppProcess.Run(UpdateAll);

        private static void UpdateAll()
        {
            var central = new Central();
            central.AddNode((byte)panel_model.DAYLED_650_DUALCOLOR);
            // This panel already holds 2.6.0, yet the upload page counts two devices ("Multi 01 of
            // 02"), so it stays in the batch; afterwards both nodes read 2.6.0.
            central.AddNode((byte)panel_model.DAYLED_650_DUALCOLOR).RadioFw = (2, 6, 0);
            var panels = Panels.Start(central).Nodes;
            OpenOtaList("OTA modulo radio");
            User.Tap("Update all devices");
            User.WaitPage<OTA_upload_page>();
            User.WaitText("Multi 01 of 02", 90);
            User.WaitAlert("OTA dowload OK", 90);
            Assert.All(panels, p => Assert.Equal((2, 6, 0), Fw(p)));

            User.WaitPage<OTA_selection_page>(90);
            // Once every panel matches, Update all devices is refused with the same alert that a
            // single row gives.
            User.Tap("Update all devices");
            User.WaitAlert("The version is already updated");
        }

        [Fact]
        public void Stop_keeps_the_version_and_a_rejected_image_fails() => AppProcess.Run(StopThenRejected);

        private static void StopThenRejected()
        {
            var panel = Start(1)[0];
            OpenOtaList("OTA modulo radio");
            User.TapRow(OtaList(), 0);
            User.WaitText("Download in progress ...");
            // Stop is tapped while the download is in progress. The panel must keep 2.5.10, and
            // the list must still show 002.005.00010.
            User.Tap("Stop OTA");
            User.WaitText("Stop by user ...");
            // straight back to the OTA list, with no new scan
            User.WaitFor(() => !(User.Page is OTA_upload_page), "the page after the stop", 90);
            Assert.IsType<OTA_selection_page>(User.Page);
            Assert.True(User.Shows("002.005.00010"));
            Assert.Equal((2, 5, 10), Fw(panel));

            // RejectOta makes the simulated panel refuse the image: the page reports Download Fail
            // and the version stays unchanged.
            panel.RejectOta = true;
            User.TapRow(OtaList(), 0);
            User.WaitText("Download Fail", 90);
            User.WaitAlert("OTA dowload Failure");
            Assert.Equal((2, 5, 10), Fw(panel));

            // A panel that refuses the link ends the upload: the back arrow leaves the page.
            User.WaitPage<OTA_selection_page>(90);
            panel.RefuseConnect = true;
            User.TapRow(OtaList(), 0);
            User.WaitText("Download in progress ...");
            // The close button is tapped again every second until the page changes, for at most 20
            // seconds.
            User.WaitFor(() => { User.Tap<Frame>("close_button"); User.Wait(1000); return !(User.Page is OTA_upload_page); }, "the upload page left", 20);
        }

        [Fact]
        public void Beta_download_at_LEV3_takes_the_beta_image()
        {
            string data = AppProcess.NewDataFolder();
            // Both runs share one data folder, so whatever SettingsJobs.ServiceName stores is
            // still there when BetaUpload starts.
            AppProcess.Run(SettingsJobs.ServiceName, data);
            AppProcess.Run(BetaUpload, data);
        }

        private static void BetaUpload()
        {
            var panel = Start(1)[0];
            OpenOtaList("OTA modulo radio (beta version)");
            User.TapRow(OtaList(), 0);
            // The upload page names the beta image's version, and the panel ends at 2.7.1.
            User.WaitText("002.007.00001");
            User.WaitText("Download OK", 90);
            Assert.Equal((2, 7, 1), Fw(panel));
        }

        // ---- the user's way to the OTA list, and what the test reads there -----------------------

        /// <summary>Starts the app with the given number of panels in range.</summary>
        private static PanelNode[] Start(int panels)
        {
            // Every node is the same model; the tests make them differ only through what they set
            // on the returned nodes.
            var central = new Central();
            for (int i = 0; i < panels; i++)
                central.AddNode((byte)panel_model.DAYLED_650_DUALCOLOR);
            return Panels.Start(central).Nodes;
        }

        private static void OpenOtaList(string button)
        {
            SettingsJobs.OpenSettings();
            User.Tap(button);
            // The long wait covers the firmware download and the panel scan that come before the
            // list.
            User.WaitPage<OTA_selection_page>(90);
        }

        /// <summary>
        /// The first ListView on the current page is taken as the OTA list. Rows are tapped by
        /// index, and row 0 is taken as the first panel.
        /// </summary>
        private static ListView OtaList() => User.Views().OfType<ListView>().First();

        /// <summary>
        /// The identify bulbs are told apart from the other buttons by having no text. Index 1 is
        /// taken as the second panel's bulb.
        /// </summary>
        private static Button[] Bulbs() => User.Views().OfType<Button>().Where(b => b.Text == null).ToArray();

        /// <summary>
        /// In tuple form a version can be compared directly with literals such as (2, 6, 0).
        /// </summary>
        private static (int, int, int) Fw(PanelNode panel) => (panel.RadioFw.Major, panel.RadioFw.Minor, panel.RadioFw.Build);
    }
}
