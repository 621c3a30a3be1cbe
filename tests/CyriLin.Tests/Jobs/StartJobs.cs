/*
 * Starts the app, each case in its own process, on setups made to let the start succeed or fail:
 * three panels in range, one panel switched off until a retry, Bluetooth off, and the runtime
 * permission refused.
 */
using System.Linq;
using CyriLin.BLE_device;
using CyriLin.Droid;
using CyriLin.ui;
using PhoneStandIn;
using Talralor.BleLibrary.Local;
using Xamarin.Forms;
using Xunit;

namespace CyriLin.Tests
{
    /// <summary>Start the app, find and connect to the panels, and what happens when it cannot.</summary>
    public class StartJobs
    {
        [Fact]
        public void Start_connects_and_lists_the_panels() => AppProcess.Run(StartAndConnect);

        private static void StartAndConnect()
        {
            var central = Panels.Start();
            User.WaitPage<device_selection_page>();
            // The count and each user name must match the three panels from Program.ThreePanels.
            User.WaitText("3 device found");
            foreach (var node in central.Nodes)
                Assert.Contains(node.UserName, User.Texts);
            // Listing all three still leaves exactly one panel connected.
            Assert.True(central.Nodes.Count(n => n.Connected) == 1);
        }

        [Fact]
        public void No_panel_in_range_then_retry_finds_it() => AppProcess.Run(NoPanelThenRetry);

        private static void NoPanelThenRetry()
        {
            var central = new Talralor.BleLibrary.Simulation.Central();
            var panel = central.AddNode((byte)common_code.panel_model.SUPERPANEL_30_FULLCOLOR_SOFT);
            // Switched off before the start, so the first scan finds nothing; it is powered again
            // before Retry scan.
            panel.Powered = false;
            Panels.Start(central);
            User.WaitPage<nodevice_page>();
            User.WaitText("No device detected");

            panel.Powered = true;
            User.Tap("Retry scan");
            User.WaitPage<device_selection_page>();
            User.WaitText("1 device found");
        }

        [Fact]
        public void Bluetooth_off_at_start_shows_the_alert_and_the_no_device_page() => AppProcess.Run(BluetoothOff);

        private static void BluetoothOff()
        {
            var central = Program.ThreePanels();
            central.SetBluetoothState(BluetoothState.Off);
            Panels.Start(central);
            User.WaitAlert("Bluetooth disabled");
            User.WaitPage<nodevice_page>();
        }

        [Fact]
        public void Refused_permission_shows_the_permission_alert() => AppProcess.Run(PermissionRefused);

        private static void PermissionRefused()
        {
            // Set before Panels.Start, so the app's first permission request is refused.
            Phone.GrantsPermission = false;
            Panels.Start();
            User.WaitAlert("BLE runtime permission");
            // After 6 s the app must still be on the autoconnection page, not moved on to a device
            // list.
            User.Wait(6000);
            Assert.IsType<autoconnection_page>(User.Page);
        }
    }
}
